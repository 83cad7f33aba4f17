/*
 * Wraps a CheckBox in a plain control so it can sit on a toolbar, forwarding every Checked change
 * to callOnChecked with the new state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaVex
{
    /// <summary>
    /// Check box for the toolbar; a change is reported through callOnChecked.
    /// </summary>
    public class MyToolStripCheckBox : Control
    {
        public delegate void OnCheckedDelegate(bool isChecked);
        public OnCheckedDelegate callOnChecked;
        private CheckBox checkBox;

        public MyToolStripCheckBox()
        {
            this.checkBox = new CheckBox();
            this.checkBox.AutoSize = true;
            this.checkBox.Location = new Point(0, 2);
            this.checkBox.CheckedChanged += new EventHandler(this.checkBox_CheckedChanged);
            this.Controls.Add(this.checkBox);
            this.Size = new Size(170, 22);
        }

        public bool IsChecked
        {
            get { return checkBox.Checked; }
            // Setting a different value raises CheckedChanged, so changes made from code are
            // reported through callOnChecked too.
            set { checkBox.Checked = value; }
        }

        public string TextName
        {
            get { return checkBox.Text; }
            // The control is resized to the check box's preferred width plus 4 pixels, so its
            // width follows the length of the text.
            set { checkBox.Text = value; this.Width = checkBox.PreferredSize.Width + 4; }
        }

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (callOnChecked != null)
            {
                callOnChecked(checkBox.Checked);
            }
        }
    }
}
