/*
 * Runs a poverka session for a device from the main window and shows the result as an on-screen
 * report. Results are stored in an Access file and, when MySQL settings load, in MySQL as well.
 * The UI thread never connects by itself: Start/Stop writes a command into _cmd and signals
 * _cmdEvent, and the background CmdThread copies the settings into the channel parameters and
 * starts or stops the connection. The device object calls back into the form when it connects,
 * asks for authorization, prompts for a number, reads the version or finishes, and each callback
 * that touches controls checks InvokeRequired and re-enters itself on the UI thread. A successful
 * run becomes the only entry of _analizers, which the report, the database writers, report editing
 * and printing all read; printing then sets production dates, writes PDF files and a register, and
 * runs the ARSHIN export when its executable is present.
 */
namespace ZendaVex
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Threading;
    using Common = CommonNamespace;    
    using Transmit = TransmitNamespace;
    using Db = DBAccessNamespace;
    using DbMySql = DBMySqlNamespace;
    using Report = ReportViewer;
    using Ikarus = PeltaTo;

    /// <summary>
    /// CmdThread reads _cmd, _settings and both channels' parameter objects, while the UI thread
    /// writes _cmd and _settings; a settings change therefore reaches the connection only when the
    /// next _connect command is handled.
    /// </summary>
    public class Form_Main : Form
    {
        #region Constants
        /// <summary>
        /// Joined to the work folder to form the database path whenever DbUseWorkFolder is set; it
        /// is internal so other classes of the assembly can build the same path.
        /// </summary>
        internal const string CONST_POVERKADATA_FILENAME = "poverkadata.mdb";
        /// <summary>
        /// Handed to the log window as its MaxLines in InitLogger.
        /// </summary>
        private const int MAX_LINES_IN_LOG = 5000;
        /// <summary>
        /// Name under which the embedded help resource is written into the Help folder and later
        /// started by ShowHelpContent.
        /// </summary>
        private const string _helpFileName = "ADI_Poverka.chm";
        #endregion Constants

        #region Types
        /// <summary>
        /// _size means "no command pending": it is the initial value, CmdThread resets _cmd to it
        /// after taking a command, and a wake-up that finds _size does nothing.
        /// </summary>
        private enum Cmd
        {
            _connect,
            _disconnect,

            _size
        }
        /// <summary>
        /// Each delegate matches a method that re-invokes itself, or another method, through
        /// Control.Invoke, so that code reached from non-UI threads touches controls only on the UI
        /// thread.
        /// </summary>
        private delegate void AddMessageAddDelegate(string parameter, bool status, bool errorcombo);
        private delegate void AddMessageDelegate(string parameter);
        private delegate System.Windows.Forms.DialogResult MyMessageBoxDelegate(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icons);
        private delegate object GetNumericValueDelegate(string title, string strname, Common.FormEditNumericValue.valuetype type, object val, object minval, object maxval, bool allownegative);
        private delegate void OnPoverkaFinishedDelegate(bool fSuccess);
        private delegate void OnUpdateAllDataDelegate();
        #endregion Types

        #region Fields
        /// <summary>
        /// Channel to the device; besides connecting, it serves as the message sink for AddMessage
        /// calls and is passed as the logger to every database object created here.
        /// </summary>
        private Transmit.TransmitChanel _transmitChanel;
        /// <summary>
        /// Serial channel configured once in the constructor as direct COM at 2400 baud, 8 data
        /// bits, no parity, one stop bit and no handshake; only the port name is refreshed from
        /// settings on each connect.
        /// </summary>
        private Transmit.TransmitChanel _transmitChanelSks6;
        private Common.Autorization _auth;
        /// <summary>
        /// Device object; its Stop flag, Analizer and Version are read by the finish and version
        /// callbacks.
        /// </summary>
        private IkarusClass _dev;
        private Sks6Class _sks6;
        /// <summary>
        /// Background worker that waits on _cmdEvent; started in Form_Main_Load.
        /// </summary>
        private Thread _cmdThread;
        private Common.MainWndSettings _mainwndpos;
        /// <summary>
        /// Auto-reset, so one Set wakes CmdThread for exactly one pass of its loop.
        /// </summary>
        private AutoResetEvent _cmdEvent = new AutoResetEvent(false);
        private Cmd _cmd = Cmd._size;
        /// <summary>
        /// True while the Start state is active; TogglePlay flips it after posting a command, so it
        /// always reflects the state just requested, and it decides both which command the Play
        /// button posts and whether a settings change reconnects.
        /// </summary>
        private bool _cmdconnect;
        private Settings _settings;
        private Conditions _conditions;
        private PoverkaUnits _poverkaUnits;
        /// <summary>
        /// Every settings, log, help and database path is built from this folder, the application's
        /// startup path.
        /// </summary>
        private string m_workfolder = Application.StartupPath;
        private ReportMaker _reportMaker;
        private Form_LogWindow m_loggerWindow = new Form_LogWindow();
        /// <summary>
        /// The two images are swapped onto the Play button by TogglePlay to show whether a click
        /// will start or stop.
        /// </summary>
        private System.Drawing.Image m_bitmapStop = ZendaVex.Properties.Resources.Stop;
        private System.Drawing.Image m_bitmapPlay = ZendaVex.Properties.Resources.Play;
        private bool _printCalibr;
        /// <summary>
        /// Set on the first Play click so the conditions dialog opens from Start only once per
        /// session; the menu item still opens it at any time.
        /// </summary>
        private bool _showConditions;
        /// <summary>
        /// Results currently shown in the report; replaced by OnPoverkaFinished with a single entry
        /// or by OnUpdateArchReports with an archive selection, and read by printing, database
        /// writes and report editing.
        /// </summary>
        private List<ResultAnalizer> _analizers;
        /// <summary>
        /// Stays null until help is first opened; entries pair a started viewer process with the
        /// path it showed.
        /// </summary>
        private List<HelpStarter> _helpContentProcesses;
        private DbMySql.DBMYSQL_Poverka _dbMySql;
        private DbMySql.DBMYSQLSettings _dbMySqlSettings;
        private DbMySql.DBMYSQL_Data _dbMySqlSData;
        /// <summary>
        /// Toolbar combo of names taken from settings; Start refuses to run while it is empty or
        /// has no selection.
        /// </summary>
        private MyPoveritelListItem _myPoveritelList;
        private Common.LogFile _logFile;
        private MyToolStripCheckBoxItem _checkPeriodicalPoverka;
        private bool _periodicalPoverka;
        /// <summary>
        /// Kept open without sharing for the life of the process by CheckAlreadyExecuted, so that a
        /// second instance started from the same folder fails to open the same file.
        /// </summary>
        private System.IO.FileStream validateFile;
        CommonNamespace.VersionsArray _versionsArray = new CommonNamespace.VersionsArray();
        /// <summary>
        /// Empty until a name is chosen in the metrologist dialog; once set, later prints reuse it
        /// without asking again.
        /// </summary>
        private string _metrologistLastName = "";
        /// <summary>
        /// Record limit passed to the log file created in the constructor.
        /// </summary>
        private int _logFileMaxRecCnt = 10000;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// InitializeComponent runs first because the toolbar, tooltip and report control it
        /// creates are used further down. The Sks6 channel takes its port from settings, so
        /// settings must be loaded before it is configured; the device object then receives both
        /// channels. The report control's Custom zoom mode overrides the designer's ActualSize
        /// simply because it is set after InitializeComponent.
        /// </summary>
        public Form_Main()
        {
            this.InitializeComponent();
            // Log files go to a Logs folder under the work folder, with up to _logFileMaxRecCnt
            // records.
            this._logFile = new Common.LogFile(WorkFolder + "\\Logs", "log", "txt", _logFileMaxRecCnt, false);
            this._logFile.Open();
            this._myPoveritelList = new MyPoveritelListItem();
            // Any change of the selected name is persisted at once through OnPoveritelChanged.
            this._myPoveritelList.Ctrl.callOnPoveritelChanged = new MyPoveritelList.OnPoveritelChangedDelegate(OnPoveritelChanged);
            this.toolStrip1.Items.Add(this._myPoveritelList);
            this._checkPeriodicalPoverka = new MyToolStripCheckBoxItem();
            this._checkPeriodicalPoverka.Ctrl.callOnChecked = new MyToolStripCheckBox.OnCheckedDelegate(OnPeriodicalPoverka);
            this._checkPeriodicalPoverka.Ctrl.IsChecked = _periodicalPoverka;
            this._checkPeriodicalPoverka.Ctrl.TextName = "Периодическая поверка";
            this._checkPeriodicalPoverka.AutoSize = true;
            this.toolStrip1.Items.Add(this._checkPeriodicalPoverka);
            // The periodic-poverka checkbox is shown only when the ARSHIN exporter executable
            // exists, since the ARSHIN export in OnPrintReportsFinished is the only place
            // _periodicalPoverka is read.
            this._checkPeriodicalPoverka.Visible = this.GetArshinExist();
            this.Text = "АДИ Поверка";
            // When a Load returns null, defaults are used in memory; settings and conditions are
            // written to disk only later, when their dialogs are confirmed, whereas default
            // poverka units are saved right away.
            if ((this._settings = Settings.Load(this.SettingsPath)) == null)
            {
                this._settings = new Settings();
            }
            if ((this._conditions = ZendaVex.Conditions.Load(this.ConditionsPath)) == null)
            {
                this._conditions = new Conditions();
            }
            if ((this._poverkaUnits = PoverkaUnits.Load(this.PoverkaUnitsPath)) == null)
            {
                this._poverkaUnits = new PoverkaUnits(true);
                this._poverkaUnits.Save(this.PoverkaUnitsPath);
            }

            string spath, arshinParamsPath;

            // Creates the ARSHIN folder if needed and parses its parameter file; any exception is
            // swallowed, so a missing or unreadable file leaves _arshinParams as constructed. That
            // field is initialized by its field initializer, which runs before this constructor
            // body, so it is never null here.
            try
            {
                spath = string.Format("{0}\\{1}", Application.StartupPath, "ARSHIN");
                arshinParamsPath = string.Format("{0}\\{1}", spath, "arshin_params.txt");
                if (!System.IO.Directory.Exists(spath))
                {
                    System.IO.Directory.CreateDirectory(spath);
                }
                _arshinParams.Parse(arshinParamsPath);
            }
            catch (Exception)
            {
            }

            this._analizers = new List<ResultAnalizer>();
            // Must come before UpdatePoveritelList, which reads _mainwndpos.LastPoveritel;
            // LoadMainWndSettings guarantees _mainwndpos is non-null afterwards.
            this.LoadMainWndSettings();
            this.toolTip1.SetToolTip(this.buttonClearErrors, "Очистить список ошибок");
            // The Sks6 channel is built and fully configured before Sks6Class receives it, and
            // Sks6Class exists before IkarusClass, which takes it as an argument.
            this._transmitChanelSks6 = new Transmit.TransmitChanel(this);
            this._transmitChanelSks6._worker._params._combaudRate = 2400;
            this._transmitChanelSks6._worker._params._comdataBits = 8;
            this._transmitChanelSks6._worker._params._comhandshake = System.IO.Ports.Handshake.None;
            this._transmitChanelSks6._worker._params._comname = this._settings.CommPortSks6;
            this._transmitChanelSks6._worker._params._comparity = System.IO.Ports.Parity.None;
            this._transmitChanelSks6._worker._params._comstopbits = System.IO.Ports.StopBits.One;
            this._transmitChanelSks6._worker._params._type = TransmitNamespace.ConnectionParams.ChanelType._directcom;
            this._sks6 = new Sks6Class(this._transmitChanelSks6, this);
            this._transmitChanel = new Transmit.TransmitChanel(this);
            this._dev = new IkarusClass(this._transmitChanel, this, this._sks6);
            // Version info reuses the OnConnected delegate type because both callbacks take no
            // arguments.
            this._dev.callOnConnected = new IkarusClass.OnConnected(this.OnConnectedChanged);
            this._dev.callAuthorizationRequest = new IkarusClass.OnAuthorizationRequest(this.AuthorizationRequest);
            this._dev.callGetNumericValue = new IkarusClass.GetNumericValueDelegate(this.GetNumericValue);
            this._dev.callOnPoverkaFinished = new IkarusClass.OnPoverkaFinished(this.OnPoverkaFinished);
            this._dev.callOnReadVersionInfo = new IkarusClass.OnConnected(this.OnReadVersionInfo);
            // Adds _dev to the main channel's list of driver elements.
            this._transmitChanel._driverElements.Add(this._dev);

            // The MySQL object is always created, but it is only connected in Form_Main_Load when
            // the MySQL settings file loads; every later MySQL call is guarded by _dbMySqlSettings
            // being non-null.
            this._dbMySql = new DbMySql.DBMYSQL_Poverka(this._transmitChanel);
            this._auth = new Common.Autorization();
            this._reportMaker = new ReportMaker();
            this.reportOnScreenControl1.Zoom = 1.0f;
            this.reportOnScreenControl1.ZoomMode = Report.ReportOnScreenControl.tZoomMode.Custom;
            this.reportOnScreenControl1.ReportGenerator = null;
            this.reportOnScreenControl1.ReportData = null;
            this.InitLogger();
            // Reselects the name chosen in the previous session if it is still in the settings
            // list.
            this.UpdatePoveritelList(this._mainwndpos.LastPoveritel);

            // Writes the embedded help file into the Help folder if it is not there yet.
            Help_CheckFilesExist();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Size and state are restored only when the saved state is not Minimized, so the window
        /// never starts minimized; when the file is missing or unreadable a fresh settings object
        /// is used instead.
        /// </summary>
        public void LoadMainWndSettings()
        {
            this._mainwndpos = Common.MainWndSettings.Load(MainWindowPath);
            if (this._mainwndpos != null)
            {
                if (this._mainwndpos.WindowState != FormWindowState.Minimized)
                {
                    this.Size = this._mainwndpos.Size;
                    this.WindowState = this._mainwndpos.WindowState;
                }
            }
            else
            {
                this._mainwndpos = new Common.MainWndSettings();
            }
        }

        public Common.MainWndSettings MainWndPos
        {
            get { return this._mainwndpos; }
            set { this._mainwndpos = value;  }
        }
        public string WorkFolder
        {
            get { return this.m_workfolder; }
        }
        /// <summary>
        /// The settings, conditions, poverka units and window files all live under Settings\Exe in
        /// the work folder, while the versions list sits one level up in Settings.
        /// </summary>
        public string SettingsPath
        {
            get { return this.WorkFolder + "\\Settings\\Exe\\settings.txt"; }
        }
        public string ConditionsPath
        {
            get { return this.WorkFolder + "\\Settings\\Exe\\conditions.txt"; }
        }
        public string PoverkaUnitsPath
        {
            get { return this.WorkFolder + "\\Settings\\Exe\\poverkaunits.txt"; }
        }
        public string MainWindowPath
        {
            get { return this.WorkFolder + "\\Settings\\Exe\\mainwindow.txt"; }
        }
        public string VersionsPath
        {
            get { return this.WorkFolder + "\\Settings\\versions.txt"; }
        }
        /// <summary>
        /// Folder into which the help file is written and from which it is started.
        /// </summary>
        public string FOLDER_Help
        {
            get { return WorkFolder + "\\Help"; }
        }
        public Conditions Conditions
        {
            get { return this._conditions; }
            set { this._conditions = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Callback from the toolbar checkbox; the stored flag is read only at print time, when the
        /// ARSHIN exporter is created.
        /// </summary>
        private void OnPeriodicalPoverka(bool periodicalPoverka)
        {
            this._periodicalPoverka = periodicalPoverka;
        }
        #region Eventhandlers
        /// <summary>
        /// CheckAlreadyExecuted returns false when the instance lock file is held by another
        /// process; the form then warns and closes before any thread starts. Exceptions from the
        /// check are ignored and startup continues. When MySQL fails to connect, the method returns
        /// before _dbMySqlSData is created, so device-record writes are skipped later while
        /// _dbMySqlSettings stays non-null and the poverka-record calls are still attempted.
        /// </summary>
        private void Form_Main_Load(object sender, EventArgs e)
        {
            string strerr = "";
            try
            {
                if (!this.CheckAlreadyExecuted())
                {
                    MessageBox.Show("Уже открыт один экземпляр программы, запущенный из этого каталога!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Close();
                    return;
                }
            }
            catch (Exception)
            {
            }

            // Without the file the versions list stays empty, and CheckDeviceVersionValidity then
            // accepts every device.
            if (System.IO.File.Exists(this.VersionsPath))
            {
                this._versionsArray.Load(this.VersionsPath);
            }
            this._printCalibr = false;
            // Both threads start here, so the Play button can post commands only after Load has
            // run.
            this._cmdThread = new Thread(this.CmdThread);
            this._cmdThread.IsBackground = true;
            this._cmdThread.Start();
            this._transmitChanel.StartThread();
            // Null data draws an empty report at startup.
            this._reportMaker.MakeReport(this.reportOnScreenControl1, null, this._printCalibr, this._settings.Owner, this._settings.FormNumber, 
                this._poverkaUnits, this._settings.ReportType);
            // The return value is not used; the call only shows a message when the database file
            // is missing or cannot be opened.
            CheckIfAccessDbExist(WorkFolder, this._settings.DbUseWorkFolder, this._settings.DbWorkFolder, this._transmitChanel);
            if ((this._dbMySqlSettings = DBMySqlNamespace.DBMYSQLSettings.Load(WorkFolder+"\\Settings\\mysqlsettings.txt")) != null)
            {
                if (Common.tCode.sql_ok != this._dbMySql.Connect(this._dbMySqlSettings.IpAddress, this._dbMySqlSettings.IpPort, this._dbMySqlSettings.Login, this._dbMySqlSettings.Password, ref strerr))
                {
                    MessageBox.Show(strerr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                this._dbMySqlSData = new DBMySqlNamespace.DBMYSQL_Data(this._dbMySql);
            }
        }
        /// <summary>
        /// Toggles the log window; messages are added to it only while it is visible, so hiding it
        /// also stops logging into it.
        /// </summary>
        private void monitorViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.ShowLogger(!this.m_loggerWindow.Visible);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// The owner link keeps the log window above the main window and minimizes it with it;
        /// CloseMonitor is called back when the monitor is closed.
        /// </summary>
        private void InitLogger()
        {
            try
            {
                this.m_loggerWindow.MaxLines = Form_Main.MAX_LINES_IN_LOG;
                this.m_loggerWindow.Owner = this;
                this.m_loggerWindow.callOnCloseMonitor = new Form_LogWindow.OnCloseMonitor(this.CloseMonitor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Show and Hide keep the same window instance, so its contents survive hiding.
        /// </summary>
        public void ShowLogger(bool visible)
        {
            try
            {
                if (visible)
                {
                    this.m_loggerWindow.Show();
                }
                else
                {
                    this.m_loggerWindow.Hide();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        private void CloseMonitor()
        {
        }
        /// <summary>
        /// Runs on the UI thread. A status message updates the label only when its text differs. An
        /// error message is appended to the combo, which keeps at most 250 entries: adding the
        /// 251st removes entry 0. The clear button turns red, the newest entry is selected, and the
        /// text is written to the log file. Messages from AddMessage already end in "\r\n", so the
        /// suffix is added only for other callers.
        /// </summary>
        private void AddMessageAddInt(string parameter, bool status, bool errorcombo)
        {
            if (status && !parameter.Equals(labelStatus.Text))
            {
                labelStatus.Text = parameter;
            }
            // message logging into combo
            if (errorcombo)
            {
                // SuspendLayout/ResumeLayout bracket the add, trim and select steps so the combo
                // relayouts once.
                this.comboError.SuspendLayout();
                this.comboError.Items.Add(parameter);
                if (this.comboError.Items.Count > 250)
                {
                    this.comboError.Items.RemoveAt(0);
                }
                this.buttonClearErrors.ForeColor = System.Drawing.Color.Red;
                this.comboError.SelectedIndex = this.comboError.Items.Count - 1;
                this.comboError.ResumeLayout();
                if (this._logFile != null)
                {
                    if (!parameter.EndsWith("\r\n"))
                    {
                        parameter += "\r\n";
                    }
                    this._logFile.AddLine(parameter);
                }
            }
        }
        /// <summary>
        /// Filters messages by class and code: exception trivial, communication connection_state,
        /// protocol executionerror, illegal_answer_format and illegal_function, and modem timeout,
        /// executionerror and notfound go to the error combo; information status goes to the status
        /// label; every other combination is dropped. Any exception is swallowed, so logging never
        /// throws into the caller.
        /// </summary>
        public void AddMessageAdd(CommunicationsNamespace.ClassError _class, int code, string msg, string originalmsg)
        {
            try
            {
                bool status = false;
                bool errorcombo = false;
                // selecting messages to be shown in combobox
                switch (_class)
                {
                    case CommunicationsNamespace.ClassError.exception_error:
                        switch ((CommunicationsNamespace.ExceptionError)code)
                        {
                            case CommunicationsNamespace.ExceptionError.trivial:
                                errorcombo = true;
                                break;
                        }
                        break;
                    case CommunicationsNamespace.ClassError.infomessage_error:
                        switch ((CommunicationsNamespace.InformationError)code)
                        {
                            case CommunicationsNamespace.InformationError.modeminternal:
                                break;
                            case CommunicationsNamespace.InformationError.hexbuffer:
                                break;
                            case CommunicationsNamespace.InformationError.status:
                                status = true;
                                break;
                        }
                        break;
                    case CommunicationsNamespace.ClassError.communication_error:
                        switch ((CommunicationsNamespace.CommunicationError)code)
                        {
                            case CommunicationsNamespace.CommunicationError.connection_state:
                                errorcombo = true;
                                break;
                        }
                        break;
                    case CommunicationsNamespace.ClassError.protocol_error:
                        switch ((CommunicationsNamespace.ProtocolError)code)
                        {
                            case CommunicationsNamespace.ProtocolError.executionerror:
                            case CommunicationsNamespace.ProtocolError.illegal_answer_format:
                            case CommunicationsNamespace.ProtocolError.illegal_function:
                                errorcombo = true;
                                break;
                        }
                        break;
                    case CommunicationsNamespace.ClassError.modem_error:
                        switch ((CommunicationsNamespace.ModemError)code)
                        {
                            case CommunicationsNamespace.ModemError.timeout:
                            case CommunicationsNamespace.ModemError.executionerror:
                            case CommunicationsNamespace.ModemError.notfound:
                                errorcombo = true;
                                break;
                        }
                        break;
                }
                // the message is right to be shown								
                if (errorcombo || status)
                {
                    // Invoke blocks the calling thread until the UI thread has applied the
                    // message.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new AddMessageAddDelegate(this.AddMessageAddInt), msg, status, errorcombo);
                    }
                    else
                    {
                        this.AddMessageAddInt(msg, status, errorcombo);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Prefixes the message with a timestamp of the form day.month.year
        /// hour:minute:second.milliseconds, each part zero-padded: day 5, hour 9, minute 7, second
        /// 3 and 42 ms give "05." and "09:07:03.042". The log window gets the text only while
        /// visible; the filtered combo and status path get it every time.
        /// </summary>
        public void AddMessage(CommunicationsNamespace.ClassError _class, int code, string msg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string msgbuffer, timestamp = String.Format("{0}.{1}.{2} {3}:{4}:{5}.{6}: ", dt.Day.ToString("D2"), dt.Month.ToString("D2"), dt.Year.ToString("D2"), dt.Hour.ToString("D2"), dt.Minute.ToString("D2"), dt.Second.ToString("D2"), dt.Millisecond.ToString("D3"));
                msgbuffer = timestamp + msg + "\r\n";
                if (this.m_loggerWindow.Visible)
                {										
                    if (this.m_loggerWindow.InvokeRequired)
                    {
                        // The log window was created on the same thread as the form, so invoking
                        // through the form runs AddString on the thread that owns the log window.
                        this.Invoke(new AddMessageDelegate(this.m_loggerWindow.AddString), msgbuffer);
                    }
                    else
                    {
                        this.m_loggerWindow.AddString(msgbuffer);
                    }
                }
                // The timestamped text is what reaches the combo and the log file, so their
                // entries carry the same prefix as the log window.
                AddMessageAdd(_class, code, msgbuffer, msg);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Loops for the life of the process; IsBackground lets the process exit without ending it.
        /// A _connect pass writes the current settings into the channel's own parameter object (a
        /// reference, so the channel sees the changes) and calls StartConnect; a _disconnect pass
        /// sets Stop and calls StartDisconnect.
        /// </summary>
        private void CmdThread()
        {
            while (true)
            {
                this._cmdEvent.WaitOne();
                // The command is taken and reset before it is handled, so one set meanwhile
                // (a stop during a connect) waits for the next pass instead of being lost.
                Cmd cmd = this._cmd;
                this._cmd = Cmd._size;
                if (cmd != Cmd._size)
                {
                    switch (cmd)
                    {
                        case Cmd._connect:
                            // Stop is cleared before connecting; OnPoverkaFinished reads it to
                            // tell a run that ended by itself from one the user stopped.
                            this._dev.Stop = false;
                            TransmitNamespace.ConnectionParams comparamsdev = null;
                            TransmitNamespace.ConnectionParams comparamssks6 = null;
                            comparamsdev = this._transmitChanel._worker._params;
                            // Settings.tConnectType.direct selects the COM channel; any other
                            // value selects IP.
                            comparamsdev._type = this._settings.ConnectType == Settings.tConnectType.direct ? TransmitNamespace.ConnectionParams.ChanelType._directcom : TransmitNamespace.ConnectionParams.ChanelType._ipnet;
                            comparamsdev._ipaddress = this._settings.IPAddress;
                            comparamsdev._ipport = this._settings.IPPort;
                            comparamsdev._comname = this._settings.CommPort;
                            comparamsdev._combaudRate = this._settings.BaudRate;
                            comparamsdev._autoBaudRate = this._settings.AutoBaudRate;
                            comparamsdev._comdataBits = 8;
                            comparamsdev._comparity = System.IO.Ports.Parity.None;
                            comparamsdev._comstopbits = System.IO.Ports.StopBits.One;
                            comparamsdev._comhandshake = System.IO.Ports.Handshake.None;
                            comparamsdev._phonenumber = "0123456789";
                            // Only the Sks6 port name is refreshed here; its other parameters stay
                            // as set in the constructor.
                            comparamssks6 = this._transmitChanelSks6._worker._params;
                            comparamssks6._comname = this._settings.CommPortSks6;
                            this._transmitChanel.StartConnect();
                            break;
                        case Cmd._disconnect:
                            // Stop is raised before the disconnect is started, so the device
                            // object sees it set while it disconnects.
                            this._dev.Stop = true;
                            this._transmitChanel.StartDisconnect();
                            break;
                    }
                }
            }
        }
        private void OnUpdateAllData()
        {
        }
        /// <summary>
        /// Marshals the connected notification onto the UI thread before calling OnUpdateAllData.
        /// </summary>
        public void OnConnectedChanged()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new OnUpdateAllDataDelegate(this.OnUpdateAllData));
            }
            else
            {
                this.OnUpdateAllData();
            }
        }
        private void TotalGet()
        {
        }
        /// <summary>
        /// The name checks apply only when starting: an empty list or a missing selection aborts
        /// the click, while stopping needs neither. The conditions dialog opens on the first Start
        /// of the session, and whatever its outcome the toggle proceeds.
        /// </summary>
        private void toolStripButtonPlay_Click(object sender, EventArgs e)
        {
            try
            {
                if (!this._cmdconnect)
                {
                    if (this._myPoveritelList.Ctrl.ComboList.Items.Count == 0)
                    {
                        MessageBox.Show("Список поверителей пуст!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    if (this._myPoveritelList.Ctrl.ComboList.SelectedIndex == -1)
                    {
                        MessageBox.Show("Не выбран поверитель!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                //устанавливать условия только во время старта
                if (!this._showConditions)
                {
                    this._showConditions = true;
                    this.ShowConditions();
                }
                this.TogglePlay();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// _cmd is written before _cmdEvent.Set so that CmdThread finds the command when it wakes.
        /// _cmdconnect is flipped afterwards, so from then on it reflects the state just requested
        /// and the next click posts the opposite command.
        /// </summary>
        private void TogglePlay()
        {
            if (!this._cmdconnect)
            {
                this.toolStripButtonPlay.Image = m_bitmapStop;                
                this.toolStripButtonPlay.Text = "Стоп";
                this._transmitChanel.AddMessage(CommunicationsNamespace.ClassError.infomessage_error, 0, "Стоп...");
                this._cmd = Cmd._connect;
            }
            else
            {
                this.toolStripButtonPlay.Image = m_bitmapPlay;
                this.toolStripButtonPlay.Text = "Старт";
                this._transmitChanel.AddMessage(CommunicationsNamespace.ClassError.infomessage_error, 0, "Старт...");
                this._cmd = Cmd._disconnect;
            }
            this._cmdEvent.Set();
            this._cmdconnect = !this._cmdconnect;
        }
        /// <summary>
        /// Closes only after the user confirms with Yes.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DialogResult.Yes == MessageBox.Show("Закончить работу с программой?", "Подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                this.Close();
            }
        }
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowAboutDlg();
        }
        private void ShowAboutDlg()
        {
            Common.Form_AboutBox fa = new Common.Form_AboutBox();
            fa.ShowDialog();
        }
        private void toolStripButtonAbout_Click(object sender, EventArgs e)
        {
            this.ShowAboutDlg();
        }
        /// <summary>
        /// Runs after the form has closed: the window size is saved first, then any help viewers
        /// started by this form are ended.
        /// </summary>
        private void Form_Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.SaveMainWndPos();
            this.DeleteHelp();
        }
        /// <summary>
        /// Always works on index 0 and removes it in finally, so the loop ends even when Kill
        /// throws; viewers that already exited are removed without being touched, and all
        /// exceptions are ignored.
        /// </summary>
        private void DeleteHelp()
        {
            try
            {
                if (this._helpContentProcesses != null)
                {
                    while (this._helpContentProcesses.Count > 0)
                    {
                        try
                        {
                            if ((this._helpContentProcesses[0].Process != null) && (!this._helpContentProcesses[0].Process.HasExited))
                            {
                                this._helpContentProcesses[0].Process.Kill();
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.GetType();
                        }
                        finally
                        {
                            this._helpContentProcesses.RemoveAt(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.GetType();
            }
        }
        /// <summary>
        /// A maximized window stores its RestoreBounds size, so the next start restores the normal
        /// size together with the Maximized state; a minimized window saves nothing. Also handed to
        /// the archive dialogs as their save callback.
        /// </summary>
        public void SaveMainWndPos()
        {
            if (this.WindowState != FormWindowState.Minimized)
            {
                this._mainwndpos.Size = this.WindowState == FormWindowState.Maximized ? new System.Drawing.Size(this.RestoreBounds.Width, this.RestoreBounds.Height) : this.Size;
                this._mainwndpos.WindowState = this.WindowState;
                this._mainwndpos.Save(this.MainWindowPath);
            }
        }
        /// <summary>
        /// The dialog edits a copy, so Cancel leaves the settings untouched. On OK the copy is
        /// compared before it is applied and saved. If anything changed, the name list is reloaded
        /// keeping the current text, and while running a fresh _connect is posted so CmdThread
        /// reapplies the new parameters; _cmdconnect is not changed. Exceptions are reported
        /// through the channel's message log.
        /// </summary>
        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool equals = false;
            string strprevip;
            int prevport;
            Settings localsettings = null;
            
            try
            {
                strprevip = this._settings.IPAddress;
                prevport = this._settings.IPPort;
                localsettings = new Settings();
                localsettings.CopyFrom(this._settings);
                using (Form_Settings cfg = new Form_Settings(localsettings, this.WorkFolder, this._transmitChanel))
                {
                    if (cfg.ShowDialog() == DialogResult.OK)
                    {
                        equals = this._settings.IsEquals(localsettings);
                        this._settings.CopyFrom(localsettings);
                        this._settings.Save(this.SettingsPath);
                        if (!equals)
                        {
                            this.UpdatePoveritelList(this._myPoveritelList.Ctrl.ComboList.Text);
                            if (this._cmdconnect)
                            {
                                this._cmd = Cmd._connect;
                                this._cmdEvent.Set();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._transmitChanel.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, ex.Message);
            }
        }
        /// <summary>
        /// Marshals to the UI thread when needed and returns the button the user pressed, so non-UI
        /// callers get the dialog result synchronously.
        /// </summary>
        public DialogResult MyMessageBox(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icons)
        {
            if (this.InvokeRequired)
            {
                return (DialogResult)this.Invoke(new Form_Main.MyMessageBoxDelegate(this.MyMessageBox), text, title, buttons, icons);
            }
            return MessageBox.Show(text, title, buttons, icons);
        }
        #endregion Eventhandlers

        #region Eventhandlers from IkarusClass
        /// <summary>
        /// Request handler from IkarusClass authorization request
        /// </summary>
        internal bool AuthorizationRequest(Byte[] buf, int len)
        {
            // len is narrowed to byte, so only values 0 to 255 pass through unchanged; 256 would
            // arrive as 0.
            return this._auth.CryptAutorizationData(buf, (byte)len);
        }

        /// <summary>
        /// Authentication messages of all three kinds end up on the channel as information messages
        /// with code 0.
        /// </summary>
        private void OnErrorMessageAuth(string message)
        {
            this._transmitChanel.AddMessage(CommunicationsNamespace.ClassError.infomessage_error, 0, message);
        }

        private void OnWarningMessageAuth(string message)
        {
            this.OnErrorMessageAuth(message);
        }

        private void OnAddMessage(string message)
        {
            this.OnErrorMessageAuth(message);
        }
        /// <summary>
        /// Empties the error list and returns the clear button from red to its normal color.
        /// </summary>
        private void buttonClearErrors_Click_1(object sender, EventArgs e)
        {
            this.buttonClearErrors.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.comboError.Items.Clear();
        }
        #endregion Eventhandlers from IkarusClass

        #region Events
        /// <summary>
        /// Returns null when the dialog is cancelled, otherwise the value entered. Invoke blocks
        /// the calling thread until the user answers, and the dialog is shown modal to the main
        /// window.
        /// </summary>
        public object GetNumericValue(string title, string strname, Common.FormEditNumericValue.valuetype type, object val, object minval, object maxval, bool allownegative)
        {
            object result = null;
            Common.FormEditNumericValue fnum;
            if (InvokeRequired)
            {
                result = Invoke(new Form_Main.GetNumericValueDelegate(this.GetNumericValue), new object[] { title, strname, type, val, minval, maxval, allownegative });
            }
            else
            {
                using (fnum = new Common.FormEditNumericValue(title, strname, type, val, minval, maxval, allownegative))
                {
                    if (DialogResult.OK == fnum.ShowDialog(this))
                    {
                        result = fnum.Value;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Runs on the UI thread. When the run ended without the user pressing Stop (Stop still
        /// false), TogglePlay resets the button and posts _disconnect; when the user pressed Stop,
        /// TogglePlay already ran. Only a successful run is stored and reported; either way the
        /// channel receives a final message.
        /// </summary>
        private void OnPoverkaFinished(bool fSuccess)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new OnPoverkaFinishedDelegate(this.OnPoverkaFinished), fSuccess);
            }
            else
            {
                if (!this._dev.Stop)
                {
                    this.TogglePlay();
                }
                if (fSuccess)
                {
                    this._printCalibr = false;
                    // The result is completed from the UI and the current conditions before
                    // storing; Produced gets the empty marker, so SetProducedDates later treats
                    // the production date as not set.
                    this._dev.Analizer.PoveritelFamily = this._myPoveritelList.Ctrl.ComboList.Text;
                    this._dev.Analizer.ConditionsTemperature = this._conditions.Temperatute;
                    this._dev.Analizer.ConditionsPressure = this._conditions.Pressure;
                    this._dev.Analizer.ConditionsHumidity = this._conditions.Humidity;
                    this._dev.Analizer.Manufacturer = IkarusClass.StrManufacturer;
                    this._dev.Analizer.StateRegister = IkarusClass.StrStateRegister;
                    this._dev.Analizer.Produced = ResultAnalizer.EmptyDateAccess;

                    // The list now holds exactly this result, replacing any archive selection
                    // shown before.
                    this._analizers.Clear();
                    this._analizers.Add(this._dev.Analizer);

                    // Databases are written before the report is redrawn; a database failure is
                    // shown but does not stop the redraw.
                    this.AddToDatabase();
                    this.RefreshReport(this._analizers, this._printCalibr, this._settings.Owner, this._settings.FormNumber, this._poverkaUnits);
                    this._transmitChanel.StrFinalMessage = "Операция успешно завершена";
                }
                else
                {
                    this._transmitChanel.StrFinalMessage = "Операция завершена НЕ успешно";
                }
            }
        }
        #endregion Events

        #region Eventhandlers

        /// <summary>
        /// Each click multiplies the zoom by 1.1, so two clicks from 1.0 give 1.21; Zoom- divides
        /// by the same factor, so one click of each returns to about the starting zoom.
        /// </summary>
        private void buttonZoomPlus_Click(object sender, EventArgs e)
        {            
            this.reportOnScreenControl1.Zoom *= 1.1f;
            this.RefreshReport(this._analizers, this._printCalibr, this._settings.Owner, this._settings.FormNumber, this._poverkaUnits);
        }

        private void buttonZoomMinus_Click(object sender, EventArgs e)
        {
            this.reportOnScreenControl1.Zoom /= 1.1f;
            this.RefreshReport(this._analizers, this._printCalibr, this._settings.Owner, this._settings.FormNumber, this._poverkaUnits);
        }

        /// <summary>
        /// Prints the results currently in _analizers with the current calibration flag.
        /// </summary>
        private void toolStripButtonPrint_Click(object sender, EventArgs e)
        {
            this.PrintReports(this._printCalibr, this._settings.Owner, this._settings.FormNumber);
        }

        /// <summary>
        /// Builds one report data item per entry of _analizers and prints with the chosen report
        /// type; when converting the settings value throws, rostest_report is used. Printing
        /// happens only when the print dialog returns OK, and OnPrintReportsFinished is registered
        /// as the callback for the end of printing.
        /// </summary>
        private void PrintReports(bool printCalibr, string strOwner, string formNumber)
        {
            int ndx;
            Report.ReportOnPrinter rep;
            System.Drawing.Graphics graphics;
            ReportGenerator_Poverka.ReportType reptype;
            try
            {
                reptype = (ReportGenerator_Poverka.ReportType)this._settings.ReportType;
            }
            catch (Exception)
            {
                reptype = ReportGenerator_Poverka.ReportType.rostest_report;
            }
            // The Graphics created here is handed to the printer report and disposed after the
            // print dialog and Print have returned or thrown.
            rep = new Report.ReportOnPrinter("АДИ Протокол поверки", graphics = this.CreateGraphics());
            rep.callPrintFinishedDelegate = new Report.ReportOnPrinter.PrintFinishedDelegate(this.OnPrintReportsFinished);
            ReportGenerator_Poverka reportGenerator = new ReportGenerator_Poverka(strOwner, formNumber, this._poverkaUnits, reptype);
            List<Report.ReportData> reportDatas = new List<Report.ReportData>();

            reportGenerator.PrintCalibr = printCalibr;
            for (ndx = 0; ndx < this._analizers.Count; ndx++)
            {
                reportDatas.Add(new ReportData_Poverka(this._analizers[ndx]));
            }
            rep.ReportData = reportDatas;
            rep.ReportGenerator = reportGenerator;
            printDialog1.AllowSomePages = true;
            printDialog1.ShowHelp = false;
            printDialog1.Document = rep;
            try
            {
                DialogResult result = printDialog1.ShowDialog();
                if (result == DialogResult.OK)
                {
                    rep.Print();
                }
            }
            finally
            {
                if (graphics != null)
                {
                    graphics.Dispose();
                }
            }
        }
        /// <summary>
        /// Lists every device whose stored production date lies more than seven days from its
        /// poverka date in either direction; with such devices, answering Yes aborts and changes
        /// nothing. Otherwise every entry, whether listed, within the limit or still empty, gets
        /// its production date set to its poverka date, both in the databases and in memory.
        /// Example: produced on day 1 and verified on day 10 is 9 days apart and is listed.
        /// </summary>
        private void SetProducedDates(ReportGenerator_Poverka gn)
        {
            int ndx;
            string strerr = "";
            string str;
            ReportGenerator_Poverka.ReportGenerator_Poverka_Data data;
            TimeSpan TIMESPAN_PRODUCED_LIMIT = new TimeSpan(7, 0, 0, 0, 0);

            if (gn == null)
            {
                return;
            }
            for (ndx = 0; ndx < gn.PdfData.Count; ndx++)
            {
                data = gn.PdfData[ndx];
                if (data.PoverkaData.Results.Produced != ResultAnalizer.EmptyDateAccess)
                {
                    TimeSpan ts;
                    // Subtracting the earlier date from the later one keeps the difference
                    // positive, so the limit applies in both directions.
                    if (data.PoverkaData.Results.Produced > data.PoverkaData.Results.PoverkaDate)
                    {
                        ts = data.PoverkaData.Results.Produced - data.PoverkaData.Results.PoverkaDate;
                    }
                    else
                    {
                        ts = data.PoverkaData.Results.PoverkaDate - data.PoverkaData.Results.Produced;
                    }
                    if (ts > TIMESPAN_PRODUCED_LIMIT)
                    {
                        if (!strerr.Equals(""))
                        {
                            strerr += "\r\n";
                        }
                        strerr += string.Format("№{0} - дата производства {1}.{2}.{3}",
                            data.PoverkaData.Results.Version._SerialNumVar.ToString("D6"),
                            data.PoverkaData.Results.Produced.Day.ToString("D2"),
                            data.PoverkaData.Results.Produced.Month.ToString("D2"),
                            data.PoverkaData.Results.Produced.Year.ToString("D2"));
                    }
                }
            }
            if (!strerr.Equals(""))
            {
                str = strerr;
                strerr = string.Format("Для следующих приборов уже установлены даты производства:\r\n\r\n{0}\r\n\r\nПрервать выполнение?",
                    str);
                if (MessageBox.Show(strerr, "Информация", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    return;
                }
            }
            // This loop runs only when nothing was listed or the user answered No.
            for (ndx = 0; ndx < gn.PdfData.Count; ndx++)
            {
                data = gn.PdfData[ndx];
                this.SetProducedDate(data.PoverkaData.Results.Version._SerialNumVar, data.PoverkaData.Results.PoverkaDate);
                data.PoverkaData.Results.Produced = data.PoverkaData.Results.PoverkaDate;
            }
        }
        /// <summary>
        /// Opens its own connection for each call and closes it after the update; when the database
        /// file is missing, GetAccessDataBasePath has already shown a message and the method
        /// returns quietly. The update's result code is not checked.
        /// </summary>
        private void SetProducedDateAccess(uint serial, DateTime date)
        {
            string strerr = "";
            string dbpath;
            Db.DBAccess_Poverka dbPoverka = null;
            if ((dbpath = GetAccessDataBasePath(this.WorkFolder, this._settings.DbUseWorkFolder, this._settings.DbWorkFolder)).Equals(""))
            {
                return;
            }
            try
            {
                dbPoverka = new Db.DBAccess_Poverka(this._transmitChanel);
                if (dbPoverka != null)
                {
                    dbPoverka.DBFilePath = dbpath;
                    if (Common.tCode.sql_ok == dbPoverka.Connect(ref strerr))
                    {
                        dbPoverka.Update_ProducedDate(serial, date, ref strerr);
                        dbPoverka.Disconnect(ref strerr);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Runs only when MySQL settings were loaded, using the connection opened in
        /// Form_Main_Load.
        /// </summary>
        private void SetProducedDateMySQL(uint serial, DateTime date)
        {
            string strerr = "";
            try
            {
                if (this._dbMySqlSettings != null)
                {
                    this._dbMySql.Update_ProducedDate(serial, date, ref strerr);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Access is written before MySQL; each writer catches its own exceptions, so a failure in
        /// one does not prevent the other.
        /// </summary>
        private void SetProducedDate(uint serial, DateTime date)
        {
            try
            {
                this.SetProducedDateAccess(serial, date);
                this.SetProducedDateMySQL(serial, date);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Handles only generators of exactly ReportGenerator_Poverka type. Production dates are
        /// set first, then PDF files and register rows are written when CreatePDFWhilePrinting is
        /// on and there is data. When the ARSHIN exporter exists, the metrologist is asked for only
        /// while none has been chosen; cancelling skips the export and the question returns on the
        /// next print. The exporter receives the MySQL object only when its settings loaded.
        /// </summary>
        private void OnPrintReportsFinished(Report.ReportGenerator gen)
        {
            if ((gen != null) && (gen.GetType() == typeof(ReportGenerator_Poverka)))
            {
                ReportGenerator_Poverka rep = gen as ReportGenerator_Poverka;

                this.SetProducedDates(rep);
                if (this._settings.CreatePDFWhilePrinting)
                {
                    if (rep.PdfData.Count > 0)
                    {
                        this.GeneratePDFFiles(rep.PdfData);
                        this.AddDataToPoverkaRegister(rep.PdfData);
                    }
                }
                try
                {
                    if (this.GetArshinExist())
                    {
                        bool fExist = false;
                        if (this._metrologistLastName.Equals(""))
                        {
                            using (FormMetrologistList fm = new FormMetrologistList())
                            {
                                fm.List = this._arshinParams._Metrologists;
                                fm.LastName = this._metrologistLastName;
                                if (fm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    this._metrologistLastName = fm.LastName;
                                    fExist = true;
                                }
                            }
                        }
                        else
                        {
                            fExist = true;
                        }
                        if (fExist)
                        {
                            ARSHINFormatExporter.ArshinExporter arshinExporter = new ARSHINFormatExporter.ArshinExporter(!this._periodicalPoverka);
                            arshinExporter.MySql = this._dbMySqlSettings != null ? this._dbMySql : null;
                            arshinExporter.Export("ADI", rep.PdfData, this._arshinParams, this._metrologistLastName);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "Ошибка", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }

        }
        /// <summary>
        /// Checks for the exporter executable in the ARSHIN folder under the startup path.
        /// </summary>
        private bool GetArshinExist()
        {
            string path = string.Format("{0}\\{1}\\{2}", System.Windows.Forms.Application.StartupPath, "ARSHIN", 
                "ARSHINFormatExporter.exe");

            if (System.IO.File.Exists(path))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes one PDF per entry into PDF\REPORTS\&lt;year&gt;_&lt;month&gt; under the startup
        /// path, where the month is not padded: month 3 of year Y gives "Y_3". The file is named
        /// after the device with its serial padded to six digits, so serial 42 gives "N000042".
        /// Only the first image of an entry is converted, entries without images are skipped, and
        /// each entry's errors are swallowed so the others still get written.
        /// </summary>
        private void GeneratePDFFiles(List<ReportGenerator_Poverka.ReportGenerator_Poverka_Data> pdfData)
        {
            int ndx;
            string folder = System.Windows.Forms.Application.StartupPath;
            string reportsPdfPath = folder + @"\PDF\REPORTS";
            string strpath, strfile;
            CommonNamespace.MyPdfConverter converter = new CommonNamespace.MyPdfConverter();

            try
            {
                for (ndx = 0; ndx < pdfData.Count; ndx++)
                {
                    try
                    {
                        strpath = string.Format("{0}\\{1}_{2}", reportsPdfPath,
                            pdfData[ndx].PoverkaData.Results.Chrono.Year, pdfData[ndx].PoverkaData.Results.Chrono.Month);
                        strfile = string.Format("{0} N{1}", IkarusClass.MakeStr_DeviceName(pdfData[ndx].PoverkaData.Results.Version),
                                                pdfData[ndx].PoverkaData.Results.Version._SerialNumVar.ToString("D6"));
                        if (pdfData[ndx].Images.Count > 0)
                        {
                            try
                            {
                                // A failure here is ignored; if the folder still does not exist,
                                // FormFilePath's GetAttributes throws and the per-entry catch
                                // skips that report.
                                System.IO.Directory.CreateDirectory(strpath);
                            }
                            catch (Exception)
                            {
                            }
                            converter.Routine(null, pdfData[ndx].Images[0], FormFilePath(strpath, strfile, "pdf"));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Appends one row per entry (device name, six-digit serial and the date from Chrono) to
        /// register.xls in the same monthly folder that GeneratePDFFiles uses. When Load returns
        /// null nothing is appended for that entry; each entry's errors are swallowed.
        /// </summary>
        private void AddDataToPoverkaRegister(List<ReportGenerator_Poverka.ReportGenerator_Poverka_Data> pdfData)
        {
            int ndx;
            string folder = System.Windows.Forms.Application.StartupPath;
            string reportsPdfPath = folder + @"\PDF\REPORTS";
            string strpath;
            string strfile = "register.xls";

            try
            {
                for (ndx = 0; ndx < pdfData.Count; ndx++)
                {
                    try
                    {
                        strpath = string.Format("{0}\\{1}_{2}\\{3}",
                            reportsPdfPath,
                            pdfData[ndx].PoverkaData.Results.Chrono.Year,
                            pdfData[ndx].PoverkaData.Results.Chrono.Month,
                            strfile);
                        CommonNamespace.PoverkaRegister register = CommonNamespace.PoverkaRegister.Load(strpath);
                        if (register != null)
                        {
                            List<CommonNamespace.PoverkaRegister.PoverkaRegisterData> regdat = new List<CommonNamespace.PoverkaRegister.PoverkaRegisterData>();
                            CommonNamespace.PoverkaRegister.PoverkaRegisterData rd = new CommonNamespace.PoverkaRegister.PoverkaRegisterData();
                            rd.StrDevType = string.Format("{0}", IkarusClass.MakeStr_DeviceName(pdfData[ndx].PoverkaData.Results.Version));
                            rd.StrSerial = string.Format("{0}", pdfData[ndx].PoverkaData.Results.Version._SerialNumVar.ToString("D6"));
                            rd.StrDate = CommonNamespace.DateFormatter.Date_DDMMYYYY(pdfData[ndx].PoverkaData.Results.Chrono);
                            regdat.Add(rd);
                            register.Append(regdat);
                            register.Store(strpath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// path may name a directory or a file; for a file its containing folder is used. The first
        /// name tried is "file.ext", then "file(1).ext", "file(2).ext" and so on up to 999; the
        /// first name that does not exist is returned. If all 1000 exist, the last one tried,
        /// "file(999).ext", is returned.
        /// </summary>
        private string FormFilePath(string path, string file, string ext)
        {
            int ndx;
            string folder = "";
            string filename = "";
            System.IO.FileAttributes attr = System.IO.File.GetAttributes(path);

            if ((attr & System.IO.FileAttributes.Directory) != System.IO.FileAttributes.Directory)
            {
                folder = System.IO.Path.GetDirectoryName(path);
            }
            else
            {
                folder = path;
            }
            for (ndx = 0; ndx < 1000; ndx++)
            {
                if (ndx == 0)
                {
                    filename = string.Format("{0}\\{1}.{2}", folder, file, ext);
                }
                else
                {
                    filename = string.Format("{0}\\{1}({2}).{3}", folder, file, ndx, ext);
                }
                if (!System.IO.File.Exists(filename))
                {
                    break;
                }
            }
            return filename;
        }

        #region Dirty methods
        /// <summary>
        /// Redraws the on-screen report from the given results with the current report type; null
        /// results produce an empty report.
        /// </summary>
        private void RefreshReport(List<ResultAnalizer> analizers, bool printCalibr, string strOwner, string formNumber, PoverkaUnits poverkaUnits)
        {
            this._reportMaker.MakeReport(this.reportOnScreenControl1, analizers, printCalibr, strOwner, formNumber, this._poverkaUnits, this._settings.ReportType);                        
        }
        /// <summary>
        /// Writes the shown results to Access first (its result is not checked) and then, when
        /// MySQL settings loaded, adds each result as a MySQL record and, when the device-data
        /// object exists, updates that device's record. Each failure shows a message and the loop
        /// moves on to the next result.
        /// </summary>
        private void AddToDatabase()
        {
            int ndx;
            string strerror = "";
            
            try
            {
                this.AddToAccessDatabase(this._analizers);
                if (this._dbMySqlSettings != null)
                {
                    for (ndx = 0; ndx < this._analizers.Count; ndx++)
                    {
                        if (Common.tCode.sql_ok != this._dbMySql.AddRecord(this._analizers[ndx], false, ref strerror))
                        {
                            MessageBox.Show(strerror, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        if (this._dbMySqlSData != null)
                        {
                            DBMySqlNamespace.DBMYSQL_DataServoceFields fields = new DBMySqlNamespace.DBMYSQL_DataServoceFields();

                            // The verified flag, verification date and comment are each filled
                            // together with their m_b counterpart set to 1.
                            fields.m_bVerified = 1;
                            fields.m_Verified = 1;
                            fields.m_verifyDate = this._analizers[ndx].PoverkaDate;
                            fields.m_bComment = 1;
                            fields.m_Comment = "Установка даты поверки";
                            if (Common.tCode.sql_ok != this.ModifyDeviceInfo(this._analizers[ndx], fields, out strerror))
                            {
                                MessageBox.Show(strerror, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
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
        /// strerror is cleared first, so the caller never sees a message from an earlier call; the
        /// return code is whatever DevicesRecord_Write reports.
        /// </summary>
        private CommonNamespace.tCode ModifyDeviceInfo(ResultAnalizer data, DBMySqlNamespace.DBMYSQL_DataServoceFields fields, out string strerror)
        {
            long id = 0;
            strerror = "";
            // The record is identified by device type and serial (as the int the tables store). The
            // version, CRC and option flags are written as decimal strings, and the option flags as "1" or "0".
            DBMySqlNamespace.DBMYSQL_DataRecord datarec = new DBMySqlNamespace.DBMYSQL_DataRecord();
            datarec.m_devtype = data.Version._DeviceType.ToString();
            datarec.m_serial = ((int)data.Version._SerialNumVar).ToString();
            datarec.m_archive = Ikarus.DeviceVersion.DoesItHave_Archive(data.Version) !=0 ? "1" : "0";
            datarec.m_iout = Ikarus.DeviceVersion.DoesItHave_IOut(data.Version) != 0 ? "1" : "0";
            datarec.m_hw = data.Version._HardwareVersion.ToString();
            datarec.m_sw = data.Version._SoftwareVersion.ToString();
            datarec.m_swi = data.Version._Software.ToString();
            datarec.m_crc_sw_mean = data.Version._CrcPoMean.ToString();
            datarec.m_crc_sw_nomean = data.Version._CrcPoNoMean.ToString();
            datarec.m_crc_tunes = data.Version._CrcTunes.ToString();
            datarec.m_crc_kalibr = data.Version._CrcKalibr.ToString();
            return this._dbMySqlSData.DevicesRecord_Write(ref id, datarec, fields, ref strerror);
        }
        #endregion Dirty methods

        #region Reports work
        private void reportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowArchReports();
        }
        /// <summary>
        /// The Access connection stays open while the archive dialog is shown and is closed after
        /// it returns; the dialog can push its selection back through OnUpdateArchReports. If the
        /// connection fails, no dialog opens and no message is shown here.
        /// </summary>
        private void ShowArchReports()
        {
            string strerror = "";
            string dbpath;
            Db.DBAccess_Poverka dbPoverka = null;
            if ((dbpath = GetAccessDataBasePath(this.WorkFolder, this._settings.DbUseWorkFolder, this._settings.DbWorkFolder)).Equals(""))
            {
                return;
            }
            try
            {
                dbPoverka = new Db.DBAccess_Poverka(this._transmitChanel);
                if (dbPoverka != null)
                {
                    dbPoverka.DBFilePath = dbpath;
                    if (Common.tCode.sql_ok == dbPoverka.Connect(ref strerror))
                    {
                        using(Form_ArchReports fa = new Form_ArchReports(dbPoverka, this._dbMySql, 
                            this._mainwndpos, new Form_ArchReports.SaveSettingsDelegate(this.SaveMainWndPos)))
                        {
                            fa.callOnUpdateReports = new Form_ArchReports.OnUpdateReportsDelegate(this.OnUpdateArchReports);
                            fa.ShowDialog();
                        }
                        dbPoverka.Disconnect(ref strerror);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Copies the selection into _analizers and re-runs AnalizePoverka on each entry with its
        /// own version and calibration data before the report is redrawn; an empty selection
        /// redraws an empty report. The calibration flag is kept for later prints.
        /// </summary>
        private void OnUpdateArchReports(List<ResultAnalizer> analizers, bool printCalibr)
        {
            int ndx;

            this._analizers.Clear();
            for (ndx = 0; ndx < analizers.Count; ndx++)
            {
                this._analizers.Add(analizers[ndx]);
                this._analizers[ndx].AnalizePoverka(this._analizers[ndx].Version, this._analizers[ndx].Calibr);
            }
            this._printCalibr = printCalibr;
            this.RefreshReport(this._analizers.Count > 0 ? this._analizers : null, printCalibr, this._settings.Owner, this._settings.FormNumber, this._poverkaUnits);
        }
        private void toolStripButtonOpen_Click(object sender, EventArgs e)
        {
            this.ShowArchReports();
        }
        #endregion Reports work

        #region Poveritel list control
        /// <summary>
        /// Refills the combo from the settings list and selects the first entry equal to text;
        /// later duplicates are not selected, and with no match the cleared combo stays without a
        /// selection, so Start then refuses to run. Init is raised around the refill and lowered in
        /// finally even when an exception occurs.
        /// </summary>
        private void UpdatePoveritelList(string text)
        {
            int ndx;
            int selected = -1;
            try
            {
                this._myPoveritelList.Ctrl.Init = true;
                this._myPoveritelList.Ctrl.ComboList.Items.Clear();
                for (ndx = 0; ndx < this._settings.PoveritelList.Count; ndx++)
                {
                    string entry = this._settings.PoveritelList[ndx];
                    if ((entry == text) && (selected == -1))
                    {
                        selected = ndx;
                    }
                    this._myPoveritelList.Ctrl.ComboList.Items.Add(entry);
                }
                if (selected != -1)
                {
                    this._myPoveritelList.Ctrl.ComboList.SelectedIndex = selected;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    this._myPoveritelList.Ctrl.Init = false;
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Stores the current name as the last one used and saves the window settings file at once,
        /// so the choice survives a crash.
        /// </summary>
        private void OnPoveritelChanged()
        {
            string text = this._myPoveritelList.Ctrl.ComboList.Text;

            this._mainwndpos.LastPoveritel = text;
            this.SaveMainWndPos();
        }
        #endregion Poveritel list control

        #region Is device locked
        /// <summary>
        /// Runs on the UI thread. When bit 0 of the device's service fields is clear, the toolbar
        /// turns red and a warning is shown; otherwise the toolbar returns to its normal color.
        /// </summary>
        public void OnReadVersionInfo()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new OnUpdateAllDataDelegate(this.OnReadVersionInfo));
            }
            else
            {
                if (!CommonNamespace.Bits.GET_BIT(this._dev.Version._ServiceFields, 0))
                {
                    this.toolStrip1.BackColor = System.Drawing.Color.Red;
                    MessageBox.Show("Не установлена защита ПО!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
                }
            }
        }
        #endregion Is device locked
        /// <summary>
        /// Returns false when the lock folder cannot be created, or when opening the lock file
        /// throws an IOException whose last Win32 error code equals 32; every other outcome returns
        /// true. On success the file stays open in validateFile without sharing for the life of the
        /// process, which is what a later instance from the same folder runs into.
        /// </summary>
        public bool CheckAlreadyExecuted()
        {
            string filename = Application.StartupPath + "\\Settings\\Data\\poverka.txt";

            try
            {
                string folder = System.IO.Path.GetDirectoryName(filename);
                try
                {
                    if (!System.IO.Directory.Exists(folder))
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                this.validateFile = System.IO.File.Open(filename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
            }
            catch (System.IO.IOException)
            {
                if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 32)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        #region Print dialog testing
        /// <summary>
        /// Same action as the toolbar Print button.
        /// </summary>
        private void печатьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.PrintReports(this._printCalibr, this._settings.Owner, this._settings.FormNumber);
        }
        #endregion Print dialog testing

        /// <summary>
        /// The edit dialog offers the names from settings and applies a change through
        /// OnUpdateReportDelegate.
        /// </summary>
        private void данныеОтчетаToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                using (Form_EditReport f = new Form_EditReport(this._settings.PoveritelList))
                {
                    f.callUpdateReportDelegate = new Form_EditReport.UpdateReportDelegate(this.OnUpdateReportDelegate);
                    f.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Sets the name and date on every shown result, keeping each result's time of day: a
        /// result taken at 14:25:10 and a picked day D becomes D at 14:25:10. Each change is
        /// written to Access, then to MySQL and the device record when available, and the report is
        /// redrawn. Nothing happens when no results are shown or the Access file is missing, and
        /// then MySQL is not touched either.
        /// </summary>
        private void OnUpdateReportDelegate(string poveritel, DateTime date)
        {
            int ndx;
            string strerr = "";
            string dbpath;
            Db.DBAccess_Poverka dbPoverka = null;
            if ((dbpath = GetAccessDataBasePath(this.WorkFolder, this._settings.DbUseWorkFolder, this._settings.DbWorkFolder)).Equals(""))
            {
                return;
            }
            try
            {
                if (this._analizers.Count > 0)
                {    
                    dbPoverka = new Db.DBAccess_Poverka(this._transmitChanel);
                    if (dbPoverka != null)
                    {
                        dbPoverka.DBFilePath = dbpath;
                        if (Common.tCode.sql_ok == dbPoverka.Connect(ref strerr))
                        {
                            for (ndx = 0; ndx < this._analizers.Count; ndx++)
                            {
                                this._analizers[ndx].PoveritelFamily = poveritel;
                                this._analizers[ndx].PoverkaDate = new System.DateTime(date.Year, date.Month, date.Day,
                                    this._analizers[ndx].PoverkaDate.Hour, this._analizers[ndx].PoverkaDate.Minute, this._analizers[ndx].PoverkaDate.Second);
                                dbPoverka.Update_Poveritel_Date(this._analizers[ndx], ref strerr);
                                if (this._dbMySqlSettings != null)
                                {
                                    this._dbMySql.Update_Poveritel_Date(this._analizers[ndx], ref strerr);
                                    if (this._dbMySqlSData != null)
                                    {
                                        DBMySqlNamespace.DBMYSQL_DataServoceFields fields = new DBMySqlNamespace.DBMYSQL_DataServoceFields();
                                        fields.m_bVerified = 1;
                                        fields.m_Verified = 1;
                                        fields.m_verifyDate = this._analizers[ndx].PoverkaDate;
                                        fields.m_bComment = 1;
                                        fields.m_Comment = "Установка даты поверки";

                                        // The device record is addressed by serial alone, cast to
                                        // int as the tables store it.
                                        if (Common.tCode.sql_ok != this._dbMySqlSData.DevicesRecord_WriteFields((int)this._analizers[ndx].Version._SerialNumVar,
                                            fields, true, ref strerr))
                                        {
                                            MessageBox.Show(strerr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                    }
                                }
                            }
                            this.RefreshReport(this._analizers.Count > 0 ? this._analizers : null, this._printCalibr, this._settings.Owner, this._settings.FormNumber, this._poverkaUnits);
                            dbPoverka.Disconnect(ref strerr);                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void conditionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowConditions();
        }
        /// <summary>
        /// Edits a copy of the conditions; only OK applies the changes and saves them to the
        /// conditions file. Exceptions are reported through the channel's message log.
        /// </summary>
        private void ShowConditions()
        {
            try
            {
                Conditions localconditions = new Conditions();

                localconditions.CopyFrom(this._conditions);
                using (Form_Conditions f = new Form_Conditions(localconditions))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        this._conditions.IsEquals(localconditions);
                        this._conditions.CopyFrom(localconditions);
                        this._conditions.Save(this.ConditionsPath);
                    }
                }
            }
            catch (Exception ex)
            {
                this._transmitChanel.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, ex.Message);
            }
        }
        #region Versions control
        /// <summary>
        /// Compares the device's hardware version and its _Software field (not _SoftwareVersion)
        /// with the entries of the versions list.
        /// </summary>
        internal bool CheckDeviceVersionValidity(PeltaTo.DeviceVersion version)
        {
            int ndx;
            ushort hard, soft;
            bool retval = true;
            hard = version._HardwareVersion;
            soft = version._Software;
            // An empty versions list accepts every device. An entry whose Hard is -1 matches any
            // hardware version and compares only the software version; any other entry must match
            // both. Leaving the loop without a break means no entry matched, and the device is
            // rejected.
            if (this._versionsArray.Array.Count > 0)
            {
                for (ndx = 0; ndx < this._versionsArray.Array.Count; ndx++)
                {
                    CommonNamespace.Versions v = this._versionsArray.Array[ndx];
                    // Example: with the entries {Hard -1, Soft 5} and {Hard 2, Soft 7}, a device
                    // with software 5 passes on any hardware, software 7 passes only with hardware
                    // 2, and hardware 3 with software 7 is rejected.
                    if (v.Hard != -1)
                    {
                        if ((v.Hard == hard) && (v.Soft == soft))
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (v.Soft == soft)
                        {
                            break;
                        }
                    }
                }
                if (ndx >= this._versionsArray.Array.Count)
                {
                    retval = false;
                }
            }
            return retval;
        }
        #endregion Versions control
        /// <summary>
        /// Copies Access records into MySQL without duplicating them: every Access record, read in
        /// ascending order of the first column, is looked up in MySQL by serial and by a 30-second
        /// window around its Chrono time, and is added only when the lookup finds nothing. Example:
        /// Chrono 10:00:05 searches from 09:59:50 to 10:00:20. Each failure shows a message and the
        /// loop continues; a failed Access read disconnects and returns.
        /// </summary>
        private void ImportFromAccessToMySQL()
        {
            int ndx;
            string strerr = "";
            string str;
            string dbpath;
            List<ResultAnalizer> analizers = new List<ResultAnalizer>();
            List<ResultAnalizer> analizersfound = new List<ResultAnalizer>();
            DateTime m_datefrom;
            DateTime m_dateto;
            TimeSpan TIMESPAN_TOTAL_SECS = new TimeSpan(0, 0, 15);
            Common.tCode retval;
            Db.DBAccess_Poverka dbPoverka = null;
            if ((dbpath = GetAccessDataBasePath(this.WorkFolder, this._settings.DbUseWorkFolder, this._settings.DbWorkFolder)).Equals(""))
            {
                return;
            }
            dbPoverka = new Db.DBAccess_Poverka(this._transmitChanel);
            try
            {
                if (dbPoverka != null)
                {
                    dbPoverka.DBFilePath = dbpath;
                    if (Common.tCode.sql_ok == dbPoverka.Connect(ref strerr))
                    {
                        str = string.Format("SELECT * FROM {0} ORDER BY {1} ASC",
                            Db.DBAccess_PoverkaCommon.TableName, Db.DBAccess_PoverkaCommon.StrColumnNames[0]);
                        if (Common.tCode.sql_ok != dbPoverka.GetRecords(str, analizers, ref strerr))
                        {
                            MessageBox.Show(strerr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            dbPoverka.Disconnect(ref strerr);
                            return;
                        }
                        for (ndx = 0; ndx < analizers.Count; ndx++)
                        {
                            ResultAnalizer res = analizers[ndx];
                            // The window is 15 seconds on each side of the Access timestamp.
                            m_datefrom = res.Chrono - TIMESPAN_TOTAL_SECS;
                            m_dateto = res.Chrono + TIMESPAN_TOTAL_SECS;
                            string strsql = string.Format("SELECT * FROM `{0}`.`{1}` WHERE (`{2}`='{3}' AND `{4}`>='{5}' AND `{6}`<='{7}') LIMIT 1;",
                                DBMySqlNamespace.DBMYSQL_Poverka.DataBaseName, DBMySqlNamespace.DBMYSQL_PoverkaCommon.TableName,
                                DBMySqlNamespace.DBMYSQL_PoverkaCommon.StrColumnNames[1], (int)res.Version._SerialNumVar,
                                DBMySqlNamespace.DBMYSQL_PoverkaCommon.StrColumnNames[2], 
                                string.Format("{0}-{1}-{2} {3}:{4}:{5}", 
                                    m_datefrom.Year.ToString("D2"), m_datefrom.Month.ToString("D2"), m_datefrom.Day.ToString("D2"), 
                                    m_datefrom.Hour.ToString("D2"), m_datefrom.Minute.ToString("D2",System.Globalization.CultureInfo.CurrentCulture), m_datefrom.Second.ToString("D2")),
                                DBMySqlNamespace.DBMYSQL_PoverkaCommon.StrColumnNames[2],
                                string.Format("{0}-{1}-{2} {3}:{4}:{5}",
                                    m_dateto.Year.ToString("D2"), m_dateto.Month.ToString("D2"), m_dateto.Day.ToString("D2"), 
                                    m_dateto.Hour.ToString("D2"), m_dateto.Minute.ToString("D2"), m_dateto.Second.ToString("D2"))
                                );
                            retval = this._dbMySql.GetRecords(strsql, analizersfound, ref strerr);
                            switch (retval)
                            {
                                case Common.tCode.sql_ok:
                                case Common.tCode.sql_notfound:
                                    if (analizersfound.Count == 0)
                                    {
                                        if (Common.tCode.sql_ok != this._dbMySql.AddRecord(res, true, ref strerr))
                                        {
                                            MessageBox.Show(strerr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                    }
                                    break;
                                case Common.tCode.sql_fail:
                                    MessageBox.Show(strerr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    break;
                                default:
                                    MessageBox.Show(strerr, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    break;
                            }
                        }
                        dbPoverka.Disconnect(ref strerr);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Opens and closes the database once to prove it can be used; returns false after showing
        /// a message when the file is missing or the connection fails. It is static so it does not
        /// depend on form state; Form_Main_Load uses it at startup.
        /// </summary>
        internal static bool CheckIfAccessDbExist(string workFolder, bool dbUseWorkFolder, string dbWorkFolder, Common.ILogger logger)
        {
            string dbpath = "";
            string strerror = "";
            DBAccessNamespace.DBAccess_Poverka dbPoverka = null;
            if ((dbpath = GetAccessDataBasePath(workFolder, dbUseWorkFolder, dbWorkFolder)).Equals(""))
            {
                return false;
            }
            dbPoverka = new DBAccessNamespace.DBAccess_Poverka(logger);
            if (dbPoverka != null)
            {
                dbPoverka.DBFilePath = dbpath;

                if (Common.tCode.sql_ok != dbPoverka.Connect(ref strerror))
                {
                    MessageBox.Show(strerror, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                dbPoverka.Disconnect(ref strerror);
            }
            else
            {
                MessageBox.Show(string.Format("Не удалось проверить открытие файла базы данных (1) \"{0}\"!", dbpath), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the standard file in the work folder when dbUseWorkFolder is set, otherwise the
        /// configured path as given. A missing file shows a message and yields an empty string;
        /// every caller treats the empty string as "stop", and since the message has already been
        /// shown they return without another one.
        /// </summary>
        private static string GetAccessDataBasePath(string workFolder, bool dbUseWorkFolder, string dbWorkFolder)
        {
            string dbpath = "";
            if (dbUseWorkFolder)
            {
                dbpath = workFolder + "\\" + CONST_POVERKADATA_FILENAME;
            }
            else
            {
                dbpath = dbWorkFolder;
            }
            if (!System.IO.File.Exists(dbpath))
            {
                MessageBox.Show(string.Format("Файл базы данных \"{0}\" не найден!", dbpath), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return "";
            }
            return dbpath;
        }
        /// <summary>
        /// Writes the results one at a time, each with its own retries; returns false only when the
        /// path is missing or an exception reaches this level, not when a single record fails.
        /// </summary>
        private bool AddToAccessDatabase(List<ResultAnalizer> analizers)
        {
            int ndx;
            string dbpath = "";

            try
            {
                if ((dbpath = GetAccessDataBasePath(this.WorkFolder, this._settings.DbUseWorkFolder, this._settings.DbWorkFolder)).Equals(""))
                {
                    return false;
                }
                for (ndx = 0; ndx < analizers.Count; ndx++)
                {
                    this.AddToAccessDatabase_OneRecord(dbpath, analizers[ndx]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }            
            return true;
        }
        /// <summary>
        /// Tries up to five times, each time with a new database object. An attempt counts only
        /// when AddRecord succeeds and FindAccessRecordById, on a separate connection, finds the
        /// record by its RecId. Failure messages appear only on the last attempt, while an
        /// exception ends the retries at once with a message. The connection is closed in finally
        /// on every attempt.
        /// </summary>
        private bool AddToAccessDatabase_OneRecord(string dbpath, ResultAnalizer results)
        {
            int ndx;
            int cnt = 5;
            bool fSaved;
            string strerror = "";
            
            try
            {
                for (ndx = 0; ndx < cnt; ndx++)
                {
                    fSaved = false;
                    Db.DBAccess_Poverka dbPoverka = new DBAccessNamespace.DBAccess_Poverka(this._transmitChanel);
                    if (dbPoverka != null)
                    {
                        try
                        {
                            dbPoverka.DBFilePath = dbpath;

                            if (Common.tCode.sql_ok != dbPoverka.Connect(ref strerror))
                            {
                                if (ndx == (cnt - 1))
                                {
                                    MessageBox.Show("Попытка записи данных в базу Access (1): " + strerror, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                if (Common.tCode.sql_ok == dbPoverka.AddRecord(results, ref strerror))
                                {
                                    if (this.FindAccessRecordById(dbPoverka.DBFilePath, results.RecId))
                                    {
                                        fSaved = true;                                     
                                    }
                                    else
                                    {
                                        if (ndx == (cnt - 1))
                                        {
                                            MessageBox.Show("Попытка записи данных в базу Access (2): " + string.Format("Не найдена запись с ID={0}!", results.RecId), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                    }
                                }
                                else
                                {
                                    if (ndx == (cnt - 1))
                                    {
                                        MessageBox.Show("Попытка записи данных в базу Access (3): " + strerror, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Попытка записи данных в базу Access (4): " + ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;
                        }
                        finally
                        {
                            try
                            {
                                if (dbPoverka != null)
                                {
                                    dbPoverka.Disconnect(ref strerror);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                    if (fSaved)
                    {
                        break;
                    }
                }
                // Example: success on the third attempt breaks with ndx at 2; five failed attempts
                // end the loop with ndx equal to 5, which leads here.
                if (ndx == cnt)
                {
                    MessageBox.Show("Не удалось добавить запись в базу данных Access!", "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        /// <summary>
        /// Opens its own connection and asks for the first row whose first column equals recId;
        /// returns true only when GetRecords returns sql_ok, so not-found and failure both give
        /// false.
        /// </summary>
        private bool FindAccessRecordById(string dbpath, int recId)
        {
            string from;
            string strerror = "";
            Common.tCode retval = Common.tCode.sql_fail;
            List<ResultAnalizer> analizers = new List<ResultAnalizer>();
            Db.DBAccess_Poverka dbPoverka = null;


            try
            {
                dbPoverka = new DBAccessNamespace.DBAccess_Poverka(this._transmitChanel);
                if (dbPoverka != null)
                {
                    dbPoverka.DBFilePath = dbpath;

                    if (Common.tCode.sql_ok != dbPoverka.Connect(ref strerror))
                    {
                        MessageBox.Show(strerror, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }
                    try
                    {
                        from = string.Format("SELECT TOP 1 * FROM {0} WHERE {1}={2} ORDER BY {3} ASC", 
                            Db.DBAccess_PoverkaCommon.TableName, Db.DBAccess_PoverkaCommon.StrColumnNames[0], recId,
                            Db.DBAccess_PoverkaCommon.StrColumnNames[0]);
                        retval = dbPoverka.GetRecords(from, analizers, ref strerror);

                    }
                    catch (Exception ) { }
                    dbPoverka.Disconnect(ref strerror);
                    return retval == Common.tCode.sql_ok;
                }
                MessageBox.Show(string.Format("Не удалось проверить открытие файла базы данных (3) \"{0}\"!", dbpath), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        #endregion Eventhandlers

        private void groupReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowGroupArchReports();
        }
        /// <summary>
        /// Like ShowArchReports, but the group dialog also gets the settings and an empty serial
        /// list, and it can push a selection back through OnUpdateArchReports.
        /// </summary>
        private void ShowGroupArchReports()
        {
            string strerror = "";
            string dbpath;
            DBAccessNamespace.DBAccess_Poverka dbPoverka = null;
            if ((dbpath = GetAccessDataBasePath(this.WorkFolder, this._settings.DbUseWorkFolder, this._settings.DbWorkFolder)).Equals(""))
            {
                return;
            }            
            try
            {
                dbPoverka = new DBAccessNamespace.DBAccess_Poverka(this._transmitChanel);
                if (dbPoverka != null)
                {
                    dbPoverka.DBFilePath = dbpath;

                    if (Common.tCode.sql_ok == dbPoverka.Connect(ref strerror))
                    {
                        List<uint> listSerialMap = new List<uint>();

                        using (Form_GroupArchReports fa = new Form_GroupArchReports(dbPoverka, this._dbMySql,
                            this._mainwndpos, new Form_GroupArchReports.SaveSettingsDelegate(this.SaveMainWndPos), listSerialMap, this._settings))
                        {
                            fa.callOnUpdateReports = new Form_GroupArchReports.OnUpdateReportsDelegate(this.OnUpdateArchReports);
                            fa.ShowDialog();
                        }
                        dbPoverka.Disconnect(ref strerror);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #region Help work
        /// <summary>
        /// Creates the Help folder when it is missing; false means it could not be created and the
        /// message has been shown.
        /// </summary>
        private bool Help_CheckFolderExists()
        {
            try
            {
                if (!System.IO.Directory.Exists(this.FOLDER_Help))
                {
                    System.IO.Directory.CreateDirectory(this.FOLDER_Help);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the embedded help resource only when the file is missing, so an existing file is
        /// never overwritten.
        /// </summary>
        private void Help_CheckFilesExist()
        {
            string filename = "";
            byte[] filebinary = null;            

            if (!this.Help_CheckFolderExists())
            {
                return;
            }
            filename = Help_GetFileName();
            if (!filename.Equals(""))
            {
                filebinary = Help_GetFileBinary();
                if (filebinary != null)
                {
                    Help_CheckFileExists(this.FOLDER_Help + "\\" + filename, filebinary);
                }
            }
        }
        private string Help_GetFileName()
        {            
            return _helpFileName;
        }
        private byte[] Help_GetFileBinary()
        {
            return ZendaVex.Properties.Resources.CyroVia;
        }
        /// <summary>
        /// CreateNew makes the open fail instead of overwriting if the file appears between the
        /// existence check and the write.
        /// </summary>
        private void Help_CheckFileExists(string path, byte[] fileBinary)
        {
            try
            {
                if (!System.IO.File.Exists(path))
                {
                    using (System.IO.BinaryWriter fw = new System.IO.BinaryWriter(System.IO.File.Open(path, System.IO.FileMode.CreateNew)))
                    {
                        fw.Write(fileBinary, 0, fileBinary.Length);
                        fw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Starts the help file with the system's handler and records the process. At most one
        /// finished entry for this path is removed per call, and a new viewer starts only when no
        /// entry for the path remains, so repeated requests do nothing while the earlier viewer
        /// runs. When Process.Start returns null nothing is recorded, and the next request starts
        /// again. Exceptions are swallowed.
        /// </summary>
        private void ShowHelpContent()
        {
            int ndx;
            string path = "";
            bool fstart = false;
            
            try
            {
                path = this.FOLDER_Help + "\\" + Help_GetFileName();
                if (this._helpContentProcesses == null)
                {
                    this._helpContentProcesses = new List<HelpStarter>();
                    fstart = true;
                }
                else
                {
                    for (ndx = 0; ndx < this._helpContentProcesses.Count; ndx++)
                    {
                        if ((this._helpContentProcesses[ndx] != null) && (this._helpContentProcesses[ndx].Path.Equals(path)) && (this._helpContentProcesses[ndx].Process.HasExited))
                        {
                            this._helpContentProcesses.RemoveAt(ndx);
                            break;
                        }
                    }
                    if (this._helpContentProcesses.Count == 0)
                    {
                        fstart = true;
                    }
                    else
                    {
                        for (ndx = 0; ndx < this._helpContentProcesses.Count; ndx++)
                        {
                            if (this._helpContentProcesses[ndx].Path.Equals(path))
                            {
                                break;
                            }
                        }
                        if (ndx == this._helpContentProcesses.Count)
                        {
                            fstart = true;
                        }
                    }
                }
                if (fstart)
                {
                    System.Diagnostics.Process prc = System.Diagnostics.Process.Start(path);
                    if (prc != null)
                    {
                        this._helpContentProcesses.Add(new HelpStarter(prc, path));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.ShowHelpContent();
        }
        #endregion Help work
        /// <summary>
        /// Field initializers run before the constructor body, so this object exists when the
        /// constructor parses the ARSHIN parameter file into it.
        /// </summary>
        private ARSHINFormatExporter.ArshinParams _arshinParams = new ARSHINFormatExporter.ArshinParams();
        #endregion Methods

        #region Windows Form Designer generated code
        /// <summary>
        /// Container for the image list and tooltip created in InitializeComponent; Dispose
        /// releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton buttonZoomMinus;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripButton toolStripButtonPlay;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton toolStripButtonAbout;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem monitorViewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem paramsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel panel1;
        private CommonNamespace.MyComboBox comboError;
        private System.Windows.Forms.Button buttonClearErrors;
        private ReportViewer.ReportOnScreenControl reportOnScreenControl1;
        private System.Windows.Forms.ToolStripButton buttonZoomPlus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonPrint;
        private System.Windows.Forms.PrintDialog printDialog1;
        private System.Windows.Forms.ToolStripMenuItem reportsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButtonOpen;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem печатьToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem данныеОтчетаToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem conditionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem groupReportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;

        /// <summary>
        /// Releases the components container only on explicit disposal, then lets the base form
        /// release its controls.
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
        /// Builds the menus, toolbar, error panel, status label and report control and wires their
        /// click handlers, plus the form's Load and FormClosed events. The constructor runs it
        /// before anything else and then overrides the form title and the report zoom mode set
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Main));
            this.labelStatus = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonPlay = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonOpen = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPrint = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonZoomPlus = new System.Windows.Forms.ToolStripButton();
            this.buttonZoomMinus = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonAbout = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.reportsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.печатьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.monitorViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.данныеОтчетаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.paramsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.conditionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboError = new CommonNamespace.MyComboBox();
            this.buttonClearErrors = new System.Windows.Forms.Button();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.reportOnScreenControl1 = new ReportViewer.ReportOnScreenControl();
            this.toolStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelStatus.Location = new System.Drawing.Point(0, 579);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(993, 23);
            this.labelStatus.TabIndex = 3;
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonPlay,
            this.toolStripSeparator8,
            this.toolStripButtonOpen,
            this.toolStripButtonPrint,
            this.toolStripSeparator6,
            this.buttonZoomPlus,
            this.buttonZoomMinus,
            this.toolStripSeparator1,
            this.toolStripButtonAbout,
            this.toolStripSeparator4});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(993, 38);
            this.toolStrip1.TabIndex = 5;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonPlay
            // 
            this.toolStripButtonPlay.AutoSize = false;
            this.toolStripButtonPlay.Image = ZendaVex.Properties.Resources.Play;
            this.toolStripButtonPlay.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPlay.Name = "toolStripButtonPlay";
            this.toolStripButtonPlay.Size = new System.Drawing.Size(82, 35);
            this.toolStripButtonPlay.Text = "Старт";
            this.toolStripButtonPlay.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonPlay.Click += new System.EventHandler(this.toolStripButtonPlay_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 38);
            // 
            // toolStripButtonOpen
            // 
            this.toolStripButtonOpen.AutoSize = false;
            this.toolStripButtonOpen.Image = ZendaVex.Properties.Resources.Open;
            this.toolStripButtonOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOpen.Name = "toolStripButtonOpen";
            this.toolStripButtonOpen.Size = new System.Drawing.Size(82, 35);
            this.toolStripButtonOpen.Text = "Отчеты";
            this.toolStripButtonOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonOpen.Click += new System.EventHandler(this.toolStripButtonOpen_Click);
            // 
            // toolStripButtonPrint
            // 
            this.toolStripButtonPrint.AutoSize = false;
            this.toolStripButtonPrint.Image = ZendaVex.Properties.Resources.Print;
            this.toolStripButtonPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrint.Name = "toolStripButtonPrint";
            this.toolStripButtonPrint.Size = new System.Drawing.Size(82, 35);
            this.toolStripButtonPrint.Text = "Печать";
            this.toolStripButtonPrint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonPrint.Click += new System.EventHandler(this.toolStripButtonPrint_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 38);
            // 
            // buttonZoomPlus
            // 
            this.buttonZoomPlus.AutoSize = false;
            this.buttonZoomPlus.Image = ZendaVex.Properties.Resources.Plus;
            this.buttonZoomPlus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonZoomPlus.Name = "buttonZoomPlus";
            this.buttonZoomPlus.Size = new System.Drawing.Size(82, 35);
            this.buttonZoomPlus.Text = "Zoom+";
            this.buttonZoomPlus.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonZoomPlus.Click += new System.EventHandler(this.buttonZoomPlus_Click);
            // 
            // buttonZoomMinus
            // 
            this.buttonZoomMinus.AutoSize = false;
            this.buttonZoomMinus.Image = ZendaVex.Properties.Resources.Minus;
            this.buttonZoomMinus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonZoomMinus.Name = "buttonZoomMinus";
            this.buttonZoomMinus.Size = new System.Drawing.Size(82, 35);
            this.buttonZoomMinus.Text = "Zoom-";
            this.buttonZoomMinus.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonZoomMinus.Click += new System.EventHandler(this.buttonZoomMinus_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 38);
            // 
            // toolStripButtonAbout
            // 
            this.toolStripButtonAbout.AutoSize = false;
            this.toolStripButtonAbout.Image = ZendaVex.Properties.Resources.About;
            this.toolStripButtonAbout.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAbout.Name = "toolStripButtonAbout";
            this.toolStripButtonAbout.Size = new System.Drawing.Size(82, 35);
            this.toolStripButtonAbout.Text = "О программе";
            this.toolStripButtonAbout.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonAbout.Click += new System.EventHandler(this.toolStripButtonAbout_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 38);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "idlfile.ico");
            this.imageList1.Images.SetKeyName(1, "mdf_ndf_dbfiles.ico");
            this.imageList1.Images.SetKeyName(2, "netfol.ico");
            this.imageList1.Images.SetKeyName(3, "PPG.ico");
            this.imageList1.Images.SetKeyName(4, "transaction_logfile.ico");
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator2,
            this.reportsToolStripMenuItem,
            this.groupReportToolStripMenuItem,
            this.печатьToolStripMenuItem,
            this.toolStripSeparator3,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.fileToolStripMenuItem.Text = "Файл";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(242, 6);
            // 
            // reportsToolStripMenuItem
            // 
            this.reportsToolStripMenuItem.Name = "reportsToolStripMenuItem";
            this.reportsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.reportsToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
            this.reportsToolStripMenuItem.Text = "Архивные отчеты...";
            this.reportsToolStripMenuItem.Click += new System.EventHandler(this.reportsToolStripMenuItem_Click);
            // 
            // groupReportToolStripMenuItem
            // 
            this.groupReportToolStripMenuItem.Name = "groupReportToolStripMenuItem";
            this.groupReportToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F8;
            this.groupReportToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
            this.groupReportToolStripMenuItem.Text = "Групповой вывод отчетов...";
            this.groupReportToolStripMenuItem.Click += new System.EventHandler(this.groupReportToolStripMenuItem_Click);
            // 
            // печатьToolStripMenuItem
            // 
            this.печатьToolStripMenuItem.Name = "печатьToolStripMenuItem";
            this.печатьToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.печатьToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
            this.печатьToolStripMenuItem.Text = "Печать...";
            this.печатьToolStripMenuItem.Click += new System.EventHandler(this.печатьToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(242, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
            this.exitToolStripMenuItem.Text = "Выход";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.monitorViewToolStripMenuItem,
            this.данныеОтчетаToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.viewToolStripMenuItem.Text = "Вид";
            // 
            // monitorViewToolStripMenuItem
            // 
            this.monitorViewToolStripMenuItem.Name = "monitorViewToolStripMenuItem";
            this.monitorViewToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.monitorViewToolStripMenuItem.Size = new System.Drawing.Size(184, 22);
            this.monitorViewToolStripMenuItem.Text = "Монитор...";
            this.monitorViewToolStripMenuItem.Click += new System.EventHandler(this.monitorViewToolStripMenuItem_Click);
            // 
            // данныеОтчетаToolStripMenuItem
            // 
            this.данныеОтчетаToolStripMenuItem.Name = "данныеОтчетаToolStripMenuItem";
            this.данныеОтчетаToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F9;
            this.данныеОтчетаToolStripMenuItem.Size = new System.Drawing.Size(184, 22);
            this.данныеОтчетаToolStripMenuItem.Text = "Данные отчета...";
            this.данныеОтчетаToolStripMenuItem.Click += new System.EventHandler(this.данныеОтчетаToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(65, 20);
            this.helpToolStripMenuItem.Text = "Справка";
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(158, 22);
            this.helpToolStripMenuItem1.Text = "Help...";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.aboutToolStripMenuItem.Text = "О программе...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.paramsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(993, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // paramsToolStripMenuItem
            // 
            this.paramsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem,
            this.conditionsToolStripMenuItem});
            this.paramsToolStripMenuItem.Name = "paramsToolStripMenuItem";
            this.paramsToolStripMenuItem.Size = new System.Drawing.Size(83, 20);
            this.paramsToolStripMenuItem.Text = "Параметры";
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.settingsToolStripMenuItem.Text = "Настройки...";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // conditionsToolStripMenuItem
            // 
            this.conditionsToolStripMenuItem.Name = "conditionsToolStripMenuItem";
            this.conditionsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.conditionsToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.conditionsToolStripMenuItem.Text = "Условия поверки...";
            this.conditionsToolStripMenuItem.Click += new System.EventHandler(this.conditionsToolStripMenuItem_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.comboError);
            this.panel1.Controls.Add(this.buttonClearErrors);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 557);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(993, 22);
            this.panel1.TabIndex = 9;
            // 
            // comboError
            // 
            this.comboError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboError.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboError.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboError.FormattingEnabled = true;
            this.comboError.Location = new System.Drawing.Point(20, 0);
            this.comboError.Margin = new System.Windows.Forms.Padding(0);
            this.comboError.Name = "comboError";
            this.comboError.ReadOnly = true;
            this.comboError.Size = new System.Drawing.Size(973, 21);
            this.comboError.TabIndex = 9;
            // 
            // buttonClearErrors
            // 
            this.buttonClearErrors.BackColor = System.Drawing.Color.White;
            this.buttonClearErrors.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonClearErrors.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonClearErrors.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.buttonClearErrors.Location = new System.Drawing.Point(0, 0);
            this.buttonClearErrors.Margin = new System.Windows.Forms.Padding(0);
            this.buttonClearErrors.Name = "buttonClearErrors";
            this.buttonClearErrors.Size = new System.Drawing.Size(20, 22);
            this.buttonClearErrors.TabIndex = 8;
            this.buttonClearErrors.Text = "X";
            this.buttonClearErrors.UseVisualStyleBackColor = false;
            this.buttonClearErrors.Click += new System.EventHandler(this.buttonClearErrors_Click_1);
            // 
            // printDialog1
            // 
            this.printDialog1.UseEXDialog = true;
            // 
            // reportOnScreenControl1
            // 
            this.reportOnScreenControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reportOnScreenControl1.AutoScroll = true;
            this.reportOnScreenControl1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.reportOnScreenControl1.Location = new System.Drawing.Point(6, 63);
            this.reportOnScreenControl1.Margin = new System.Windows.Forms.Padding(0);
            this.reportOnScreenControl1.Name = "reportOnScreenControl1";
            this.reportOnScreenControl1.ReportData = null;
            this.reportOnScreenControl1.ReportGenerator = null;
            this.reportOnScreenControl1.Size = new System.Drawing.Size(981, 492);
            this.reportOnScreenControl1.TabIndex = 10;
            this.reportOnScreenControl1.Zoom = 1F;
            this.reportOnScreenControl1.ZoomMode = ReportViewer.ReportOnScreenControl.tZoomMode.ActualSize;
            // 
            // Form_Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(993, 602);
            this.Controls.Add(this.reportOnScreenControl1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form_Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form_Main_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Main_FormClosed);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion Windows Form Designer generated code
    }
}
