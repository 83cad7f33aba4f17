/*
 * Modal picker that offers the names in List and returns the chosen one through LastName. The
 * caller sets List and LastName before showing the form; Load copies the names into the drop-down
 * and preselects LastName, and OK writes the selection back into LastName. Cancel closes through
 * the Cancel button's DialogResult and leaves LastName as it was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaVex
{
    /// <summary>
    /// Choice of the metrologist for the ARSHIN export. OK closes only with a name chosen.
    /// </summary>
    public class FormMetrologistList : Form
    {
        private List<string> _list = new List<string>();
        private string _lastName = "";
        private ComboBox comboList;
        private Button buttonOk;
        private Button buttonCancel;

        public FormMetrologistList()
        {
            Label labelName = new Label();
            this.comboList = new ComboBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            labelName.AutoSize = true;
            labelName.Location = new Point(13, 13);
            labelName.Text = "Метролог";
            this.comboList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboList.Location = new Point(16, 30);
            this.comboList.Size = new Size(215, 21);
            this.buttonOk.Location = new Point(237, 12);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";
            // OK has no DialogResult of its own, so the form stays open until the handler sets one
            // after checking the selection; Enter goes through the same handler via AcceptButton.
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(237, 41);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Отмена";
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(322, 71);
            this.Controls.Add(labelName);
            this.Controls.Add(this.comboList);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Выбор метролога";
            this.Load += new EventHandler(this.FormMetrologistList_Load);
        }

        public List<string> List
        {
            get { return _list; }
            set { _list = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        private void FormMetrologistList_Load(object sender, EventArgs e)
        {
            this.comboList.Items.Clear();
            foreach (string name in _list)
            {
                this.comboList.Items.Add(name);
            }
            // IndexOf returns the first match, or -1 when LastName is not in the list, which
            // leaves the drop-down with nothing selected; for names {X, Y} and LastName Y the
            // index is 1.
            this.comboList.SelectedIndex = _list.IndexOf(_lastName);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (this.comboList.SelectedIndex < 0)
            {
                MessageBox.Show("Выберите метролога!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // In DropDownList style the text is the selected item's name, so on this path LastName
            // becomes one of the listed names.
            _lastName = this.comboList.Text;
            this.DialogResult = DialogResult.OK;
        }
    }
}
