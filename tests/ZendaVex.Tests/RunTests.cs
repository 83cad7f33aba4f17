/*
 * End-to-end runs of the main form against the bench device, one per test. Run writes fresh
 * settings into a cleaned work folder, then on the Ui's STA thread opens Form_Main, selects the
 * first verifier, clicks the play button and pumps messages until the button reads Старт again or
 * 90 seconds pass. The during callback fires once, when the confirmation message has been seen,
 * and after inspects the form before it closes. Results come from the form's private analyzer list
 * by reflection, and one test also reads them back from the work folder's database. EchoingLine
 * and Frame put a relaying TCP line between program and device, and Bench restarts the bench with
 * fault options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
            // Five folders up from the startup folder; Bench runs its script from here, so the
            // relative path stubs/Bench/start.sh resolves against it.
            get { return Path.GetFullPath(Path.Combine(Application.StartupPath, "..", "..", "..", "..", "..")); }
        }

        /// <summary>Restarts the bench stand-in with these options.</summary>
        private static void Bench(string args)
        {
            // Runs the script through bash without shell execute and blocks until it exits; a
            // nonzero exit code fails the test before it goes on.
            using (Process p = Process.Start(new ProcessStartInfo("bash", "stubs/Bench/start.sh " + args) { WorkingDirectory = Root, UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// Setting Text directly skips the box's key-press filtering, so values such as "3" reach
        /// the dialog unfiltered; the minus test calls OnKeyPress itself to exercise that filter.
        /// </summary>
        private static void EnterVoltage(CommonNamespace.FormEditNumericValue f, string volts)
        {
            Ui.Field<TextBox>(f, "textValue").Text = volts;
            Ui.Click(f, "OK");
        }

        /// <summary>
        /// Starts the program on the bench with this connection, presses Start, confirms the
        /// conditions and the device, and waits until the Start button returns. during runs on the
        /// UI thread once the device is confirmed; set changes the settings, before runs ahead of Start.
        /// </summary>
        private static Form_Main Run(Ui ui, Settings.tConnectType type, Action<Form_Main> during, Action<Form_Main> after, string versions = null,
            Action<Settings> set = null, Action<Form_Main> before = null)
        {
            // Clearing first keeps settings, versions and stored results of an earlier test from
            // carrying over; CleanWorkFolder leaves an empty database file.
            Ui.CleanWorkFolder();
            Settings settings = new Settings();
            // One verifier name is added so the form's list has an item at index 0 to select.
            settings.PoveritelList.Add("Иванов");
            settings.ConnectType = type;
            settings.CommPort = "/dev/ttyUSB91";
            settings.CommPortSks6 = "/dev/ttyUSB90";
            // set runs after the defaults, so it can override CommPort or IPPort, and before Save,
            // so its changes reach the written file.
            if (set != null)
            {
                set(settings);
            }
            settings.Save(Ui.Exe("settings.txt"));
            if (versions != null)
            {
                // A versions list is written only when the test passes one.
                File.WriteAllText(Path.Combine(Application.StartupPath, "Settings", "versions.txt"), versions);
            }
            // Queued after the test's own answers, this answer also counts in ui.Pending, so a
            // test that expects Pending to be zero also checks that the conditions dialog was
            // shown.
            ui.Answer<Form_Conditions>(f => Ui.Field<Button>(f, "buttonOk").PerformClick());
            Form_Main main = null;
            // Everything on the form happens on the Ui's STA thread, where the poll timer answers
            // dialogs while this body pumps messages.
            ui.Run(() =>
            {
                main = new Form_Main();
                main.Show();
                Ui.Pump(300);
                // Reached by reflection through the private list control; index 0 is the single
                // name added above.
                Ui.Field<MyPoveritelListItem>(main, "_myPoveritelList").Ctrl.ComboList.SelectedIndex = 0;
                ToolStripButton play = Ui.Field<ToolStripButton>(main, "toolStripButtonPlay");
                // before runs after the form is set up but ahead of the click that starts the run
                // Run waits on.
                if (before != null)
                {
                    before(main);
                }
                play.PerformClick();
                // Ninety seconds bounds the wait; the assert after the loop fails the test if the
                // button has not returned to Старт by then.
                DateTime end = DateTime.Now.AddSeconds(90);
                bool confirmed = false;
                while (play.Text != "Старт" && DateTime.Now < end)
                {
                    Ui.Pump(100);
                    // ui.Messages is filled by the poll timer during the pumps, so the
                    // confirmation turns up on a later pass; confirmed keeps during from running
                    // again while that text stays in the list.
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

        /// <summary>
        /// A line to the bench's device on a port of its own that echoes each request back, as a
        /// two-wire line does, and then passes on the device's reply in two parts.
        /// </summary>
        private static int EchoingLine()
        {
            // Port 0 lets the OS pick a free loopback port, which is handed back to the test for
            // IPPort.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The relay runs on a background thread, so it does not keep the test process alive,
            // and it accepts a single program connection.
            new Thread(() =>
            {
                try
                {
                    using (TcpClient program = listener.AcceptTcpClient())
                    using (TcpClient device = new TcpClient("127.0.0.1", 5001))
                    {
                        byte[] request;
                        // Each request is first written back to the program, so the program reads
                        // its own request ahead of the reply, then sent on to the device on port
                        // 5001.
                        while ((request = Frame(program.GetStream())) != null)
                        {
                            program.GetStream().Write(request, 0, request.Length);
                            device.GetStream().Write(request, 0, request.Length);
                            // If the device ends its stream, reply is null, its Length throws, and
                            // the catch ends the relay.
                            byte[] reply = Frame(device.GetStream());
                            // The reply goes out in two writes 50 ms apart: a 17-byte reply
                            // arrives as 8 bytes, then after the pause the other 9, so the program
                            // has to join a reply that comes in pieces.
                            program.GetStream().Write(reply, 0, reply.Length / 2);
                            Thread.Sleep(50);
                            program.GetStream().Write(reply, reply.Length / 2, reply.Length - reply.Length / 2);
                        }
                    }
                }
                catch (Exception)
                {
                    // the program closed the line
                }
                // Reached whichever way the relay loop ends, so the listening port is released.
                listener.Stop();
            }) { IsBackground = true }.Start();
            // The port is known as soon as Start returns, before any connection is accepted, so
            // the caller can put it into the settings right away.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>One Modbus ASCII frame up to its LF, or null at the end of the stream.</summary>
        private static byte[] Frame(NetworkStream stream)
        {
            List<byte> frame = new List<byte>();
            // Bytes are read one at a time and the frame includes its CR and LF; bytes left at end
            // of stream with no LF are dropped and null is returned, which ends the relay loop.
            for (int b = stream.ReadByte(); b >= 0; b = stream.ReadByte())
            {
                frame.Add((byte)b);
                if (b == '\n')
                {
                    return frame.ToArray();
                }
            }
            return null;
        }

        private static List<ResultAnalizer> Results(Form_Main main)
        {
            // Read by reflection each call, so it shows the list as it is at that moment.
            return Ui.Field<List<ResultAnalizer>>(main, "_analizers");
        }

        private static bool Passed(ResultAnalizer r)
        {
            // foreach walks every element of each array, including the two-dimensional VResults;
            // only an entry equal to failed makes the result fail, any other state counts as
            // passing.
            foreach (ResultAnalizer.tResult t in r.PResults) if (t == ResultAnalizer.tResult.failed) return false;
            foreach (ResultAnalizer.tResult t in r.VResults) if (t == ResultAnalizer.tResult.failed) return false;
            foreach (ResultAnalizer.tResult t in r.IOutResults) if (t == ResultAnalizer.tResult.failed) return false;
            return true;
        }

        /// <summary>
        /// Runs once per connection type, each from a cleaned folder, so the last stored record for
        /// the serial is this run's.
        /// </summary>
        [Theory]
        [InlineData(Settings.tConnectType.ethernet)]
        [InlineData(Settings.tConnectType.direct)]
        public void RunPassesAndShowsProtocolAndStoresResult(Settings.tConnectType type)
        {
            // Both voltage dialogs are FormEditNumericValue; each answer is removed once used, so
            // the first dialog shown gets 0.38 and the second 1.90.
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
            // Zero means the confirmation, both voltage dialogs and the conditions dialog were all
            // shown and answered.
            Assert.Equal(0, ui.Pending);
            List<ResultAnalizer> stored = Ui.Stored(123456u);
            Assert.True(Passed(stored[stored.Count - 1]));
            // The record read back from the database must hold 16 at V[0, 1].
            Assert.Equal(16f, stored[stored.Count - 1].V[0, 1]);
        }

        [Fact]
        public void RunReachesDeviceOverLineThatEchoesRequests()
        {
            // Answering No ends the run with no results; the confirmation appearing at all shows
            // the device was reached through the relayed line.
            Ui ui = new Ui().AnswerMessage("Выполнить поверку?", "No");
            Run(ui, Settings.tConnectType.ethernet, null, main => Assert.Empty(Results(main)), null, s => s.IPPort = EchoingLine());
            Assert.Contains(ui.Messages, m => m.Contains("Выполнить поверку?"));
        }

        [Fact]
        public void StartWithoutComPortLeavesChannelForNextStart()
        {
            Ui ui = new Ui().AnswerMessage("Выполнить поверку?", "No");
            // CommPort is empty, so before clicks Start twice with pumps between and then switches
            // the live settings to ethernet; the Start that Run then clicks reaches the
            // confirmation only if those failed starts left the channel usable.
            Run(ui, Settings.tConnectType.direct, null, main => Assert.Empty(Results(main)), null, s => s.CommPort = "", main =>
            {
                ToolStripButton play = Ui.Field<ToolStripButton>(main, "toolStripButtonPlay");
                play.PerformClick();
                Ui.Pump(2500);
                play.PerformClick();
                Ui.Pump(1500);
                Ui.Field<Settings>(main, "_settings").ConnectType = Settings.tConnectType.ethernet;
            });
            Assert.Contains(ui.Messages, m => m.Contains("Выполнить поверку?"));
        }

        [Fact]
        public void StopDuringRunEndsItAndReturnsStartButton()
        {
            Ui ui = new Ui().AnswerMessage("Выполнить поверку?", "Yes");
            Run(ui, Settings.tConnectType.ethernet, main =>
            {
                // Three seconds into the confirmed run a second click stops it; the stopped run
                // must leave no results and no message containing Вых.напр.
                Ui.Pump(3000);
                Ui.Field<ToolStripButton>(main, "toolStripButtonPlay").PerformClick();
            }, main => Assert.Empty(Results(main)));
            Assert.DoesNotContain(ui.Messages, m => m.Contains("Вых.напр"));
        }

        [Fact]
        public void VoltageEntryRefusesMinusAndOutOfRangeAndWrongVoltageFailsOutput()
        {
            // The same event object is kept so its Handled flag can be checked after the UI thread
            // ends.
            KeyPressEventArgs minus = new KeyPressEventArgs('-');
            Ui ui = new Ui()
                .AnswerMessage("Выполнить поверку?", "Yes")
                .Answer<CommonNamespace.FormEditNumericValue>(f =>
                {
                    TextBox box = Ui.Field<TextBox>(f, "textValue");
                    box.Text = "";
                    // OnKeyPress is protected, so it is invoked by reflection on an empty box,
                    // where a minus must come back Handled.
                    Ui.Call(box, "OnKeyPress", minus);
                    // "3" is tried first, then "0.38"; the test later expects a message containing
                    // 2.85, with a point or a comma depending on the culture's separator.
                    EnterVoltage(f, "3");
                    EnterVoltage(f, "0.38");
                })
                .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "1.5"));
            // With 1.5 as the second voltage, IOutResults[0] still succeeds while IOutResults[1]
            // fails.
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
            // The versions list holds only 0300, which must not admit the bench device; no
            // confirmation answer is queued, and the invalid-version message is expected instead.
            Run(ui, Settings.tConnectType.ethernet, null, main => Assert.Empty(Results(main)), "0300\r\n");
            Assert.Contains(ui.Messages, m => m.Contains("Недопустимая версия"));
        }

        [Fact]
        public void DeviceWithWrongPulseCountFails()
        {
            // The pulse fault is switched on for this test only; finally restarts the bench with
            // no options, so later tests see a normal device even when this one fails.
            Bench("--fault pulse");
            try
            {
                Ui ui = new Ui()
                    .AnswerMessage("Выполнить поверку?", "Yes")
                    .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "0.38"))
                    .Answer<CommonNamespace.FormEditNumericValue>(f => EnterVoltage(f, "1.90"));
                Run(ui, Settings.tConnectType.ethernet, null, main =>
                {
                    // The faulted device must fail VResults[0, 0], and the error list must carry
                    // the message that channels did not pass.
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
