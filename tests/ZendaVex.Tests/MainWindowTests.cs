/*
 * Checks the main window's start and exit together with its toolbar, monitor and error controls.
 * Files written to the exe settings folder before the window is created (verifier list, window
 * state) are expected to be applied on Show. State changed during the run is expected in those
 * files after the window exits. The zoom, monitor, error list and About checks all run inside one
 * window session.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ZendaVex.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Writes the verifier list that the window loads at start; Save must succeed, or the later
        /// checks would only see defaults.
        /// </summary>
        private static void SaveVerifiers(params string[] names)
        {
            Settings settings = new Settings();
            settings.PoveritelList.AddRange(names);
            Assert.True(settings.Save(Ui.Exe("settings.txt")));
        }

        [Fact]
        public void StartShowsWindowWithSavedStateVerifiersAndHelpFile()
        {
            Ui.CleanWorkFolder();
            SaveVerifiers("Иванов", "Петров");
            // Window size and last verifier saved beforehand, which the window must restore,
            // selecting Петров out of the two names.
            CommonNamespace.MainWndSettings pos = new CommonNamespace.MainWndSettings();
            pos.Size = new System.Drawing.Size(900, 700);
            pos.LastPoveritel = "Петров";
            pos.Save(Ui.Exe("mainwindow.txt"));
            Ui ui = new Ui();
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.Pump(500);
                    Assert.Equal(new System.Drawing.Size(900, 700), main.Size);
                    ComboBox verifiers = Ui.Field<MyPoveritelListItem>(main, "_myPoveritelList").Ctrl.ComboList;
                    Assert.Equal(2, verifiers.Items.Count);
                    Assert.Equal("Петров", verifiers.Text);
                    Assert.NotNull(Ui.Field<ReportViewer.ReportOnScreenControl>(main, "reportOnScreenControl1").ReportGenerator);
                    main.Close();
                }
            });
            // Start must raise no message, put the help file next to the executable and write a
            // units file that loads.
            Assert.Empty(ui.Messages);
            Assert.True(File.Exists(Path.Combine(Application.StartupPath, "Help", "ADI_Poverka.chm")));
            Assert.NotNull(PoverkaUnits.Load(Ui.Exe("poverkaunits.txt")));
        }

        [Fact]
        public void VerifierChosenOnToolbarIsSavedAndExitKeepsWindowSize()
        {
            Ui.CleanWorkFolder();
            SaveVerifiers("Иванов", "Петров");
            // The exit confirmation is answered Yes, so Exit disposes the window by itself, which
            // is why no using block is needed.
            Ui ui = new Ui().AnswerMessage("Закончить работу", "Yes");
            ui.Run(() =>
            {
                Form_Main main = new Form_Main();
                main.Show();
                Ui.Pump(300);
                main.Size = new System.Drawing.Size(800, 640);
                // Index 0 picks Иванов in place of any earlier choice; it must be saved on exit.
                Ui.Field<MyPoveritelListItem>(main, "_myPoveritelList").Ctrl.ComboList.SelectedIndex = 0;
                Ui.Field<ToolStripMenuItem>(main, "exitToolStripMenuItem").PerformClick();
                Ui.Pump(300);
                Assert.True(main.IsDisposed);
            });
            // Read back after exit: the verifier chosen during the run and the size set before
            // Exit.
            CommonNamespace.MainWndSettings pos = CommonNamespace.MainWndSettings.Load(Ui.Exe("mainwindow.txt"));
            Assert.Equal("Иванов", pos.LastPoveritel);
            Assert.Equal(new System.Drawing.Size(800, 640), pos.Size);
        }

        [Fact]
        public void ZoomMonitorErrorListAndAbout()
        {
            Ui.CleanWorkFolder();
            bool aboutShown = false;
            Ui ui = new Ui().Answer<CommonNamespace.Form_AboutBox>(f => { aboutShown = true; Ui.Click(f, "OK"); });
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.Pump(300);
                    ReportViewer.ReportOnScreenControl report = Ui.Field<ReportViewer.ReportOnScreenControl>(main, "reportOnScreenControl1");
                    // One zoom step is 0.1: plus takes 1.0 to 1.1 and minus brings it back,
                    // compared to three decimals.
                    Ui.Field<ToolStripButton>(main, "buttonZoomPlus").PerformClick();
                    Assert.Equal(1.1f, report.Zoom, 3);
                    Ui.Field<ToolStripButton>(main, "buttonZoomMinus").PerformClick();
                    Assert.Equal(1.0f, report.Zoom, 3);

                    Ui.Field<ToolStripMenuItem>(main, "monitorViewToolStripMenuItem").PerformClick();
                    Form_LogWindow monitor = Ui.Field<Form_LogWindow>(main, "m_loggerWindow");
                    Assert.True(monitor.Visible);
                    // A message added to the main window is expected as the last line of the
                    // monitor's list.
                    main.AddMessage(CommunicationsNamespace.ClassError.infomessage_error, 0, "строка монитора");
                    ListBox lines = (ListBox)monitor.Controls[0];
                    Assert.Contains("строка монитора", (string)lines.Items[lines.Items.Count - 1]);
                    monitor.Close();
                    // Closing the monitor leaves it not visible while the main window keeps its
                    // field.
                    Assert.False(monitor.Visible);

                    // A connection-state error becomes the error combo's current text and is also
                    // written to the log checked at the end.
                    main.AddMessageAdd(CommunicationsNamespace.ClassError.communication_error, (int)CommunicationsNamespace.CommunicationError.connection_state, "нет связи", "");
                    ComboBox errors = Ui.Field<ComboBox>(main, "comboError");
                    Assert.Equal("нет связи", errors.Text);
                    // Clearing must empty the combo's items, not just its text.
                    Ui.Field<Button>(main, "buttonClearErrors").PerformClick();
                    Assert.Empty(errors.Items);

                    Ui.Field<ToolStripButton>(main, "toolStripButtonAbout").PerformClick();
                    main.Close();
                }
            });
            Assert.True(aboutShown);
            // The first file in Logs is read as code page 1251 text.
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(Application.StartupPath, "Logs"))[0], System.Text.Encoding.GetEncoding(1251));
            Assert.Contains("нет связи", log);
        }
    }
}
