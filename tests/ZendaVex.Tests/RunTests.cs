using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZendaVex.Tests
{
    /// <summary>
    /// Verification runs against the bench stand-in that test.sh starts (device on TCP
    /// 127.0.0.1:5001 and /dev/ttyUSB91, SKS6 on /dev/ttyUSB90, current output on).
    /// </summary>
    public class RunTests
    {
        private static string Root
        {
            get { return Path.GetFullPath(Path.Combine(Application.StartupPath, "..", "..", "..", "..", "..")); }
        }

        /// <summary>Restarts the bench stand-in with these options.</summary>
        private static void Bench(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("bash", "stubs/Bench/start.sh " + args) { WorkingDirectory = Root, UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        private static void EnterVoltage(CommonNamespace.FormEditNumericValue f, string volts)
        {
            Ui.Field<TextBox>(f, "textValue").Text = volts;
            Ui.Click(f, "OK");
        }

        /// <summary>
        /// Starts the program on the bench with this connection, presses Start, confirms the
        /// conditions and the device, and waits until the Start button returns. during runs on the
        /// UI thread once the device is confirmed.
        /// </summary>
        private static Form_Main Run(Ui ui, Settings.tConnectType type, Action<Form_Main> during, Action<Form_Main> after, string versions = null)
        {
            Ui.CleanWorkFolder();
            Settings settings = new Settings();
            settings.PoveritelList.Add("Иванов");
            settings.ConnectType = type;
            settings.CommPort = "/dev/ttyUSB91";
            settings.CommPortSks6 = "/dev/ttyUSB90";
            settings.Save(Ui.Exe("settings.txt"));
            if (versions != null)
            {
                File.WriteAllText(Path.Combine(Application.StartupPath, "Settings", "versions.txt"), versions);
            }
            ui.Answer<Form_Conditions>(f => Ui.Field<Button>(f, "buttonOk").PerformClick());
            Form_Main main = null;
            ui.Run(() =>
            {
                main = new Form_Main();
                main.Show();
                Ui.Pump(300);
                Ui.Field<MyPoveritelListItem>(main, "_myPoveritelList").Ctrl.ComboList.SelectedIndex = 0;
                ToolStripButton play = Ui.Field<ToolStripButton>(main, "toolStripButtonPlay");
                play.PerformClick();
                DateTime end = DateTime.Now.AddSeconds(90);
                bool confirmed = false;
                while (play.Text != "Старт" && DateTime.Now < end)
                {
                    Ui.Pump(100);
                    if (!confirmed && ui.Messages.Exists(m => m.Contains("Выполнить поверку?")))
                    {
                        confirmed = true;
                        if (during != null)
                        {
                            during(main);
                        }
                    }
                }
                Assert.Equal("Старт", play.Text);
                after(main);
                main.Close();
            });
            return main;
        }

        private static List<ResultAnalizer> Results(Form_Main main)
        {
            return Ui.Field<List<ResultAnalizer>>(main, "_analizers");
        }

        private static bool Passed(ResultAnalizer r)
        {
            foreach (ResultAnalizer.tResult t in r.PResults) if (t == ResultAnalizer.tResult.failed) return false;
            foreach (ResultAnalizer.tResult t in r.VResults) if (t == ResultAnalizer.tResult.failed) return false;
            foreach (ResultAnalizer.tResult t in r.IOutResults) if (t == ResultAnalizer.tResult.failed) return false;
            return true;
        }

        [Theory]
        [InlineData(Settings.tConnectType.ethernet)]
        [InlineData(Settings.tConnectType.direct)]
        public void RunPassesAndShowsProtocolAndStoresResult(Settings.tConnectType type)
        {
            Ui ui = new Ui()
                .AnswerMessage("Выполнить поверку?", "Yes")
                .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "0.38"))
                .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "1.90"));
            Run(ui, type, null, main =>
            {
                Assert.Single(Results(main));
                ResultAnalizer r = Results(main)[0];
                Assert.Equal(123456u, r.Version._SerialNumVar);
                Assert.True(Passed(r));
                Assert.Equal(ResultAnalizer.tResult.success, r.IOutResults[1]);
                Assert.Single(Ui.Field<ReportViewer.ReportOnScreenControl>(main, "reportOnScreenControl1").ReportData);
            });
            Assert.Equal(0, ui.Pending);
            List<ResultAnalizer> stored = Ui.Stored(123456u);
            Assert.True(Passed(stored[stored.Count - 1]));
            Assert.Equal(16f, stored[stored.Count - 1].V[0, 1]);
        }

        [Fact]
        public void StopDuringRunEndsItAndReturnsStartButton()
        {
            Ui ui = new Ui().AnswerMessage("Выполнить поверку?", "Yes");
            Run(ui, Settings.tConnectType.ethernet, main =>
            {
                Ui.Pump(3000);
                Ui.Field<ToolStripButton>(main, "toolStripButtonPlay").PerformClick();
            }, main => Assert.Empty(Results(main)));
            Assert.DoesNotContain(ui.Messages, m => m.Contains("Вых.напр"));
        }

        [Fact]
        public void VoltageEntryRefusesMinusAndOutOfRangeAndWrongVoltageFailsOutput()
        {
            KeyPressEventArgs minus = new KeyPressEventArgs('-');
            Ui ui = new Ui()
                .AnswerMessage("Выполнить поверку?", "Yes")
                .Answer<CommonNamespace.FormEditNumericValue>(f =>
                {
                    TextBox box = Ui.Field<TextBox>(f, "textValue");
                    box.Text = "";
                    Ui.Call(box, "OnKeyPress", minus);
                    EnterVoltage(f, "3");
                    EnterVoltage(f, "0.38");
                })
                .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "1.5"));
            Run(ui, Settings.tConnectType.ethernet, null, main =>
            {
                ResultAnalizer r = Results(main)[0];
                Assert.Equal(ResultAnalizer.tResult.success, r.IOutResults[0]);
                Assert.Equal(ResultAnalizer.tResult.failed, r.IOutResults[1]);
            });
            Assert.True(minus.Handled, "the voltage box took a minus sign");
            Assert.Contains(ui.Messages, m => m.Contains("2.85") || m.Contains("2,85"));
        }

        [Fact]
        public void DeviceVersionMissingFromListStopsRun()
        {
            Ui ui = new Ui();
            Run(ui, Settings.tConnectType.ethernet, null, main => Assert.Empty(Results(main)), "0300\r\n");
            Assert.Contains(ui.Messages, m => m.Contains("Недопустимая версия"));
        }

        [Fact]
        public void DeviceWithWrongPulseCountFails()
        {
            Bench("--fault pulse");
            try
            {
                Ui ui = new Ui()
                    .AnswerMessage("Выполнить поверку?", "Yes")
                    .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "0.38"))
                    .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "1.90"));
                Run(ui, Settings.tConnectType.ethernet, null, main =>
                {
                    Assert.Equal(ResultAnalizer.tResult.failed, Results(main)[0].VResults[0, 0]);
                    Assert.Contains(Ui.Field<ComboBox>(main, "comboError").Items.Cast<object>(), o => o.ToString().Contains("Один или несколько каналов не прошли поверку!"));
                });
            }
            finally
            {
                Bench("");
            }
        }
    }
}
