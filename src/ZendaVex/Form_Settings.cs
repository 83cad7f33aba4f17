/*
 * Implements a modal settings dialog for a Settings object. The constructor fills the fixed
 * drop-down lists, the serial-port lists and the verifier list view, and only then does the Load
 * event run SetValues to select entries from m_settings, so items must exist before indices are
 * chosen. OK copies the controls back into m_settings and closes the dialog only if
 * Form_Main.CheckIfAccessDbExist succeeds. Verifier additions, edits and removals, the work-folder
 * checkbox and the browsed database file are written into m_settings at once, so they stay there
 * whether or not the dialog ends with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;

namespace ZendaVex
{
    /// <summary>
    /// Класс формы редактирования настроек
    /// </summary>
    internal class Form_Settings : Form
    {
        /// <summary>
        /// Класс для хранения настроек
        /// </summary>
        private Settings m_settings;

        /// <summary>
        /// Used only to pass to Form_Main.CheckIfAccessDbExist when OK is pressed.
        /// </summary>
        private CommonNamespace.ILogger m_logger;

        /// <summary>
        /// Disposed in Dispose(bool) when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textIPAddr;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Configured in InitializeComponent with AllowFloat and AllowNagative set to false; its
        /// text is read with int.Parse on OK.
        /// </summary>
        private CommonNamespace.MyNumericTextBox textIPPort;
        private System.Windows.Forms.Label label3;
        private CommonNamespace.MyComboBox comboConnectType;
        private CommonNamespace.MyComboBox comboComm;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Index 0 is the "авто" entry and index i + 1 shows _baudRates[i], so 9600 sits at 1 and
        /// 19200 at 2.
        /// </summary>
        private CommonNamespace.MyComboBox comboBaudRate;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private CommonNamespace.MyComboBox comboCommSks6;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        /// <summary>
        /// Row i mirrors m_settings.PoveritelList[i], and its first column shows i + 1; the add,
        /// edit and remove handlers keep this alignment.
        /// </summary>
        private System.Windows.Forms.ListView listViewPoveritel;
        private System.Windows.Forms.Button buttonPoveritelAdd;
        private System.Windows.Forms.Button buttonPoveritelEdit;
        private System.Windows.Forms.Button buttonPoveritelRemove;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.TextBox editOwner;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        /// <summary>
        /// Hidden by InitializeComponent, yet SetValues and OK still copy FormNumber through it.
        /// </summary>
        private System.Windows.Forms.TextBox editFormNumber;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private CommonNamespace.MyComboBox comboReportType;
        private System.Windows.Forms.CheckBox checkBoxAutoForm;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.GroupBox groupBoxDbParams;
        private System.Windows.Forms.TextBox textBoxDbPath;
        private System.Windows.Forms.CheckBox checkBoxDbUseWorkFolder;
        private System.Windows.Forms.Button buttonDbBrowse;
        private System.Windows.Forms.CheckBox checkBoxCreatePdf;
        private System.Windows.Forms.CheckBox checkBoxUseBarCodeScanner;

        /// <summary>
        /// Список возможных скоростей COM-порта
        /// </summary>
        private int[] _baudRates = new int[] { 9600, 19200 };

        /// <summary>
        /// Рабочий каталог
        /// </summary>
        private string m_workFolder = "";

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="settings">Класс для хранения настроек</param>
        public Form_Settings(Settings settings, string workFolder, CommonNamespace.ILogger logger)
        {
            // The same m_settings object is read by SetValues and written by OK and by the list
            // and database handlers.
            m_settings = settings;
            m_workFolder = workFolder;
            m_logger = logger;
            
            // Must run before any line below, because they all use controls it creates.
            InitializeComponent();

            comboConnectType.Items.Clear();
            // The combo index doubles as the tConnectType value: OK casts SelectedIndex to the
            // enum and SetValues casts it back, so StrConnectType must be in enum order.
            for (int i = 0; i < Settings.StrConnectType.Length; i++)
            {
                comboConnectType.Items.Add(Settings.StrConnectType[i]);
            }

            // вывод списка возможных скоростей COM-порта            
            comboBaudRate.Items.Clear();
            comboBaudRate.Items.Add("авто");
            for (int i = 0; i < _baudRates.Length; i++)
            {
                comboBaudRate.Items.Add(_baudRates[i].ToString());
            }

            // ReportType is stored as this index: 0 for "Стандарт", 1 for "Росстандарт".
            comboReportType.Items.Clear();
            comboReportType.Items.Add("Стандарт");
            comboReportType.Items.Add("Росстандарт");

            // Both port combos are still empty here, so their previous text is "" and SetComm
            // picks the first port, if any; SetValues later selects the saved ports.
            UpdateSerialList();

            // список поверителей
            listViewPoveritel.Items.Clear();
            // The verifier list view is filled only here, not in SetValues, so replacing Settings
            // after construction leaves it showing the old list.
            for (int i = 0; i < m_settings.PoveritelList.Count; i++)
            {
                System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem((i + 1).ToString());
                item.SubItems.Add(m_settings.PoveritelList[i]);
                listViewPoveritel.Items.Add(item);
            }
        }

        /// <summary>
        /// Класс для хранения настроек
        /// </summary>
        public Settings Settings
        {
            get { return m_settings; }
            set { m_settings = value; }
        }

        /// <summary>
        /// Обработчик события Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Settings_Load(object sender, EventArgs e)
        {
            // Runs after the constructor has filled every item list, so the SelectedIndex
            // assignments in SetValues have entries to select.
            SetValues();
        }

        /// <summary>
        /// Обработчик события Click для кнопки OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            string str = "";
            try
            {
                // SelectedIndex is -1 when nothing is selected, and that case falls back to
                // ethernet.
                if (comboConnectType.SelectedIndex >= 0)
                {
                    m_settings.ConnectType = (Settings.tConnectType)comboConnectType.SelectedIndex;
                }
                else
                {
                    m_settings.ConnectType = Settings.tConnectType.ethernet;
                }
                
                m_settings.IPAddress = textIPAddr.Text;
                // int.Parse throws on empty or out-of-range text, for example "" or "99999999999";
                // the catch below shows the message and the dialog stays open, while ConnectType
                // and IPAddress keep the values just assigned.
                m_settings.IPPort = int.Parse(textIPPort.Text);
                
                m_settings.Owner = editOwner.Text;
                m_settings.FormNumber = editFormNumber.Text;

                // установка скорости обмена COM-порта
                if (comboBaudRate.SelectedIndex < 1)
                {
                    // Covers both the "авто" entry (index 0) and no selection (-1); BaudRate keeps
                    // its previous value.
                    m_settings.AutoBaudRate = true;
                }
                else
                {
                    // For example index 2 gives "19200", which parses to 19200; empty text falls
                    // back to 9600.
                    str = comboBaudRate.Text;
                    m_settings.BaudRate = (str == "") ? 9600 : int.Parse(str);
                    m_settings.AutoBaudRate = false;
                }
                // The combos are DropDownList, so Text is a listed port name, or "" when no ports
                // were found.
                m_settings.CommPort = comboComm.Text;
                m_settings.CommPortSks6 = comboCommSks6.Text;
                m_settings.ReportType = comboReportType.SelectedIndex;
                m_settings.AutoFormNumber = checkBoxAutoForm.Checked;
                m_settings.DbWorkFolder = textBoxDbPath.Text;
                m_settings.DbUseWorkFolder = checkBoxDbUseWorkFolder.Checked;
                m_settings.CreatePDFWhilePrinting = checkBoxCreatePdf.Checked;
                m_settings.UseBarCodeScanner = checkBoxUseBarCodeScanner.Checked;
                
                // On failure the method returns without setting DialogResult, so the dialog stays
                // open, but every field above is already written.
                if (!Form_Main.CheckIfAccessDbExist(m_workFolder, m_settings.DbUseWorkFolder, m_settings.DbWorkFolder, m_logger))
                {
                    return;
                }
                // Setting DialogResult on a modal form closes it and returns OK to the ShowDialog
                // caller.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Any parse or assignment failure lands here; the dialog stays open for
                // correction.
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Функция установки значений полей в соответствии с полями из настроек
        /// </summary>
        private void SetValues()
        {
            try
            {
                // A value outside the combo's range throws, and the outer catch then skips every
                // field below.
                comboConnectType.SelectedIndex = (int)m_settings.ConnectType;
                // A null IPAddress, Owner or FormNumber throws here too, leaving the remaining
                // controls unset.
                textIPAddr.Text = m_settings.IPAddress.ToString();
                textIPPort.Text = m_settings.IPPort.ToString();

                editOwner.Text = m_settings.Owner.ToString();
                editFormNumber.Text = m_settings.FormNumber.ToString();
                
                // COM-порт
                if (m_settings.AutoBaudRate)
                {
                    comboBaudRate.SelectedIndex = 0;
                }
                else
                {
                    // A rate not in _baudRates, for example 4800, matches nothing and leaves the
                    // combo unselected at -1; pressing OK then turns AutoBaudRate on.
                    for (int i = 0; i < _baudRates.Length; i++)
                    {
                        if (_baudRates[i] == m_settings.BaudRate)
                        {
                            comboBaudRate.SelectedIndex = i + 1;
                            break;
                        }
                    }
                }

                // A saved port that is not present now falls back to the first listed port.
                SetComm(comboComm, m_settings.CommPort);
                SetComm(comboCommSks6, m_settings.CommPortSks6);
                
                try
                {
                    // The inner try keeps a bad ReportType local: for example 5 throws and selects
                    // 1, and the remaining fields are still set; -1 is accepted and just clears
                    // the selection.
                    comboReportType.SelectedIndex = m_settings.ReportType;
                }
                catch (Exception)
                {
                    comboReportType.SelectedIndex = 1;
                }
                checkBoxAutoForm.Checked = m_settings.AutoFormNumber;
                textBoxDbPath.Text = m_settings.DbWorkFolder;
                checkBoxDbUseWorkFolder.Checked = m_settings.DbUseWorkFolder;
                // Setting Checked above can raise CheckedChanged, which writes the same value back
                // and sets the same Enabled states.
                textBoxDbPath.Enabled = !m_settings.DbUseWorkFolder;
                buttonDbBrowse.Enabled = !m_settings.DbUseWorkFolder;
                checkBoxCreatePdf.Checked = m_settings.CreatePDFWhilePrinting;
                checkBoxUseBarCodeScanner.Checked = m_settings.UseBarCodeScanner;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Esc sets Cancel, which closes the modal dialog just as buttonCancel does.
        /// </summary>
        private void Form_Settings_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Обновить список COM-портов в выпадающих списках
        /// </summary>
        private void UpdateSerialList()
        {
            int i;
            // Both texts are captured before the lists are cleared so the same ports can be
            // reselected afterwards.
            string prevComm = comboComm.Text;
            string prevCommSks6 = comboCommSks6.Text;
            string[] serialPortNames = null;

            comboComm.Items.Clear();
            comboCommSks6.Items.Clear();
            try
            {
                // If enumeration throws, serialPortNames stays null and both lists stay empty.
                serialPortNames = SerialPort.GetPortNames();
            }
            catch (Exception)
            {
            }
            if (serialPortNames != null)
            {
                for (i = 0; i < serialPortNames.Length; i++)
                {
                    // Both combos have Sorted set, so items appear in string order, for example
                    // "COM10" before "COM2", whatever order GetPortNames returns.
                    comboComm.Items.Add(serialPortNames[i]);
                    comboCommSks6.Items.Add(serialPortNames[i]);
                }
            }
            SetComm(comboComm, prevComm);
            SetComm(comboCommSks6, prevCommSks6);
        }

        /// <summary>
        /// Установить выбранное значение COM-порта
        /// </summary>
        /// <param name="combo">MyComboBox</param>
        /// <param name="comnum">Название COM-порта</param>
        private void SetComm(CommonNamespace.MyComboBox combo, string comnum)
        {
            // Selects the first item whose text equals comnum exactly, otherwise item 0; with no
            // items the selection is left unchanged.
            int i;
            int ind_com = -1;

            try
            {
                for (i = 0; i < combo.Items.Count; i++)
                {
                    // Items are compared as strings; every item added by this form is a string.
                    if ((string)combo.Items[i] == comnum)
                    {
                        ind_com = i;
                        break;
                    }
                }
                if (ind_com != -1)
                {
                    combo.SelectedIndex = ind_com;
                }
                else if (combo.Items.Count > 0)
                {
                    combo.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        private void buttonPoveritelAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // The editor starts empty and is disposed by the using block after it closes.
                using(CommonNamespace.FormEditTextValue frmEdit = new CommonNamespace.FormEditTextValue("Добавление записи", "Поверитель", ""))
                {
                    if (frmEdit.ShowDialog() == DialogResult.OK)
                    {
                        // The value is appended to both lists at the end, so index alignment holds
                        // and the new row number is Count + 1.
                        m_settings.PoveritelList.Add(frmEdit.Value);
                        System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem((listViewPoveritel.Items.Count + 1).ToString());
                        item.SubItems.Add(frmEdit.Value);
                        listViewPoveritel.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void buttonPoveritelEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // MultiSelect is false, so at most one index is selected and the button does
                // nothing when none is.
                if (listViewPoveritel.SelectedIndices.Count > 0)
                {
                    int ind = listViewPoveritel.SelectedIndices[0];
                    // The editor is prefilled from the row's second column, which holds the same
                    // text as PoveritelList[ind].
                    using (CommonNamespace.FormEditTextValue frmEdit = new CommonNamespace.FormEditTextValue("Изменение записи", "Поверитель", listViewPoveritel.Items[ind].SubItems[1].Text))
                    {
                        if (frmEdit.ShowDialog() == DialogResult.OK)
                        {
                            // The same index addresses both lists because their rows are kept
                            // aligned.
                            m_settings.PoveritelList[ind] = frmEdit.Value;
                            listViewPoveritel.Items[ind].SubItems[1].Text = frmEdit.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void buttonPoveritelRemove_Click(object sender, EventArgs e)
        {
            try
            {
                if (listViewPoveritel.SelectedIndices.Count > 0)
                {
                    int ind = listViewPoveritel.SelectedIndices[0];
                    // The confirmation text is taken from m_settings rather than the list view;
                    // both hold the same value.
                    if (MessageBox.Show(string.Format("Удалить запись \"{0}\"?", m_settings.PoveritelList[ind]), "Подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // Both are removed at the same index so that later rows stay aligned; the
                        // rows after it are numbered anew.
                        m_settings.PoveritelList.RemoveAt(ind);
                        listViewPoveritel.Items.RemoveAt(ind);
                        // For example, removing row 2 of 4 relabels the old rows 3 and 4 as "2"
                        // and "3".
                        for (int i = ind; i < listViewPoveritel.Items.Count; i++)
                        {
                            listViewPoveritel.Items[i].Text = (i + 1).ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Writes into m_settings immediately, so the choice stays there even if the dialog is
        /// cancelled.
        /// </summary>
        private void checkBoxDbUseWorkFolder_CheckedChanged(object sender, EventArgs e)
        {
            m_settings.DbUseWorkFolder = checkBoxDbUseWorkFolder.Checked;
            textBoxDbPath.Enabled = !m_settings.DbUseWorkFolder;
            buttonDbBrowse.Enabled = !m_settings.DbUseWorkFolder;
        }

        private void buttonDbBrowse_Click(object sender, EventArgs e)
        {
            string direcroty = "";
            OpenFileDialog ofd = new OpenFileDialog();
            
            // The filter restricts the dialog to *.mdb files, and Multiselect is off so FileName
            // holds exactly one path.
            ofd.Filter = string.Format("Базы данных {0}(*.mdb)|*.MDB","Access");
            ofd.Title = string.Format("Выбор файла базы данных {0}", "");            
            ofd.Multiselect = false;
            
            try
            {
                // DbWorkFolder holds a full .mdb file path, so its directory is used. An invalid
                // path leaves "", a null path or a root gives null, and the dialog then opens in
                // the startup folder.
                direcroty = System.IO.Path.GetDirectoryName(m_settings.DbWorkFolder);
            }
            catch (Exception)
            {
            }

            // Empty or null means no usable directory was found, so the dialog opens in the
            // application startup folder instead.
            if (string.IsNullOrEmpty(direcroty))
            {
                ofd.InitialDirectory = Application.StartupPath;
            }
            else
            {
                ofd.InitialDirectory = direcroty;
            }
            
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Written before OK, so the new path stays in m_settings even if the dialog is
                    // later cancelled.
                    m_settings.DbWorkFolder = ofd.FileName;
                    textBoxDbPath.Text = ofd.FileName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            ofd.Dispose();
        }

        /// <summary>
        /// Releases the components container when disposing, then lets the base Form release the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the event handlers. buttonCancel has
        /// DialogResult Cancel and is also the form's CancelButton, so it closes the dialog without
        /// a handler. All combos are DropDownList, which keeps their Text limited to listed items
        /// or "".
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Settings));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textIPAddr = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.listViewPoveritel = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.buttonPoveritelAdd = new System.Windows.Forms.Button();
            this.buttonPoveritelEdit = new System.Windows.Forms.Button();
            this.buttonPoveritelRemove = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.editOwner = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.editFormNumber = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.checkBoxAutoForm = new System.Windows.Forms.CheckBox();
            this.label14 = new System.Windows.Forms.Label();
            this.groupBoxDbParams = new System.Windows.Forms.GroupBox();
            this.buttonDbBrowse = new System.Windows.Forms.Button();
            this.textBoxDbPath = new System.Windows.Forms.TextBox();
            this.checkBoxDbUseWorkFolder = new System.Windows.Forms.CheckBox();
            this.comboReportType = new CommonNamespace.MyComboBox();
            this.comboCommSks6 = new CommonNamespace.MyComboBox();
            this.comboBaudRate = new CommonNamespace.MyComboBox();
            this.comboComm = new CommonNamespace.MyComboBox();
            this.comboConnectType = new CommonNamespace.MyComboBox();
            this.textIPPort = new CommonNamespace.MyNumericTextBox();
            this.checkBoxCreatePdf = new System.Windows.Forms.CheckBox();
            this.checkBoxUseBarCodeScanner = new System.Windows.Forms.CheckBox();
            this.groupBoxDbParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 96);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "IP адрес:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(172, 96);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "IP порт:";
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.Location = new System.Drawing.Point(333, 9);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 4;
            this.buttonOk.Text = "ОК";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(333, 33);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textIPAddr
            // 
            this.textIPAddr.Location = new System.Drawing.Point(16, 112);
            this.textIPAddr.Name = "textIPAddr";
            this.textIPAddr.Size = new System.Drawing.Size(150, 20);
            this.textIPAddr.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(92, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Тип соединения:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(16, 52);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "СОМ-порт:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(172, 52);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(110, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Скорость (бит/сек.):";
            // 
            // label6
            // 
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new System.Drawing.Point(16, 136);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(308, 1);
            this.label6.TabIndex = 13;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(16, 140);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(90, 13);
            this.label7.TabIndex = 15;
            this.label7.Text = "СОМ-порт СКС6:";
            // 
            // label8
            // 
            this.label8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label8.Location = new System.Drawing.Point(16, 189);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(308, 1);
            this.label8.TabIndex = 16;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(13, 199);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(115, 13);
            this.label9.TabIndex = 17;
            this.label9.Text = "Список поверителей:";
            // 
            // listViewPoveritel
            // 
            this.listViewPoveritel.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewPoveritel.FullRowSelect = true;
            this.listViewPoveritel.GridLines = true;
            this.listViewPoveritel.Location = new System.Drawing.Point(16, 215);
            this.listViewPoveritel.MultiSelect = false;
            this.listViewPoveritel.Name = "listViewPoveritel";
            this.listViewPoveritel.Size = new System.Drawing.Size(306, 137);
            this.listViewPoveritel.TabIndex = 18;
            this.listViewPoveritel.UseCompatibleStateImageBehavior = false;
            this.listViewPoveritel.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "№";
            this.columnHeader1.Width = 40;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Поверитель";
            this.columnHeader2.Width = 200;
            // 
            // buttonPoveritelAdd
            // 
            this.buttonPoveritelAdd.Location = new System.Drawing.Point(333, 215);
            this.buttonPoveritelAdd.Name = "buttonPoveritelAdd";
            this.buttonPoveritelAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonPoveritelAdd.TabIndex = 19;
            this.buttonPoveritelAdd.Text = "Добавить";
            this.buttonPoveritelAdd.UseVisualStyleBackColor = true;
            this.buttonPoveritelAdd.Click += new System.EventHandler(this.buttonPoveritelAdd_Click);
            // 
            // buttonPoveritelEdit
            // 
            this.buttonPoveritelEdit.Location = new System.Drawing.Point(333, 244);
            this.buttonPoveritelEdit.Name = "buttonPoveritelEdit";
            this.buttonPoveritelEdit.Size = new System.Drawing.Size(75, 23);
            this.buttonPoveritelEdit.TabIndex = 20;
            this.buttonPoveritelEdit.Text = "Изменить";
            this.buttonPoveritelEdit.UseVisualStyleBackColor = true;
            this.buttonPoveritelEdit.Click += new System.EventHandler(this.buttonPoveritelEdit_Click);
            // 
            // buttonPoveritelRemove
            // 
            this.buttonPoveritelRemove.Location = new System.Drawing.Point(333, 273);
            this.buttonPoveritelRemove.Name = "buttonPoveritelRemove";
            this.buttonPoveritelRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonPoveritelRemove.TabIndex = 21;
            this.buttonPoveritelRemove.Text = "Удалить";
            this.buttonPoveritelRemove.UseVisualStyleBackColor = true;
            this.buttonPoveritelRemove.Click += new System.EventHandler(this.buttonPoveritelRemove_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(16, 366);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(59, 13);
            this.label10.TabIndex = 22;
            this.label10.Text = "Владелец:";
            // 
            // editOwner
            // 
            this.editOwner.Location = new System.Drawing.Point(16, 382);
            this.editOwner.Name = "editOwner";
            this.editOwner.Size = new System.Drawing.Size(234, 20);
            this.editOwner.TabIndex = 23;
            // 
            // label11
            // 
            this.label11.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label11.Location = new System.Drawing.Point(16, 358);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(308, 1);
            this.label11.TabIndex = 24;
            // 
            // editFormNumber
            // 
            this.editFormNumber.Location = new System.Drawing.Point(256, 382);
            this.editFormNumber.Name = "editFormNumber";
            this.editFormNumber.Size = new System.Drawing.Size(150, 20);
            this.editFormNumber.TabIndex = 26;
            this.editFormNumber.Visible = false;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(256, 366);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(61, 13);
            this.label12.TabIndex = 25;
            this.label12.Text = "Форма №:";
            this.label12.Visible = false;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(172, 140);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(83, 13);
            this.label13.TabIndex = 28;
            this.label13.Text = "Форма отчета:";
            // 
            // checkBoxAutoForm
            // 
            this.checkBoxAutoForm.AutoSize = true;
            this.checkBoxAutoForm.Location = new System.Drawing.Point(323, 366);
            this.checkBoxAutoForm.Name = "checkBoxAutoForm";
            this.checkBoxAutoForm.Size = new System.Drawing.Size(116, 17);
            this.checkBoxAutoForm.TabIndex = 29;
            this.checkBoxAutoForm.Text = "Автоопределение";
            this.checkBoxAutoForm.UseVisualStyleBackColor = true;
            this.checkBoxAutoForm.Visible = false;
            // 
            // label14
            // 
            this.label14.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label14.Location = new System.Drawing.Point(16, 411);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(308, 1);
            this.label14.TabIndex = 30;
            // 
            // groupBoxDbParams
            // 
            this.groupBoxDbParams.Controls.Add(this.buttonDbBrowse);
            this.groupBoxDbParams.Controls.Add(this.textBoxDbPath);
            this.groupBoxDbParams.Controls.Add(this.checkBoxDbUseWorkFolder);
            this.groupBoxDbParams.Location = new System.Drawing.Point(16, 416);
            this.groupBoxDbParams.Name = "groupBoxDbParams";
            this.groupBoxDbParams.Size = new System.Drawing.Size(387, 74);
            this.groupBoxDbParams.TabIndex = 31;
            this.groupBoxDbParams.TabStop = false;
            this.groupBoxDbParams.Text = "Каталог для сохранения базы данных:";
            // 
            // buttonDbBrowse
            // 
            this.buttonDbBrowse.Location = new System.Drawing.Point(305, 15);
            this.buttonDbBrowse.Name = "buttonDbBrowse";
            this.buttonDbBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonDbBrowse.TabIndex = 2;
            this.buttonDbBrowse.Text = "Обзор...";
            this.buttonDbBrowse.UseVisualStyleBackColor = true;
            this.buttonDbBrowse.Click += new System.EventHandler(this.buttonDbBrowse_Click);
            // 
            // textBoxDbPath
            // 
            this.textBoxDbPath.Location = new System.Drawing.Point(7, 44);
            this.textBoxDbPath.Name = "textBoxDbPath";
            this.textBoxDbPath.Size = new System.Drawing.Size(374, 20);
            this.textBoxDbPath.TabIndex = 1;
            // 
            // checkBoxDbUseWorkFolder
            // 
            this.checkBoxDbUseWorkFolder.AutoSize = true;
            this.checkBoxDbUseWorkFolder.Location = new System.Drawing.Point(7, 20);
            this.checkBoxDbUseWorkFolder.Name = "checkBoxDbUseWorkFolder";
            this.checkBoxDbUseWorkFolder.Size = new System.Drawing.Size(189, 17);
            this.checkBoxDbUseWorkFolder.TabIndex = 0;
            this.checkBoxDbUseWorkFolder.Text = "Использовать рабочий каталог:";
            this.checkBoxDbUseWorkFolder.UseVisualStyleBackColor = true;
            this.checkBoxDbUseWorkFolder.CheckedChanged += new System.EventHandler(this.checkBoxDbUseWorkFolder_CheckedChanged);
            // 
            // comboReportType
            // 
            this.comboReportType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboReportType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboReportType.FormattingEnabled = true;
            this.comboReportType.Location = new System.Drawing.Point(172, 158);
            this.comboReportType.Name = "comboReportType";
            this.comboReportType.ReadOnly = true;
            this.comboReportType.Size = new System.Drawing.Size(150, 21);
            this.comboReportType.TabIndex = 27;
            // 
            // comboCommSks6
            // 
            this.comboCommSks6.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboCommSks6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCommSks6.FormattingEnabled = true;
            this.comboCommSks6.Location = new System.Drawing.Point(16, 158);
            this.comboCommSks6.Name = "comboCommSks6";
            this.comboCommSks6.ReadOnly = true;
            this.comboCommSks6.Size = new System.Drawing.Size(150, 21);
            this.comboCommSks6.Sorted = true;
            this.comboCommSks6.TabIndex = 14;
            // 
            // comboBaudRate
            // 
            this.comboBaudRate.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBaudRate.FormattingEnabled = true;
            this.comboBaudRate.Location = new System.Drawing.Point(172, 67);
            this.comboBaudRate.Name = "comboBaudRate";
            this.comboBaudRate.ReadOnly = true;
            this.comboBaudRate.Size = new System.Drawing.Size(150, 21);
            this.comboBaudRate.TabIndex = 11;
            // 
            // comboComm
            // 
            this.comboComm.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboComm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboComm.FormattingEnabled = true;
            this.comboComm.Location = new System.Drawing.Point(16, 67);
            this.comboComm.Name = "comboComm";
            this.comboComm.ReadOnly = true;
            this.comboComm.Size = new System.Drawing.Size(150, 21);
            this.comboComm.Sorted = true;
            this.comboComm.TabIndex = 9;
            // 
            // comboConnectType
            // 
            this.comboConnectType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboConnectType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboConnectType.FormattingEnabled = true;
            this.comboConnectType.Location = new System.Drawing.Point(16, 23);
            this.comboConnectType.Name = "comboConnectType";
            this.comboConnectType.ReadOnly = true;
            this.comboConnectType.Size = new System.Drawing.Size(150, 21);
            this.comboConnectType.TabIndex = 8;
            // 
            // textIPPort
            // 
            this.textIPPort.AllowFloat = false;
            this.textIPPort.AllowNagative = false;
            this.textIPPort.Location = new System.Drawing.Point(172, 112);
            this.textIPPort.Name = "textIPPort";
            this.textIPPort.Size = new System.Drawing.Size(150, 20);
            this.textIPPort.TabIndex = 6;
            // 
            // checkBoxCreatePdf
            // 
            this.checkBoxCreatePdf.AutoSize = true;
            this.checkBoxCreatePdf.Location = new System.Drawing.Point(23, 518);
            this.checkBoxCreatePdf.Name = "checkBoxCreatePdf";
            this.checkBoxCreatePdf.Size = new System.Drawing.Size(163, 17);
            this.checkBoxCreatePdf.TabIndex = 32;
            this.checkBoxCreatePdf.Text = "При печати создавать PDF";
            this.checkBoxCreatePdf.UseVisualStyleBackColor = true;
            // 
            // checkBoxUseBarCodeScanner
            // 
            this.checkBoxUseBarCodeScanner.AutoSize = true;
            this.checkBoxUseBarCodeScanner.Location = new System.Drawing.Point(23, 495);
            this.checkBoxUseBarCodeScanner.Name = "checkBoxUseBarCodeScanner";
            this.checkBoxUseBarCodeScanner.Size = new System.Drawing.Size(351, 17);
            this.checkBoxUseBarCodeScanner.TabIndex = 33;
            this.checkBoxUseBarCodeScanner.Text = "Использовать сканер штрих-кода при вводе серийных номеров";
            this.checkBoxUseBarCodeScanner.UseVisualStyleBackColor = true;
            // 
            // Form_Settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(415, 555);
            this.Controls.Add(this.checkBoxUseBarCodeScanner);
            this.Controls.Add(this.checkBoxCreatePdf);
            this.Controls.Add(this.groupBoxDbParams);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.checkBoxAutoForm);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.comboReportType);
            this.Controls.Add(this.editFormNumber);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.editOwner);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.buttonPoveritelRemove);
            this.Controls.Add(this.buttonPoveritelEdit);
            this.Controls.Add(this.buttonPoveritelAdd);
            this.Controls.Add(this.listViewPoveritel);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.comboCommSks6);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.comboBaudRate);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboComm);
            this.Controls.Add(this.comboConnectType);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textIPPort);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textIPAddr);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Settings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки";
            this.Load += new System.EventHandler(this.Form_Settings_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_Settings_KeyDown);
            this.groupBoxDbParams.ResumeLayout(false);
            this.groupBoxDbParams.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
