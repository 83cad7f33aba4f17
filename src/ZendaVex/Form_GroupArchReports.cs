/*
 * Collects device serial numbers, typed or scanned into a text box, then looks up each serial's
 * newest verification record and passes the found records to a callback. _serials and listCtrl are
 * kept in step: row i shows _serials[i], and any removal rebuilds the rows from the list so
 * numbering stays contiguous. TextChanged strips non-digits and, in scanner mode, restarts a timer
 * whose tick commits the text through AddSerial, while Enter commits at once. The _editSerial flag
 * mutes TextChanged while the code itself edits or focuses the box. buttonReport_Click saves the
 * print-calibration choice, queries Access or MySQL per serial, lists serials without data, and
 * calls callOnUpdateReports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CommonNamespace;
using DBAccessNamespace;
using DBMySqlNamespace;

namespace ZendaVex
{
  internal class Form_GroupArchReports : Form
  {
    /// <summary>
    /// Milliseconds without a text change after which the digits in textSerial are taken as one
    /// complete scanned serial.
    /// </summary>
    const int TIMER_INTERVAL_SCANNER = 1500;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox textSerial;
    private System.Windows.Forms.ListView listCtrl;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.Timer timer1;
    private System.Windows.Forms.Button buttonRemove;
    private System.Windows.Forms.Button buttonRemoveAll;
    private System.Windows.Forms.Button buttonReport;
    private System.Windows.Forms.CheckBox checkPrintCalibr;
    
    /// <summary>
    /// True while the code itself clears or focuses textSerial, so textSerial_TextChanged returns
    /// early and neither filters the text nor restarts the timer.
    /// </summary>
    private bool _editSerial = false;
    private bool _init = false;

    /// <summary>
    /// When _db is non-null the report queries go to Access through it, otherwise they go to
    /// _dbMySql.
    /// </summary>
    private DBAccess_Poverka _db;
    private DBMYSQL_Poverka _dbMySql;

    public delegate void OnUpdateReportsDelegate(List<ResultAnalizer> analizers, bool printCalibr);
    /// <summary>
    /// Set by the owner, and called by buttonReport_Click with the found records and the checkbox
    /// state.
    /// </summary>
    public OnUpdateReportsDelegate callOnUpdateReports = null;

    public delegate void SaveSettingsDelegate();
    private SaveSettingsDelegate _callSaveSettings = null;

    private MainWndSettings _settings = null;

    private Settings _appSettings = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.label2 = new System.Windows.Forms.Label();
      this.textSerial = new System.Windows.Forms.TextBox();
      this.listCtrl = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.buttonRemove = new System.Windows.Forms.Button();
      this.buttonRemoveAll = new System.Windows.Forms.Button();
      this.buttonReport = new System.Windows.Forms.Button();
      this.checkPrintCalibr = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(13, 7);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(96, 13);
      this.label2.TabIndex = 2;
      this.label2.Text = "Серийный номер:";
      // 
      // textSerial
      // 
      this.textSerial.Location = new System.Drawing.Point(16, 23);
      this.textSerial.Name = "textSerial";
      this.textSerial.Size = new System.Drawing.Size(408, 20);
      this.textSerial.TabIndex = 3;
      this.textSerial.TextChanged += new System.EventHandler(this.textSerial_TextChanged);
      this.textSerial.KeyPress += new KeyPressEventHandler(this.textSerial_KeyPress);
      // 
      // listCtrl
      // 
      this.listCtrl.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
      this.listCtrl.FullRowSelect = true;
      this.listCtrl.GridLines = true;
      this.listCtrl.HideSelection = false;
      this.listCtrl.Location = new System.Drawing.Point(16, 49);
      this.listCtrl.Name = "listCtrl";
      this.listCtrl.Size = new System.Drawing.Size(408, 185);
      this.listCtrl.TabIndex = 4;
      this.listCtrl.UseCompatibleStateImageBehavior = false;
      this.listCtrl.View = System.Windows.Forms.View.Details;
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "№";
      this.columnHeader1.Width = 80;
      // 
      // columnHeader2
      // 
      this.columnHeader2.Text = "Серийный номер";
      this.columnHeader2.Width = 300;
      // 
      // timer1
      // 
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // buttonRemove
      // 
      this.buttonRemove.Location = new System.Drawing.Point(16, 237);
      this.buttonRemove.Name = "buttonRemove";
      this.buttonRemove.Size = new System.Drawing.Size(110, 23);
      this.buttonRemove.TabIndex = 7;
      this.buttonRemove.Text = "Удалить";
      this.buttonRemove.UseVisualStyleBackColor = true;
      this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
      // 
      // buttonRemoveAll
      // 
      this.buttonRemoveAll.Location = new System.Drawing.Point(127, 237);
      this.buttonRemoveAll.Name = "buttonRemoveAll";
      this.buttonRemoveAll.Size = new System.Drawing.Size(110, 23);
      this.buttonRemoveAll.TabIndex = 8;
      this.buttonRemoveAll.Text = "Удалить все";
      this.buttonRemoveAll.UseVisualStyleBackColor = true;
      this.buttonRemoveAll.Click += new System.EventHandler(this.buttonRemoveAll_Click);
      // 
      // buttonReport
      // 
      this.buttonReport.Location = new System.Drawing.Point(349, 240);
      this.buttonReport.Name = "buttonReport";
      this.buttonReport.Size = new System.Drawing.Size(75, 23);
      this.buttonReport.TabIndex = 9;
      this.buttonReport.Text = "Отчет";
      this.buttonReport.UseVisualStyleBackColor = true;
      this.buttonReport.Click += new System.EventHandler(this.buttonReport_Click);
      // 
      // checkPrintCalibr
      // 
      this.checkPrintCalibr.AutoSize = true;
      this.checkPrintCalibr.Location = new System.Drawing.Point(16, 266);
      this.checkPrintCalibr.Name = "checkPrintCalibr";
      this.checkPrintCalibr.Size = new System.Drawing.Size(235, 17);
      this.checkPrintCalibr.TabIndex = 13;
      this.checkPrintCalibr.Text = "Печатать калибровочные коэффициенты";
      this.checkPrintCalibr.UseVisualStyleBackColor = true;
      // 
      // Form_GroupArchReports
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(436, 285);
      this.Controls.Add(this.checkPrintCalibr);
      this.Controls.Add(this.buttonReport);
      this.Controls.Add(this.buttonRemoveAll);
      this.Controls.Add(this.buttonRemove);
      this.Controls.Add(this.listCtrl);
      this.Controls.Add(this.textSerial);
      this.Controls.Add(this.label2);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form_GroupArchReports";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Серийные номера";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Serial numbers in list order, where index i matches listCtrl row i. AddSerial skips
    /// duplicates, but FillInitialList adds whatever it is given.
    /// </summary>
    private List<uint> _serials = new List<uint>();

    public Form_GroupArchReports(DBAccess_Poverka db, DBMYSQL_Poverka dbMySql, MainWndSettings settings, SaveSettingsDelegate callSaveSettings, List<uint> serials, Settings AppSettings)
    {
      _db = db;
      _dbMySql = dbMySql;

      _callSaveSettings = callSaveSettings;
      _settings = settings;
      _appSettings = AppSettings;

      InitializeComponent();

      // This must follow InitializeComponent because it writes into listCtrl and focuses
      // textSerial.
      FillInitialList(serials);

      //Select before any key input
      textSerial.Select();

      try
      {
        if (_settings != null)
        {
          // Restores the saved print-calibration choice. Any exception is swallowed so the dialog
          // still opens.
          checkPrintCalibr.Checked = _settings.PrintCalibr;
        }
      }
      catch (Exception)
      {
      }
      _init = true;
    }
    /// <summary>
    /// Returns the live list rather than a copy, so the caller sees additions and removals made in
    /// the dialog.
    /// </summary>
    public List<uint> Serials
    {
      get
      {
        return _serials;
      }
    }

    private void buttonOk_Click(object sender, EventArgs e)
    {
      OnOK();
    }

    private void textSerial_TextChanged(object sender, EventArgs e)
    {
      int n;
      String str = "";
      String digits = "";

      if (_editSerial) return;

      // Each change stops the timer before it may be restarted below, so a tick fires only after a
      // pause of the full interval.
      timer1.Enabled = false;

      str = textSerial.Text;
      for (n = 0; n < str.Length; n++)
      {
        char c = str[n];
        if (c >= '0' && c <= '9') digits += c;
      }

      if (!str.Equals(digits))
      {
        // The dropped characters were just typed or pasted before the caret, so the caret moves
        // back by their count and typing goes on where it was.
        n = textSerial.SelectionStart - (str.Length - digits.Length);
        // For "12a3" with the caret at 4, digits is "123" and the caret goes to 3. Assigning Text
        // raises TextChanged again, and that pass finds only digits and starts the timer in
        // scanner mode.
        textSerial.Text = digits;
        textSerial.SelectionStart = Math.Max(n, 0);
        return;
      }

      // Without scanner mode, a serial is added only when Enter is pressed.
      if (_appSettings.UseBarCodeScanner)
      {
        timer1.Interval = TIMER_INTERVAL_SCANNER;
        timer1.Enabled = true;
      }
    }

    private void AddListItem(UInt32 serial, bool select)
    {
      int count = listCtrl.Items.Count;
      // The row number is 1-based with two digits ("03" for the third row), and the serial is
      // padded to eight digits (1234 becomes "00001234").
      ListViewItem item = new ListViewItem((count + 1).ToString("D2"));
      ListViewItem.ListViewSubItem subitem =
      new ListViewItem.ListViewSubItem(item,
        serial.ToString("D8"));
      item.SubItems.Add(subitem);
      listCtrl.Items.Add(item);
      if (select)
      {
        // The new row replaces the current selection, so only the latest serial is selected.
        listCtrl.SelectedItems.Clear();
        item.Selected = true;
      }
    }
    private void OnOK()
    {
      try
      {
        if (_serials.Count == 0)
        {
          MessageBox.Show("Список серийных номеров пуст!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          return;
        }

        DialogResult = DialogResult.OK;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
      }
    }

    private void buttonRemove_Click(object sender, EventArgs e)
    {
      int i;

      if (listCtrl.Items.Count < 1)
      {
        MessageBox.Show("Отсутствуют номера для удаления!",
"Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return;
      }
      if (listCtrl.SelectedIndices.Count < 1)
      {
        MessageBox.Show("Отсутствуют выделенные номера для удаления!",
"Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return;
      }

      if (MessageBox.Show("Удалить все выделенные номера?", "Подтверждение",
        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        // This walks the selected indices from last to first, so each RemoveAt leaves the indices
        // still to be removed valid. This relies on SelectedIndices being in ascending order.
        int count = listCtrl.SelectedIndices.Count;

        for (i = 0; i < count; i++)
        {
          _serials.RemoveAt(listCtrl.SelectedIndices[count - i - 1]);
        }

        // The rows are rebuilt instead of removed one by one so the number column is renumbered
        // from 01.
        listCtrl.Items.Clear();

        for (i = 0; i < _serials.Count; i++)
        {
          AddListItem(_serials[i], false);
        }
      }
    }

    private void buttonRemoveAll_Click(object sender, EventArgs e)
    {
      if (listCtrl.Items.Count < 1)
      {
        MessageBox.Show("Отсутствуют номера для удаления!",
"Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return;
      }
      if (MessageBox.Show("Удалить все номера?", "Подтверждение",
        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        listCtrl.Items.Clear();
        _serials.Clear();
      }
    }

    private void FillInitialList(List<uint> list)
    {
      for (int i = 0; i < list.Count; i++)
      {
        UInt32 n = list[i];
        _serials.Add(n);
        AddListItem(n, true);

        // The focus call is guarded by _editSerial so it cannot trigger the filtering and timer
        // logic.
        _editSerial = true;
        textSerial.Select();
        _editSerial = false;
      }
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
      String str = "";
      try
      {
        str = textSerial.Text;

        // The timer is stopped before committing, so one pause adds the text only once.
        timer1.Enabled = false;

        AddSerial(str);
      }
      catch (Exception)
      {
      }
      finally
      {
        _editSerial = false;
      }
    }

    private void AddSerial(String str)
    {
      try
      {
        // The text is read from the box again, so both callers commit whatever it currently holds.
        str = textSerial.Text;

        _editSerial = true;
        // The box is cleared before parsing. A rejected entry is therefore lost, and the emptied
        // text does not restart the timer.
        textSerial.Text = "";
        _editSerial = false;

        if (!str.Equals(""))
        {
          int i;
          // Parse throws for values above UInt32.MaxValue (for example "4294967296"). The catch
          // drops the entry without a message.
          UInt32 n = UInt32.Parse(str);
          // This is a linear search. A serial already in the list is ignored without notice.
          for (i = 0; i < _serials.Count; i++)
          {
            if (_serials[i] == n) break;
          }
          if (i == _serials.Count)
          {
            _serials.Add(n);
            AddListItem(n, true);
          }

          _editSerial = true;
          textSerial.Select();
          _editSerial = false;
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        _editSerial = false;
      }
    }
    private void textSerial_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Enter commits the current text immediately, in scanner mode or not.
      if (textSerial.Focused && e.KeyChar == '\r')
      {
        try
        {
          AddSerial(textSerial.Text);
        }
        catch (Exception)
        {
        }
      }
    }

    private void buttonReport_Click(object sender, EventArgs e)
    {
      int i;
      int n;

      string s = "";
      string condition = "";
      string errstr = "";

      List<ResultAnalizer> outresults = new List<ResultAnalizer>();

      List<ResultAnalizer> versions = new List<ResultAnalizer>();

      tCode ret = tCode.sql_ok;

      if (_serials.Count < 1)
      {
        MessageBox.Show("Список приборов пуст!",
"Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return;
      }

      versions.Clear();

      try
      {
        if (_settings != null)
        {
          _settings.PrintCalibr = checkPrintCalibr.Checked;
          if (_callSaveSettings != null)
          {
            _callSaveSettings();
          }
        }
      }
      catch (Exception)
      {}

      try
      {
        // Each serial gets its own query, and its newest row, if any, is appended to versions.
        for (i = 0; i < _serials.Count; i++)
        {

          // Access is used when _db is set, otherwise MySQL. Both queries take the newest row by
          // column 5 for the serial in column 1, cast to the int it is stored as.
          if (_db != null)
          {
            condition = string.Format("{0}={1}",
              DBAccess_PoverkaCommon.StrColumnNames[1],
                (int)_serials[i]
              );

            s = string.Format("SELECT TOP 1 {0} FROM {1} WHERE ({2}) ORDER BY {3} DESC", "*",
                         DBAccess_PoverkaCommon.TableName,
                         condition,
                         DBAccess_PoverkaCommon.StrColumnNames[5]
                    );
            ret = _db.GetRecords(s, outresults, ref errstr);
          }
          else
          {
            condition = string.Format("`{0}`={1}",
              DBMySqlNamespace.DBMYSQL_PoverkaCommon.StrColumnNames[1],
                (int)_serials[i]
              );

            s = string.Format("SELECT {0} FROM `{1}`.`{2}` WHERE ({3}) ORDER BY {4} DESC LIMIT 1", "*",
                         DBMYSQL_Poverka.DataBaseName,
                         DBMySqlNamespace.DBMYSQL_PoverkaCommon.TableName,
                         condition,
                         DBMySqlNamespace.DBMYSQL_PoverkaCommon.StrColumnNames[5]
                    );
            ret = _dbMySql.GetRecords(s, outresults, ref errstr);
          }

          switch (ret)
          {
            // A serial with no record is skipped here and is reported later as missing.
            case tCode.sql_notfound:
              continue;
            case tCode.sql_ok:
              if (outresults.Count > 0)
              {
                versions.Add(outresults[0]);
              }
              break;
            // Any other result shows errstr and returns. This skips the settings save and the
            // callback, so no report is produced.
            default:
              MessageBox.Show(errstr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
              return;
          }
        }

        if (ret != tCode.sql_ok && ret != tCode.sql_notfound)
        {
          MessageBox.Show(errstr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        else if (versions.Count != _serials.Count)
        {
          condition = "";
          for (i = 0; i < _serials.Count; i++)
          {
            for (n = 0; n < versions.Count; n++)
            {
              if (versions[n].Version._SerialNumVar == _serials[i])
              {
                break;
              }
            }
            if (n == versions.Count)
            {
              condition += string.Format("Прибор №{0} - не найдены данные о поверке\r\n", _serials[i].ToString("D6"));
            }
          }
          MessageBox.Show(condition, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }

      // This runs after the catch, so the checkbox state is saved even if a query threw.
      if (_settings != null && _callSaveSettings != null)
      {
        _settings.PrintCalibr = checkPrintCalibr.Checked;
        _callSaveSettings();
      }

      // The callback runs whenever at least one record was found, even if some serials had no
      // data.
      if (callOnUpdateReports != null && versions.Count > 0)
      {
        callOnUpdateReports(versions, checkPrintCalibr.Checked);
      }
    }
  }
}
