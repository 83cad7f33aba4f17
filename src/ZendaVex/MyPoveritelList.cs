/*
 * Labelled drop-down of verifiers whose items the owner fills through ComboList. Every selection
 * change goes through comboList_SelectedIndexChanged, which calls callOnPoveritelChanged unless
 * Init is true; the callback gets no arguments, so the receiver reads the new choice from
 * ComboList.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaVex
{
    /// <summary>
    /// Verifier choice on the toolbar. A change made by the user, while Init is false, is reported
    /// through callOnPoveritelChanged.
    /// </summary>
    public class MyPoveritelList : UserControl
    {
        public delegate void OnPoveritelChangedDelegate();
        public OnPoveritelChangedDelegate callOnPoveritelChanged;
        private bool _init;
        private Label labelName;
        private ComboBox comboList;

        public MyPoveritelList()
        {
            this.labelName = new Label();
            this.comboList = new ComboBox();
            this.SuspendLayout();
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(0, 4);
            this.labelName.Text = "Поверитель:";
            this.comboList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboList.Location = new Point(75, 0);
            this.comboList.Size = new Size(180, 21);
            this.comboList.SelectedIndexChanged += new EventHandler(this.comboList_SelectedIndexChanged);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.comboList);
            this.Size = new Size(258, 22);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ComboBox ComboList
        {
            get { return comboList; }
        }

        /// <summary>
        /// SelectedIndexChanged also fires for changes made from code, so the owner sets Init to
        /// true while filling or selecting items and back to false after; Init starts false.
        /// </summary>
        public bool Init
        {
            get { return _init; }
            set { _init = value; }
        }

        private void comboList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // No callback is assigned by default, so nothing is reported until one is set.
            if (!_init && (callOnPoveritelChanged != null))
            {
                callOnPoveritelChanged();
            }
        }
    }
}
