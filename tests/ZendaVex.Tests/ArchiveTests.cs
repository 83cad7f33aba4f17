/*
 * Drives the main window's archive search, group report and report-data menus against a freshly
 * cleaned work folder. Each test queues answers for the dialogs it expects and then runs the
 * window inside ui.Run. Those answer callbacks fill in the dialog and press its buttons, while the
 * run body stores finished runs and clicks the menu item. Counts seen inside a callback are copied
 * into local variables, so they can be asserted after the window closes together with every
 * message text gathered in ui.Messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ZendaVex.Tests
{
    /// <summary>Results in the local Access file: archive and group reports, report data edits.</summary>
    public class ArchiveTests
    {
        /// <summary>
        /// Ten days back, so a search limited to this one day can tell 1001's older run apart from
        /// today's runs; it is based on Today, so the expectations hold on any date.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-10);

        /// <summary>Three finished runs stored by the program: 1001 on Day and today, 1002 today.</summary>
        private static void StoreRuns(Form_Main main)
        {
            ResultAnalizer analizer = Ui.Field<IkarusClass>(main, "_dev").Analizer;
            // The date is set on the device's analyzer before each FinishRun. That makes the first
            // 1001 run fall on Day at 10:00 and the second one now. The third FinishRun sets no
            // date of its own and keeps the value set for the second.
            analizer.PoverkaDate = Day.AddHours(10);
            Ui.FinishRun(main, 1001);
            analizer.PoverkaDate = DateTime.Now;
            Ui.FinishRun(main, 1001);
            Ui.FinishRun(main, 1002);
        }

        /// <summary>
        /// The window's list of results currently shown in the report.
        /// </summary>
        private static List<ResultAnalizer> Shown(Form_Main main)
        {
            return Ui.Field<List<ResultAnalizer>>(main, "_analizers");
        }

        /// <summary>
        /// Fills the archive search dialog, presses Search and returns the number of listed rows. A
        /// null serial unchecks the serial filter, though the box still receives "0". A null from
        /// unchecks the date filter, and the first picker then takes to, so both pickers always
        /// hold a valid date.
        /// </summary>
        private static int Search(Form_ArchReports f, string serial, DateTime? from, DateTime to)
        {
            Ui.Field<CheckBox>(f, "checkBoxSerial").Checked = serial != null;
            Ui.Field<TextBox>(f, "textSerial").Text = serial ?? "0";
            Ui.Field<CheckBox>(f, "checkDates").Checked = from.HasValue;
            Ui.Field<DateTimePicker>(f, "dateTimePicker1").Value = from ?? to;
            Ui.Field<DateTimePicker>(f, "dateTimePicker2").Value = to;
            Ui.Field<Button>(f, "buttonSearch").PerformClick();
            return Ui.Field<ListView>(f, "listView1").Items.Count;
        }

        [Fact]
        public void ArchiveFindsBySerialDatesAndBothAndShowsChosenRecords()
        {
            Ui.CleanWorkFolder();
            // Row counts from the five searches, in order; the expected values 2, 1, 0, 0, 2 are
            // checked after the run.
            int[] found = new int[5];
            Ui ui = new Ui().Answer<Form_ArchReports>(f =>
            {
                // Traced against StoreRuns: serial 1001 alone finds its 2 runs, and Day alone
                // finds only 1001's older run.
                found[0] = Search(f, "1001", null, DateTime.Today);
                found[1] = Search(f, null, Day, Day);
                // Serial 1002 has no run on Day, so 0; with neither filter checked the list also
                // ends empty.
                found[2] = Search(f, "1002", Day, Day);
                found[3] = Search(f, null, null, DateTime.Today);
                // Report is pressed here with an empty list and again below with one row
                // unchecked; the window's assertions show a single record afterwards.
                Ui.Field<Button>(f, "buttonReport").PerformClick();
                // Both filters together: 1001 from Day through today finds both of its runs.
                found[4] = Search(f, "1001", Day, DateTime.Today);
                // The assertions below show today's run of 1001 on screen, so the unchecked first
                // row is the older run.
                Ui.Field<ListView>(f, "listView1").Items[0].Checked = false;
                Ui.Field<Button>(f, "buttonReport").PerformClick();
            });
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    StoreRuns(main);
                    Ui.Field<ToolStripMenuItem>(main, "reportsToolStripMenuItem").PerformClick();
                    Assert.Single(Shown(main));
                    Assert.Equal(1001u, Shown(main)[0].Version._SerialNumVar);
                    Assert.Equal(DateTime.Today, Shown(main)[0].PoverkaDate.Date);
                    // The report viewer must also hold exactly one data item, matching the single
                    // shown result.
                    Assert.Single(Ui.Field<ReportViewer.ReportOnScreenControl>(main, "reportOnScreenControl1").ReportData);
                    main.Close();
                }
            });
            Assert.Equal(new[] { 2, 1, 0, 0, 2 }, found);
            // Across five searches and two report presses, exactly one message box appears.
            Assert.Equal(new[] { "Ничего не найдено. Попробуйте изменить параметры поиска" }, ui.Messages.ToArray());
        }

        [Fact]
        public void GroupReportTakesNewestRecordPerSerialAndListsMissingOnes()
        {
            Ui.CleanWorkFolder();
            Ui ui = new Ui().Answer<Form_GroupArchReports>(f =>
            {
                TextBox box = Ui.Field<TextBox>(f, "textSerial");
                // Typed key by key: a stray letter is dropped and typing goes on where it was.
                foreach (string serial in new[] { "1001", "10x02", "1003" })
                {
                    foreach (char c in serial)
                    {
                        // SelectedText inserts at the caret as a keystroke would, so each
                        // character passes through the box's own input handling.
                        box.SelectedText = c.ToString();
                    }
                    // AddSerial receives the string as written, including "10x02", yet the shown
                    // results below include 1002.
                    Ui.Call(f, "AddSerial", serial);
                }
                Ui.Field<Button>(f, "buttonReport").PerformClick();
                f.Close();
            });
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    StoreRuns(main);
                    Ui.Field<ToolStripMenuItem>(main, "groupReportToolStripMenuItem").PerformClick();
                    // Two results: the newest record of 1001 (today, not Day) and 1002, in that
                    // order; 1003 was never stored.
                    Assert.Equal(2, Shown(main).Count);
                    Assert.Equal(1001u, Shown(main)[0].Version._SerialNumVar);
                    Assert.Equal(DateTime.Today, Shown(main)[0].PoverkaDate.Date);
                    Assert.Equal(1002u, Shown(main)[1].Version._SerialNumVar);
                    main.Close();
                }
            });
            Assert.Single(ui.Messages);
            // The serial that has no data is reported with zero padding to six digits.
            Assert.Contains("№001003 - не найдены данные о поверке", ui.Messages[0]);
        }

        [Fact]
        public void EditedReportDataIsStoredAndRedrawn()
        {
            Ui.CleanWorkFolder();
            // Saved before the window opens, so the report-data dialog offers these verifiers;
            // index 1 picks Петров.
            Settings settings = new Settings();
            settings.PoveritelList.AddRange(new[] { "Иванов", "Петров" });
            settings.Save(Ui.Exe("settings.txt"));
            Ui ui = new Ui().Answer<Form_EditReport>(f =>
            {
                Ui.Field<ComboBox>(f, "comboPoveritel").SelectedIndex = 1;
                Ui.Field<DateTimePicker>(f, "datePoverka").Value = Day;
                Ui.Click(f, "OK");
            });
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.FinishRun(main, 1001);
                    // Opens the report-data dialog for the run just finished; the chosen verifier
                    // and date must reach the stored record.
                    Ui.Field<ToolStripMenuItem>(main, "данныеОтчетаToolStripMenuItem").PerformClick();
                    main.Close();
                }
            });
            Assert.Empty(ui.Messages);
            // Records read back for the serial; the first one carries both edits.
            List<ResultAnalizer> stored = Ui.Stored(1001u);
            Assert.Equal("Петров", stored[0].PoveritelFamily);
            Assert.Equal(Day, stored[0].PoverkaDate.Date);
        }
    }
}
