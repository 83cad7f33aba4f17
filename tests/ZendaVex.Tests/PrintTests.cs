/*
 * Exercises printing from the main window and the work that follows it: a PDF copy, the month
 * register file, production dates in the local Access file and daily ARSHIN XML export. Print
 * shows prepared results the way the archive does and presses Print, queuing an OK for each Print
 * dialog. PrintedPage renders one report page off screen, so pixel rows of two variants can be
 * compared. Spooled output is detected by counting files in the cups-pdf folder before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZendaVex.Tests
{
    /// <summary>
    /// Print with its post-print work. Needs the cups-pdf default printer of stubs/printer/setup.sh
    /// (test.sh runs it); the build puts the ARSHIN converter stand-in into the ARSHIN folder.
    /// </summary>
    public class PrintTests
    {
        private const string Spool = "/var/spool/cups-pdf/out";

        /// <summary>
        /// A minimal result with device type, model and serial; PoverkaDate and Chrono both take
        /// day, and Иванов is the verifier.
        /// </summary>
        private static ResultAnalizer Result(uint serial, DateTime day)
        {
            ResultAnalizer r = new ResultAnalizer();
            r.Version._DeviceType = 0x1705;
            r.Version._Model = 3;
            r.Version._SerialNumVar = serial;
            r.PoverkaDate = r.Chrono = day;
            r.PoveritelFamily = "Иванов";
            return r;
        }

        /// <summary>Shows the results as the archive does, then presses Print times times.</summary>
        private static void Print(Ui ui, int times, bool periodic, params ResultAnalizer[] results)
        {
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.Pump(300);
                    // Passes the list and flag as the archive would, so Print acts on exactly
                    // these results.
                    Ui.Call(main, "OnUpdateArchReports", results.ToList(), false);
                    Ui.Field<MyToolStripCheckBoxItem>(main, "_checkPeriodicalPoverka").Ctrl.IsChecked = periodic;
                    for (int i = 0; i < times; i++)
                    {
                        // A new OK answer is queued before each press, because every print opens
                        // its own Print dialog.
                        ui.Answer(f => f.Text == "Print", f => Ui.Click(f, "OK"));
                        Ui.Field<ToolStripMenuItem>(main, "печатьToolStripMenuItem").PerformClick();
                    }
                    main.Close();
                }
            });
        }

        /// <summary>The Rostest page as printing draws it (zoom 2 on the screen's graphics), as 32-bit pixel rows.</summary>
        private static byte[] PrintedPage(bool calibr, out int stride, out float dpi)
        {
            // Rostest report with standard units; calibr decides whether the calibration table is
            // drawn.
            ReportGenerator_Poverka gen = new ReportGenerator_Poverka("", "", new PoverkaUnits(true), ReportGenerator_Poverka.ReportType.rostest_report) { PrintCalibr = calibr };
            using (System.Drawing.Bitmap screen = new System.Drawing.Bitmap(1, 1))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(screen))
            {
                // Zoom 2 on a 1x1 bitmap's graphics, as printing uses; that graphics' vertical DPI
                // is returned for the millimetre check.
                gen.GenerateImages(2, g, new List<ReportViewer.ReportData> { new ReportData_Poverka(Result(1, new DateTime(2024, 3, 5))) });
                dpi = g.DpiY;
            }
            System.Drawing.Bitmap page = (System.Drawing.Bitmap)gen.Images[0];
            // Locked as 32-bit ARGB, so each pixel is four bytes and each row is Stride bytes
            // long.
            System.Drawing.Imaging.BitmapData data = page.LockBits(new System.Drawing.Rectangle(0, 0, page.Width, page.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            byte[] px = new byte[data.Stride * page.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, px, 0, px.Length);
            page.UnlockBits(data);
            stride = data.Stride;
            return px;
        }

        [Fact]
        public void PrintedCalibrationTableStartsFiveMillimetresBelowTheVerifierRow()
        {
            byte[] plain = PrintedPage(false, out int stride, out float dpi), calibr = PrintedPage(true, out stride, out dpi);
            // lastInk walks up from the bottom of the plain page past rows whose bytes are all
            // 0xFF (white) to the last drawn row. firstTable walks down while both pages match,
            // stopping at the first row the table changes.
            int rows = plain.Length / stride, lastInk = rows - 1, firstTable = 0;
            while (Enumerable.Range(lastInk * stride, stride).All(i => plain[i] == 0xFF)) lastInk--;
            while (Enumerable.Range(firstTable * stride, stride).All(i => plain[i] == calibr[i])) firstTable++;
            // For example, at 96 dpi, 5 mm is 5 × 96 / 25.4 ≈ 18.9 rows, so the gap must be at
            // least 19 rows.
            Assert.True(firstTable - lastInk >= 5 * dpi / 25.4f, string.Format("verifier row ends at {0}, table starts at {1}", lastInk, firstTable));
        }

        [Fact]
        public void PrintMakesPagesPdfRegisterAndProductionDate()
        {
            string work = Ui.CleanWorkFolder();
            string db = Path.Combine(work, "Settings", "print.mdb");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            // An empty file at a path outside the work folder becomes the database, then it is
            // opened directly to store the result to print.
            File.WriteAllBytes(db, new byte[0]);
            // PDF creation is on, and the database comes from db rather than the work folder.
            new Settings { CreatePDFWhilePrinting = true, DbUseWorkFolder = false, DbWorkFolder = db }.Save(Path.Combine(work, "Settings", "Exe", "settings.txt"));
            ResultAnalizer result = Result(1234, new DateTime(2024, 3, 5));
            result.Produced = new DateTime(2024, 1, 10);
            DBAccessNamespace.DBAccess_Poverka access = new DBAccessNamespace.DBAccess_Poverka(null) { DBFilePath = db };
            string err = "";
            Assert.Equal(CommonNamespace.tCode.sql_ok, access.Connect(ref err));
            Assert.Equal(CommonNamespace.tCode.sql_ok, access.AddRecord(result, ref err));
            string month = Path.Combine(work, "PDF", "REPORTS", "2024_3");
            Directory.CreateDirectory(month);
            Encoding cp1251 = Encoding.GetEncoding(1251);
            File.WriteAllText(Path.Combine(month, "register.xls"), "АДИ-1-1\t000007\t01.03.2024\t\r\nАДИ-1-1\t001234\t01.01.2020\t\r\n", cp1251);
            int spooled = Directory.GetFiles(Spool).Length;

            // The question about existing production dates is answered No, yet the stored Produced
            // still moves from 10 January to the print date 5 March.
            Ui ui = new Ui().AnswerMessage("уже установлены даты производства", "No").Answer<FormMetrologistList>(f => Ui.Click(f, "Отмена"));
            Print(ui, 1, false, result);

            Assert.Contains(ui.Messages, m => m.Contains("№001234 - дата производства 10.01.2024"));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(month, "АДИ-1-1 N001234.pdf")));
            Assert.Equal(new[] { "АДИ-1-1\t000007\t01.03.2024\t", "АДИ-1-1\t001234\t05.03.2024\t" }, File.ReadAllLines(Path.Combine(month, "register.xls"), cp1251));
            List<ResultAnalizer> stored = new List<ResultAnalizer>();
            access.GetRecords(1234u, stored, ref err);
            access.Disconnect(ref err);
            Assert.Equal(new DateTime(2024, 3, 5), stored.Single().Produced.Date);
            // Waits up to 100 × 200 ms, 20 seconds, for the printer to add a file to the spool.
            for (int i = 0; i < 100 && Directory.GetFiles(Spool).Length == spooled; i++)
            {
                Thread.Sleep(200);
            }
            Assert.True(Directory.GetFiles(Spool).Length > spooled, "no printed page landed in " + Spool);
        }

        [Fact]
        public void PrintExportsOneArshinFilePerDayAskingTheMetrologistOnce()
        {
            string arshin = Path.Combine(Ui.CleanWorkFolder(), "ARSHIN");
            // Earlier exports are removed so only this test's day files are counted.
            foreach (string old in Directory.GetFiles(arshin, "ADI_*.xml"))
            {
                File.Delete(old);
            }
            int asked = 0;
            Ui ui = new Ui().Answer<FormMetrologistList>(f =>
            {
                asked++;
                // Index 1 picks Петрова, expected as metrologist in the export.
                Ui.Field<ComboBox>(f, "comboList").SelectedIndex = 1;
                Ui.Click(f, "OK");
            });
            // Two prints of three results over two days: one file per day, the metrologist asked
            // only at the first print, and each print reports success.
            Print(ui, 2, true, Result(11, new DateTime(2024, 3, 5, 9, 0, 0)), Result(12, new DateTime(2024, 3, 5, 15, 0, 0)), Result(13, new DateTime(2024, 3, 6)));

            Assert.Equal(1, asked);
            Assert.Equal(2, ui.Messages.Count(m => m == "Экспорт успешно завершен!"));
            Assert.Equal(new[] { "ADI_20240305.xml", "ADI_20240306.xml" }, Directory.GetFiles(arshin, "ADI_*.xml").Select(Path.GetFileName).OrderBy(n => n));
            System.Xml.XmlDocument day = new System.Xml.XmlDocument();
            day.Load(Path.Combine(arshin, "ADI_20240305.xml"));
            // The two 5 March results are written newest first: 15:00 (serial 12) before 09:00
            // (serial 11).
            Assert.Equal(new[] { "00-0012", "00-0011" }, day.SelectNodes("/application/result/SerialNumber").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
            Assert.Equal("Петрова", day.SelectSingleNode("/application/result/MetrologistLastname").InnerText);
            Assert.Equal("PERIODICAL", day.SelectSingleNode("/application/result/Type").InnerText);
            Assert.Equal("00000-24", day.SelectSingleNode("/application/result/RegisterNumber").InnerText);
        }
    }
}
