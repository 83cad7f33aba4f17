/*
 * Dialog that collects a verifier name from the supplied list and a date, and passes both to
 * callUpdateReportDelegate when OK is pressed. The caller assigns the delegate before showing the
 * form; if it is left null, OK simply closes the form with no update. Cancel closes through the
 * Cancel button's DialogResult without calling the delegate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaVex
{
    /// <summary>
    /// Edits the verifier and the verification date of the shown reports; OK hands both to
    /// callUpdateReportDelegate.
    /// </summary>
    public class Form_EditReport : Form
    {
        public delegate void UpdateReportDelegate(string poveritel, DateTime date);
        public UpdateReportDelegate callUpdateReportDelegate;
        private ComboBox comboPoveritel;
        private DateTimePicker datePoverka;

        public Form_EditReport(List<string> poveritelList)
        {
            Label labelPoveritel = new Label();
            Label labelDate = new Label();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();
            this.comboPoveritel = new ComboBox();
            this.datePoverka = new DateTimePicker();
            labelPoveritel.AutoSize = true;
            labelPoveritel.Location = new Point(13, 13);
            labelPoveritel.Text = "Поверитель";
            this.comboPoveritel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboPoveritel.Location = new Point(16, 30);
            this.comboPoveritel.Size = new Size(215, 21);
            // The list is copied into the combo at construction, so later changes to poveritelList
            // are not shown; with an empty list no verifier is preselected.
            this.comboPoveritel.Items.AddRange(poveritelList.ToArray());
            if (this.comboPoveritel.Items.Count > 0)
            {
                this.comboPoveritel.SelectedIndex = 0;
            }
            labelDate.AutoSize = true;
            labelDate.Location = new Point(13, 60);
            labelDate.Text = "Дата поверки";
            // Short format shows only the date, but Value keeps the time of day it was initialised
            // with, and that full value is what the delegate receives.
            this.datePoverka.Format = DateTimePickerFormat.Short;
            this.datePoverka.Location = new Point(16, 77);
            this.datePoverka.Size = new Size(215, 20);
            buttonOk.Location = new Point(237, 12);
            buttonOk.Size = new Size(75, 23);
            buttonOk.Text = "OK";
            buttonOk.Click += new EventHandler(this.buttonOk_Click);
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(237, 41);
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Отмена";
            this.AcceptButton = buttonOk;
            this.CancelButton = buttonCancel;
            this.ClientSize = new Size(322, 110);
            this.Controls.Add(labelPoveritel);
            this.Controls.Add(this.comboPoveritel);
            this.Controls.Add(labelDate);
            this.Controls.Add(this.datePoverka);
            this.Controls.Add(buttonOk);
            this.Controls.Add(buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Данные отчета";
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (callUpdateReportDelegate != null)
            {
                // The delegate runs before DialogResult is set, so if it throws the form stays
                // open.
                callUpdateReportDelegate(this.comboPoveritel.Text, this.datePoverka.Value);
            }
            // Setting DialogResult closes a form shown with ShowDialog.
            this.DialogResult = DialogResult.OK;
        }
    }
}
