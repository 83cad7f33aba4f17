/*
 * Scrolling log window that callers feed line by line through AddString and that survives being
 * closed by the user. Each added line trims the list to MaxLines and scrolls to the bottom; a user
 * close is turned into Hide so the same instance can be shown again, while other close reasons
 * such as application exit proceed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaVex
{
    /// <summary>
    /// Monitor window: shows the exchange log, at most MaxLines lines, the oldest dropped first.
    /// Closing it by the user only hides it and reports through callOnCloseMonitor.
    /// </summary>
    public class Form_LogWindow : Form
    {
        public delegate void OnCloseMonitor();
        public OnCloseMonitor callOnCloseMonitor;
        private int _maxLines = 1000;
        private ListBox listLog;

        public Form_LogWindow()
        {
            this.listLog = new ListBox();
            this.listLog.Dock = DockStyle.Fill;
            this.listLog.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.listLog.HorizontalScrollbar = true;
            this.listLog.IntegralHeight = false;
            this.ClientSize = new Size(640, 400);
            this.Controls.Add(this.listLog);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Монитор";
        }

        public int MaxLines
        {
            get { return _maxLines; }
            set { _maxLines = value; }
        }

        public void AddString(string line)
        {
            this.listLog.BeginUpdate();
            this.listLog.Items.Add(line);
            // With MaxLines 3 and three lines held, adding a fourth removes index 0 once; lowering
            // MaxLines only takes effect on the next AddString.
            while (this.listLog.Items.Count > _maxLines)
            {
                this.listLog.Items.RemoveAt(0);
            }
            this.listLog.TopIndex = this.listLog.Items.Count - 1;
            this.listLog.EndUpdate();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancel is set before base.OnFormClosing, so FormClosing handlers already see the
                // close cancelled.
                e.Cancel = true;
                this.Hide();
                if (callOnCloseMonitor != null)
                {
                    callOnCloseMonitor();
                }
            }
            base.OnFormClosing(e);
        }
    }
}
