using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendaVex.Tests
{
    /// <summary>
    /// Runs WinForms code on its own STA thread and answers the dialogs it opens: each newly shown
    /// form goes to the first pending answer whose condition it meets, whose action then runs
    /// from the message loop; a message box nobody answers is closed with its first button. Every
    /// message box text is kept in Messages.
    /// </summary>
    internal class Ui
    {
        public readonly List<string> Messages = new List<string>();
        private readonly List<KeyValuePair<Predicate<Form>, Action<Form>>> _answers = new List<KeyValuePair<Predicate<Form>, Action<Form>>>();
        private readonly HashSet<Form> _seen = new HashSet<Form>();

        public Ui Answer(Predicate<Form> when, Action<Form> act)
        {
            _answers.Add(new KeyValuePair<Predicate<Form>, Action<Form>>(when, act));
            return this;
        }

        public Ui Answer<T>(Action<T> act) where T : Form
        {
            return Answer(f => f is T, f => act((T)f));
        }

        /// <summary>Answers the message box whose text holds part with the button named button.</summary>
        public Ui AnswerMessage(string part, string button)
        {
            return Answer(f => f.GetType().Name == "MessageBoxForm" && MessageText(f).Contains(part), f => Click(f, button));
        }

        public int Pending
        {
            get { return _answers.Count; }
        }

        public void Run(Action body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 50;
                timer.Tick += (s, e) => Poll();
                timer.Start();
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "the UI thread did not finish");
            // libgdiplus is not safe to use from two threads: finalize this run's objects now.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (failure != null)
            {
                throw new Exception("UI thread failed", failure);
            }
        }

        private void Poll()
        {
            foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
            {
                if (!form.Visible || _seen.Contains(form))
                {
                    continue;
                }
                _seen.Add(form);
                // Mono shows a common dialog (PrintDialog) again with the same form object.
                form.VisibleChanged += (s, e) => { if (!((Form)s).Visible) _seen.Remove((Form)s); };
                bool isMessage = form.GetType().Name == "MessageBoxForm";
                if (isMessage)
                {
                    Messages.Add(MessageText(form));
                }
                int i = _answers.FindIndex(a => a.Key(form));
                Form shown = form;
                if (i >= 0)
                {
                    Action<Form> act = _answers[i].Value;
                    _answers.RemoveAt(i);
                    shown.BeginInvoke(new MethodInvoker(() => act(shown)));
                }
                else if (isMessage)
                {
                    shown.BeginInvoke(new MethodInvoker(() => Click(shown, null)));
                }
            }
        }

        public static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        /// <summary>Clicks the button with this text, or the first button when text is null.</summary>
        public static void Click(Control parent, string text)
        {
            foreach (Control c in All(parent))
            {
                if ((c is Button) && (text == null || c.Text == text))
                {
                    ((Button)c).PerformClick();
                    return;
                }
            }
            throw new InvalidOperationException("no button " + text);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                {
                    yield return d;
                }
            }
        }

        /// <summary>A private field of the program's own forms, as the designer declared it.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(owner, args);
        }

        /// <summary>Lets the message loop run for a while, so timers and shown dialogs are handled.</summary>
        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>The end of a passed run: the analyzer judged as IkarusClass does, then OnPoverkaFinished(true).</summary>
        public static ResultAnalizer FinishRun(Form_Main main, uint serial)
        {
            IkarusClass dev = Field<IkarusClass>(main, "_dev");
            PeltaTo.DeviceVersion version = new PeltaTo.DeviceVersion();
            version._DeviceType = 0x1705;
            version._SerialNumVar = serial;
            version._SoftwareVersion = 0x0102;
            version._Model = 2;
            PeltaTo.Current[] current = { new PeltaTo.Current(), new PeltaTo.Current() };
            current[1]._pressure = new float[] { 2.5f, 2.5f };
            current[1]._vintegral = new double[] { 16, 16 };
            dev.Analizer.CopyData(current);
            Assert.True(dev.Analizer.AnalizePoverka(version, new PeltaTo.Kalibr()));
            dev.Stop = true;    // the run has ended: no Start toggle, nothing connects
            Call(main, "OnPoverkaFinished", true);
            return dev.Analizer;
        }

        /// <summary>A file of the program's Settings\Exe folder.</summary>
        public static string Exe(string name)
        {
            return Path.Combine(Application.StartupPath, "Settings", "Exe", name);
        }

        /// <summary>The records of this serial in the work folder's Access file, read as the program reads them.</summary>
        public static List<ResultAnalizer> Stored(uint serial)
        {
            DBAccessNamespace.DBAccess_Poverka db = new DBAccessNamespace.DBAccess_Poverka((CommonNamespace.ILogger)null);
            db.DBFilePath = Path.Combine(Application.StartupPath, "poverkadata.mdb");
            string err = "";
            Assert.Equal(CommonNamespace.tCode.sql_ok, db.Connect(ref err));
            List<ResultAnalizer> stored = new List<ResultAnalizer>();
            db.GetRecords(serial, stored, ref err);
            db.Disconnect(ref err);
            return stored;
        }

        /// <summary>The program's work folder (Application.StartupPath), emptied of earlier runs' files and results.</summary>
        public static string CleanWorkFolder()
        {
            string folder = Application.StartupPath;
            foreach (string sub in new[] { "Settings", "Logs", "Help", "PDF" })
            {
                if (Directory.Exists(Path.Combine(folder, sub)))
                {
                    Directory.Delete(Path.Combine(folder, sub), true);
                }
            }
            File.WriteAllBytes(Path.Combine(folder, "poverkadata.mdb"), new byte[0]);
            return folder;
        }
    }
}
