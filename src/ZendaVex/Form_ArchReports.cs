/*
 * Dialog that searches stored records by serial number, by date range, or both, through whichever
 * database object it was given. Each hit is listed as a checked row, and the checked records are
 * passed with the print-calibration flag to callOnUpdateReports. The constructor restores the
 * inputs from the shared MainWndSettings. The search and report buttons write them back and call
 * the save callback. Rows in listView1 and entries in _analizers are filled together in the same
 * order, and buttonReport_Click relies on that index match to map checked rows back to records.
 */
namespace ZendaVex
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using DBAccessNamespace;
    using DBMySqlNamespace;
    using PeltaTo;
    using CommonNamespace;

    internal class Form_ArchReports : Form
    {
        /// <summary>
        /// Receives only the checked records, never an empty list, plus the print-calibration
        /// checkbox state.
        /// </summary>
        public delegate void OnUpdateReportsDelegate(List<ResultAnalizer> analizers, bool printCalibr);

        public delegate void SaveSettingsDelegate();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonReport;
        private System.Windows.Forms.CheckBox checkBoxSerial;
        private System.Windows.Forms.Label label1;
        private CommonNamespace.MyNumericTextBox textSerial;
        private System.Windows.Forms.CheckBox checkDates;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Button buttonSearch;
        private System.Windows.Forms.CheckBox checkPrintCalibr;
        private System.Windows.Forms.CheckBox checkBoxSelectAll;

        /// <summary>
        /// Records from the last successful search; entry i backs row i of listView1.
        /// </summary>
        private System.Collections.Generic.List<ResultAnalizer> _analizers = new System.Collections.Generic.List<ResultAnalizer>();

        /// <summary>
        /// Assigned by the owner; while it is null the report button only saves the print flag.
        /// </summary>
        public OnUpdateReportsDelegate callOnUpdateReports;

        /// <summary>
        /// Queries go to _db whenever it is non-null and to _dbMySql otherwise.
        /// </summary>
        private DBAccessNamespace.DBAccess_Poverka _db;

        private DBMySqlNamespace.DBMYSQL_Poverka _dbMySql;

        private Form_ArchReports.SaveSettingsDelegate _callSaveSettings;
        private CommonNamespace.MainWndSettings _settings;

        public Form_ArchReports(DBAccessNamespace.DBAccess_Poverka db, DBMySqlNamespace.DBMYSQL_Poverka dbMySql, CommonNamespace.MainWndSettings settings, SaveSettingsDelegate callSaveSettings)
        {
            this._db = db;
            this._dbMySql = dbMySql;
            this._callSaveSettings = callSaveSettings;
            this._settings = settings;

            // Must run before the saved settings are copied into the controls, which it creates.
            // An exception in the copy, such as a saved date outside a picker's allowed range, is
            // swallowed. The assignments after it are skipped and those controls keep their
            // designer defaults.
            this.InitializeComponent();

            try
            {
                if (this._settings != null)
                {
                    this.textSerial.Text = this._settings.Serial.ToString();

                    this.checkBoxSerial.Checked = this._settings.CheckSerial;
                    this.checkDates.Checked = this._settings.CheckDates;
                    this.dateTimePicker1.Value = this._settings.Date1;
                    this.dateTimePicker2.Value = this._settings.Date2;

                    this.checkPrintCalibr.Checked = this._settings.PrintCalibr;
                }
            }
            catch (Exception)
            {

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonReport = new System.Windows.Forms.Button();
            this.checkBoxSerial = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkDates = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.checkPrintCalibr = new System.Windows.Forms.CheckBox();
            this.textSerial = new CommonNamespace.MyNumericTextBox();
            this.checkBoxSelectAll = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(383, 4);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Закрыть";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // buttonReport
            // 
            this.buttonReport.Location = new System.Drawing.Point(383, 253);
            this.buttonReport.Name = "buttonReport";
            this.buttonReport.Size = new System.Drawing.Size(75, 23);
            this.buttonReport.TabIndex = 1;
            this.buttonReport.Text = "Отчет";
            this.buttonReport.UseVisualStyleBackColor = true;
            this.buttonReport.Click += new System.EventHandler(this.buttonReport_Click);
            // 
            // checkBoxSerial
            // 
            this.checkBoxSerial.AutoSize = true;
            this.checkBoxSerial.Location = new System.Drawing.Point(13, 30);
            this.checkBoxSerial.Name = "checkBoxSerial";
            this.checkBoxSerial.Size = new System.Drawing.Size(15, 14);
            this.checkBoxSerial.TabIndex = 2;
            this.checkBoxSerial.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(37, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Серийный номер:";
            // 
            // checkDates
            // 
            this.checkDates.AutoSize = true;
            this.checkDates.Location = new System.Drawing.Point(13, 73);
            this.checkDates.Name = "checkDates";
            this.checkDates.Size = new System.Drawing.Size(15, 14);
            this.checkDates.TabIndex = 5;
            this.checkDates.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(37, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Дата с:";
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePicker1.Location = new System.Drawing.Point(35, 69);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(99, 20);
            this.dateTimePicker1.TabIndex = 7;
            // 
            // dateTimePicker2
            // 
            this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePicker2.Location = new System.Drawing.Point(140, 69);
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.dateTimePicker2.Size = new System.Drawing.Size(99, 20);
            this.dateTimePicker2.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(142, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(51, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Дата по:";
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(13, 95);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(364, 181);
            this.listView1.TabIndex = 10;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "№";
            this.columnHeader1.Width = 65;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Серийный номер";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader2.Width = 120;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Дата";
            this.columnHeader3.Width = 120;
            // 
            // buttonSearch
            // 
            this.buttonSearch.Location = new System.Drawing.Point(245, 69);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(132, 23);
            this.buttonSearch.TabIndex = 11;
            this.buttonSearch.Text = "Поиск";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // checkPrintCalibr
            // 
            this.checkPrintCalibr.AutoSize = true;
            this.checkPrintCalibr.Location = new System.Drawing.Point(13, 302);
            this.checkPrintCalibr.Name = "checkPrintCalibr";
            this.checkPrintCalibr.Size = new System.Drawing.Size(235, 17);
            this.checkPrintCalibr.TabIndex = 12;
            this.checkPrintCalibr.Text = "Печатать калибровочные коэффициенты";
            this.checkPrintCalibr.UseVisualStyleBackColor = true;
            // 
            // textSerial
            // 
            this.textSerial.AllowFloat = false;
            this.textSerial.AllowNagative = false;
            this.textSerial.Location = new System.Drawing.Point(34, 27);
            this.textSerial.Name = "textSerial";
            this.textSerial.Size = new System.Drawing.Size(100, 20);
            this.textSerial.TabIndex = 4;
            // 
            // checkBoxSelectAll
            // 
            this.checkBoxSelectAll.AutoSize = true;
            this.checkBoxSelectAll.Location = new System.Drawing.Point(13, 280);
            this.checkBoxSelectAll.Name = "checkBoxSelectAll";
            this.checkBoxSelectAll.Size = new System.Drawing.Size(143, 17);
            this.checkBoxSelectAll.TabIndex = 13;
            this.checkBoxSelectAll.Text = "Выбрать/сбросить все";
            this.checkBoxSelectAll.UseVisualStyleBackColor = true;
            this.checkBoxSelectAll.CheckedChanged += new System.EventHandler(this.checkBoxSelectAll_CheckedChanged);
            // 
            // Form_ArchReports
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(465, 325);
            this.Controls.Add(this.checkBoxSelectAll);
            this.Controls.Add(this.checkPrintCalibr);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.dateTimePicker2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.dateTimePicker1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkDates);
            this.Controls.Add(this.textSerial);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxSerial);
            this.Controls.Add(this.buttonReport);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Form_ArchReports";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Архивные отчеты";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            int i;
            // The checkbox states are read once here and pick the query branch below.
            bool serial = this.checkBoxSerial.Checked;
            bool date = this.checkDates.Checked;
            tCode code = tCode.sql_ok;
            string mes = "";

            // This order check applies only when the date filter is on; equal dates pass.
            if (date && dateTimePicker1.Value > dateTimePicker2.Value)
            {
                MessageBox.Show("Дата \"с\" больше даты \"по\"!", "Информация",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                return;
            }

            try
            {
                if (this._settings != null)
                {
                    // Empty or non-numeric serial text keeps the saved serial; the settings below
                    // are saved all the same.
                    uint serialValue;
                    if (UInt32.TryParse(this.textSerial.Text, out serialValue))
                    {
                        this._settings.Serial = serialValue;
                    }

                    this._settings.CheckSerial = this.checkBoxSerial.Checked;
                    this._settings.CheckDates = this.checkDates.Checked;
                    this._settings.Date1 = this.dateTimePicker1.Value;
                    this._settings.Date2 = this.dateTimePicker2.Value;

                    this._settings.PrintCalibr = this.checkPrintCalibr.Checked;

                    if (this._callSaveSettings != null)
                    {
                        this._callSaveSettings.Invoke();
                    }
                }
            }
            catch (Exception)
            {

            }


            // Emptied before the query, together with the rows shown for them, so a failed or
            // skipped search leaves no old records behind.
            this._analizers.Clear();
            this.listView1.Items.Clear();
            
            try
            {
                // With both filters off the search ends here, after the settings were saved and
                // the list emptied.
                if (!serial && !date)
                {
                    return;
                }
                
                if (serial && !date)
                {
                    if (_db != null)
                    {
                        // UInt32.Parse throws on empty or non-numeric text, unlike the TryParse
                        // above. The catch at the end shows that message in a box and no query
                        // runs.
                        code = _db.GetRecords(System.UInt32.Parse(this.textSerial.Text), _analizers, ref mes);
                    }
                    else
                    {
                        code = _dbMySql.GetRecords(System.UInt32.Parse(this.textSerial.Text), _analizers, ref mes);
                    }
                }
                else if (!serial && date)
                {
                    if (_db != null)
                    {
                        code = _db.GetRecords(this.dateTimePicker1.Value, this.dateTimePicker2.Value, _analizers, ref mes);
                    }
                    else
                    {
                        code = _dbMySql.GetRecords(this.dateTimePicker1.Value, this.dateTimePicker2.Value, _analizers, ref mes);
                    }
                }
                else
                {
                    if (_db != null)
                    {
                        code = _db.GetRecords(uint.Parse(this.textSerial.Text), this.dateTimePicker1.Value,
                                              this.dateTimePicker2.Value, _analizers, ref mes);
                    }
                    else
                    {
                        code = _dbMySql.GetRecords(uint.Parse(this.textSerial.Text), this.dateTimePicker1.Value,
                                              this.dateTimePicker2.Value, _analizers, ref mes);
                    }
                }
                
                // A non-ok code shows the database's message in mes and adds no rows.
                if (code != CommonNamespace.tCode.sql_ok)
                {
                    MessageBox.Show(mes, "Информация",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    this.listView1.Items.Clear();

                    if (this._analizers.Count > 0)
                    {
                        for (i = 0; i < this._analizers.Count; i++)
                        {
                            ListViewItem item = new ListViewItem(this._analizers[i].RecId.ToString());
                            // D6 zero-pads to six digits, so serial 42 shows as 000042; longer
                            // serials show in full.
                            item.SubItems.Add(this._analizers[i].Version._SerialNumVar.ToString("D6"));
                            item.SubItems.Add(CommonNamespace.DateFormatter.Date_DDMMYYYY(this._analizers[i].PoverkaDate)
                                + " " + CommonNamespace.DateFormatter.Date_HHMMSS(this._analizers[i].PoverkaDate));
                            // Every found record starts checked, so pressing Report without
                            // changes sends them all.
                            item.Checked = true;
                            this.listView1.Items.Add(item);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Ничего не найдено. Попробуйте изменить параметры поиска", "Информация",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", 
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Collects the checked records by taking the same index i from _analizers as from the list
        /// rows.
        /// </summary>
        private void buttonReport_Click(object sender, EventArgs e)
        {
            int i;
            List<ResultAnalizer> analizer = new List<ResultAnalizer>();
            
            for (i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i].Checked == true)
                {
                    analizer.Add(_analizers[i]);
                }
            }

            // Unlike the search button, this saves the print flag only when both the settings and
            // the save callback exist.
            if (this._settings != null && this._callSaveSettings != null)
            {
                _settings.PrintCalibr = this.checkPrintCalibr.Checked;
                this._callSaveSettings.Invoke();
            }

            // With nothing checked or no callback the dialog stays open without a message.
            // Otherwise setting DialogResult closes a form shown with ShowDialog, using Cancel
            // like the close button.
            if (callOnUpdateReports != null && analizer.Count > 0)
            {
                callOnUpdateReports.Invoke(analizer, this.checkPrintCalibr.Checked);
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Applies the select-all box's new state to every row. Rows changed by hand in between are
        /// overwritten on the next toggle, and an empty list is left as is.
        /// </summary>
        private void checkBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            int i;
            bool check = true;

            if (this.checkBoxSelectAll.Checked == false)
            {
                check = false;
            }

            for (i = 0; i < this.listView1.Items.Count; i++)
            {
                this.listView1.Items[i].Checked = check;
            }
        }
    }
}
