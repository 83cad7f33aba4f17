/*
 * Runs a verification session with one device over Modbus. It reads the device's version,
 * calibration and current-value register blocks, then steps through the analyzer's test currents.
 * At each step it sets the reference current and, when needed, pulses through the _sks6 object,
 * then reads the device before and after a timed window. After the steps it sends the end command,
 * passes the collected records to the analyzer and, if every channel passed, locks calibration and
 * restores tunes. All exchanges use the transmit channel's shared worker buffer and the same
 * address, timeout and retry settings. The _stop flag aborts any step with fatal_error, and
 * callbacks report the connection state, fresh readings and the final verdict.
 */
using System;
using CommonNamespace;
using CommunicationsNamespace;
using PeltaTo;
using ProtocolNamespace;
using System.Threading;
using System.Windows.Forms;
using TransmitNamespace;

namespace ZendaVex
{
    /// <summary>
    /// Holds the connection settings, the register map and the in-memory copies of each device
    /// block. GetConnect must run ReadVersion before any tunes access, because ReadTunes and
    /// WriteTunes size their buffers from _version._Software.
    /// </summary>
    class IkarusClass
    {
        /// <summary>
        /// Device-specific exception codes above the standard Modbus range. The constructor puts
        /// each of them into _extErrors, so protocol calls and MakeStrProtocolError can turn a code
        /// such as 0x81 into its message.
        /// </summary>
        public enum ModbusExtError
        {
            readonly_modbus             = 0x80, //Параметр доступен только на чтение
            access_denied_modbus        = 0x81, //Доступ запрещен
            toomanyregs_denied_modbus   = 0x82  //Запрошено слишком много регистров
        }
        /// <summary>
        /// Starting value of _netAddr. Every request in this class is sent to _netAddr.
        /// </summary>
        public const byte DEFAULT_NET_ADDR = 0xF0;
        public const int ExtendedBufSize = 256;
        /// <summary>
        /// Divisor in the voltage-to-current conversion in PoverkaProcess_DO: IOut = V / (REtalon +
        /// RCorrection) × 1000. With RCorrection 0, a reading of 1.9 V gives 1.9 / 95 × 1000 = 20.
        /// </summary>
        private const float REtalon = 95f;
        /// <summary>
        /// Its _worker supplies the protocol object and the exchange buffer for every Modbus call
        /// here. AddMessage writes the status log lines.
        /// </summary>
        public TransmitChanel _transmitChanel = null;
        /// <summary>
        /// Becomes connected only in GetConnect, after the version checks and the operator's
        /// confirmation. It returns to disconnected on every failure after that point and again at
        /// the end of the run.
        /// </summary>
        private State _state = State.disconnected;
        public enum State
        {
            disconnected,
            connected,
            size
        }
        /// <summary>
        /// Read only by the constructor. While false, _protoType stays at ASCII framing.
        /// </summary>
        private bool _isrtu = false;
        public static string StrManufacturer = "VALVOTIA";
        public static string StrStateRegister = "58139-14";
        /// <summary>
        /// Register windows (start address, size in bytes) inside the tunes block that WriteTunes
        /// compares and writes one by one. Each address minus ADDR_TUNES gives the register offset
        /// into the tunes buffer: 71 − 64 = 7 registers. The size divided by MODBUS_BYTE_IN_REG
        /// gives the register count for the write.
        /// </summary>
        private ModbusWrite[] _tunesOffsets = new ModbusWrite[]
        {
           new ModbusWrite(71, 4),
           new ModbusWrite(76, 4)
        };
        /// <summary>
        /// A single window that starts one register past ADDR_AUTH (577 − 576 = 1), so the write
        /// skips the first register of the authorization block and sends 20 bytes taken from that
        /// offset in the serialized buffer.
        /// </summary>
        private ModbusWrite[] _authOffsets = new ModbusWrite[]
        {
            new ModbusWrite(577, 20)
        };
        /// <summary>
        /// Raised by SetDisconnected.
        /// </summary>
        internal OnConnected callOnConnected = null;
        /// <summary>
        /// Gets false on the failure paths of GetConnect and true when it reaches its normal end,
        /// even if some channels failed analysis.
        /// </summary>
        internal OnPoverkaFinished callOnPoverkaFinished = null;
        /// <summary>
        /// Raised by ReadVersion only after a full-length read whose device type matches
        /// IKARUSPLUS.
        /// </summary>
        internal OnConnected callOnReadVersionInfo = null;
        /// <summary>
        /// MakeAuthorization calls it between reading and writing the authorization block, passing
        /// _auth._Array and its length.
        /// </summary>
        public OnAuthorizationRequest callAuthorizationRequest = null;
        /// <summary>
        /// ReadCurrentEx calls it with _current after each successful read, which is the periodic
        /// path through WorkLoop and UpdateData.
        /// </summary>
        internal OnUpdateCurrentRecord callOnUpdateCurrentRecord = null;
        internal OnUpdateCurrentRecord callOnUpdateCurrentDateTime = null;
        //Служебные
        private WorkCmd _cmd = WorkCmd.size;
        /// <summary>
        /// Guards _cmd only, so a command set from the UI thread and the work loop's read-and-clear
        /// cannot interleave.
        /// </summary>
        private object _syncobj = new object();
        /// <summary>
        /// Table of extended exception codes and their messages. It is passed to every protocol
        /// call and searched by MakeStrProtocolError's default branch.
        /// </summary>
        private ProtocolNamespace.ModbusExtendErrors _extErrors = new ProtocolNamespace.ModbusExtendErrors();
        /// <summary>
        /// Start addresses of the device's register blocks. Each read or write starts at one of
        /// these and spans the block's byte Size divided by MODBUS_BYTE_IN_REG registers.
        /// </summary>
        private const ushort ADDR_DUMMY = 0;
        private const ushort ADDR_VERSION = 0;
        /// <summary>
        /// Filled by ReadVersion. It later chooses the tunes layout, the device-name strings, the
        /// voltage range asked for in PoverkaProcess_DO and whether that stage runs at all.
        /// </summary>
        private PeltaTo.DeviceVersion _version = new PeltaTo.DeviceVersion();
        private const ushort ADDR_SERVICE_CMD = 32;
        private const ushort ADDR_TUNES = 64;
        private const ushort ADDR_KALIBR = 256;
        /// <summary>
        /// Filled by ReadKalibr and handed to AnalizePoverka.
        /// </summary>
        private PeltaTo.Kalibr _kalibr = new Kalibr();
        private const ushort ADDR_CURRENT = 320;
        /// <summary>
        /// Shared by ReadCurrentEx, by GetConnect for the access bit and by FinalOperation for the
        /// calibration bit. Each ReadCurrent into it overwrites the previous values.
        /// </summary>
        private PeltaTo.Current _current = new PeltaTo.Current(); //текущие на дисплее
        private const ushort ADDR_SERVCENTER = 448;
        private const ushort ADDR_MANUFACTURE = 512;
        private const ushort ADDR_AUTH = 576;
        /// <summary>
        /// Reused by ReadAuthorization, WriteAuthorization and FakeAuthorization. FakeAuthorization
        /// clears it before writing, so it no longer holds what was last read.
        /// </summary>
        private PeltaTo.Auth _auth = new PeltaTo.Auth();

        /// <summary>
        /// Checked before and after each exchange. Setting it makes the running method return
        /// fatal_error at its next check, even when the exchange just succeeded.
        /// </summary>
        private bool _stop = false;
        /// <summary>
        /// With _updatePeriod this limits UpdateData to one current read per second.
        /// </summary>
        private DateTime _lastCurrentTime = DateTime.Now;
        private TimeSpan _updatePeriod = new TimeSpan(0, 0, 0, 1, 0);

        //Процесс поверки
        private PeltaTo.Current[] _currentRecs = null;
        /// <summary>
        /// Supplies the test points (Currents, Impulses, Discharges), receives IOut values and the
        /// copied records, and judges the result.
        /// </summary>
        private ResultAnalizer _analizer = null;
        private DateTime _datetime4Write = new DateTime();
        private int _timeCorrection = 0;
        //Подключение
        private ConnectionParams.ProtoType _protoType = ConnectionParams.ProtoType._modbusascii;
        /// <summary>
        /// Timeout and attempt count passed to every protocol call. WriteServiceCmd raises the
        /// timeout and cuts the count for slow commands.
        /// </summary>
        private int _repeatTout = 3000;
        private int _repeatCnt = 7;
        private byte _netAddr = IkarusClass.DEFAULT_NET_ADDR;
        //Доступ к устройству
        private Sks6Class _sks6 = null;
        /// <summary>
        /// Shows the message boxes, checks the firmware version and provides RCorrection.
        /// </summary>
        private Form_Main _formMain = null;

        /// <summary>
        /// The analyzer is created before _currentRecs because that array is sized from
        /// _analizer.Currents.Length; a Currents array of 5 values gives five empty records.
        /// </summary>
        public IkarusClass(TransmitNamespace.TransmitChanel transmitChanel, Form_Main formMain, Sks6Class sks6)
        {
            this._transmitChanel = transmitChanel;
            this._sks6 = sks6;
            this._analizer = new ResultAnalizer();
            //Окружение
            this._formMain = formMain;
            //Ошибки
            this._extErrors.Add((int)ModbusExtError.readonly_modbus, "Параметр доступен только на чтение");
            this._extErrors.Add((int)ModbusExtError.access_denied_modbus, "Доступ запрещен");
            this._extErrors.Add((int)ModbusExtError.toomanyregs_denied_modbus, "Запрошено слишком много регистров");
            //Протокол
            if (this._isrtu)
            {
                // Runs only when _isrtu is true; otherwise requests use ASCII framing.
                this._protoType = TransmitNamespace.ConnectionParams.ProtoType._modbusrtu;
            }
            //Текущие
            this._currentRecs = new PeltaTo.Current[this._analizer.Currents.Length];
            for (int i = 0; i < this._currentRecs.Length; i++)
            {
                this._currentRecs[i] = new PeltaTo.Current();
            }
        }
        // КОНФИГУРАЦИЯ если что - начало
        internal delegate object GetNumericValueDelegate(string title, string strname, CommonNamespace.FormEditNumericValue.valuetype type, object val, object minval, object maxval, bool allownegative);
        /// <summary>
        /// PoverkaProcess_DO calls this to ask the operator for a measured voltage. A null result
        /// is treated as a cancel and ends that stage with fatal_error.
        /// </summary>
        internal GetNumericValueDelegate callGetNumericValue = null;

        /// <summary>
        /// Binds the C runtime's time(), which returns seconds since 1970-01-01 UTC. Passing 0 as
        /// the pointer asks only for the return value. WriteAuthorization uses it as the
        /// authorization timestamp.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("MSVCRT.DLL", SetLastError = true)]
        static extern UInt32 time(UInt32 dest);
        // КОНФИГУРАЦИЯ если что - конец
        public PeltaTo.DeviceVersion Version
        {
            get { return this._version; }
        }
        public ResultAnalizer Analizer
        {
            get { return this._analizer; }
            set { this._analizer = value; }
        }
        /// <summary>
        /// Can be set from another thread to cancel a running session at its next check.
        /// </summary>
        public bool Stop
        {
            get { return this._stop; }
            set { _stop = value; }
        }
        public State ConnectionState
        {
            get { return this._state; }
        }
        public int TimeCorrection
        {
            get { return this._timeCorrection; }
            set { this._timeCorrection = value; }
        }
        public System.DateTime DateTime4Write
        {
            get { return this._datetime4Write; }
            set { this._datetime4Write = value; }
        }
        /// <summary>
        /// Changes only the state flag and raises callOnConnected; it does not touch the transmit
        /// channel.
        /// </summary>
        public void SetDisconnected()
        {
            _state = State.disconnected;
            if (callOnConnected != null)
            {
                callOnConnected();
            }
        }

        /// <summary>
        /// Builds the text for a Modbus error code. Standard exception codes map to fixed messages
        /// and 0 maps to an empty string. Any other code is looked up in extErrors; if none
        /// matches, the code is printed in the generic text. Example: 0x81 finds the access-denied
        /// entry, while 0x90 gives the generic message with code 144.
        /// </summary>
        private string MakeStrProtocolError(byte errorcode, ProtocolNamespace.ModbusExtendErrors extErrors)
        {
            string ret = "";
            switch (errorcode)
            {
                case ProtocolNamespace.ModbusProtocol.illegal_function:
                    ret = "Недопустимая функция ModBus!";
                    break;
                case ProtocolNamespace.ModbusProtocol.illegal_data_address:
                    ret = "Недопустимый адрес в запросе!";
                    break;
                case ProtocolNamespace.ModbusProtocol.illegal_data_value:
                    ret = "Недопустимые значения в поле данных запроса!";
                    break;
                case ProtocolNamespace.ModbusProtocol.slave_device_failure:
                    ret = "Устройство не может выполнить операцию!";
                    break;
                case ProtocolNamespace.ModbusProtocol.acknowledge:
                    ret = "Устройство уведомило о том, что запрос обработан, но выполнение займет длительное время!";
                    break;
                case ProtocolNamespace.ModbusProtocol.slave_device_busy:
                    ret = "Запрос не может быть обработан сейчас, повторите запрос позднее!";
                    break;
                case ProtocolNamespace.ModbusProtocol.memory_parity_error:
                    ret = "Обнаружена ошибка четности при чтении памяти!";
                    break;
                case ProtocolNamespace.ModbusProtocol.gateway_path_anavalible:
                    ret = "Gateway path anavalible!";
                    break;
                case ProtocolNamespace.ModbusProtocol.gateway_target_device_failure_to_responde:
                    ret = "Gateway target device failure to responde!";
                    break;
                case 0:
                    break;
                default:
                    // Linear search; the first entry whose code matches wins.
                    for (int i = 0; i < extErrors.Count; i++)
                    {
                        if (extErrors.GetCode(i) == errorcode)
                        {
                            ret = extErrors.GetStr(i);
                            break;
                        }
                    }
                    if (ret == "")
                    {
                        ret = string.Format("Устройство вернуло необрабатываемый код ошибки (код {0})!", errorcode);
                    }
                    break;
            }
            return ret;
        }
        #region Работа
        #region Команды
        /// <summary>
        /// Stores a command for the work loop; a later call before it is consumed replaces it.
        /// </summary>
        public void SetCmd(WorkCmd cmd)
        {
            lock (_syncobj)
            {
                _cmd = cmd;
            }
        }

        public WorkCmd GetCmd()
        {
            WorkCmd ret;
            lock (_syncobj)
            {
                ret = _cmd;
            }
            return ret;
        }
        /// <summary>
        /// Reads and clears under one lock, so each command is taken at most once even if SetCmd
        /// runs concurrently.
        /// </summary>
        public WorkCmd GetCmd_Reset()
        {
            WorkCmd ret;
            lock (_syncobj)
            {
                ret = _cmd;
                _cmd = WorkCmd.size;
            };
            return ret;
        }
        #endregion
        /// <summary>
        /// Each pass consumes the pending command, runs UpdateData and returns its error, or
        /// no_error.
        /// </summary>
        public CommunicationsNamespace.TypeError WorkLoop()
        {
            WorkCmd cmd = GetCmd_Reset();
            CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.fatal_error;
            //Текущие
            if ((err = UpdateData()) != CommunicationsNamespace.TypeError.no_error)
            {
                return err;
            }
            return CommunicationsNamespace.TypeError.no_error;
        }
        /// <summary>
        /// Reads current values at most once per _updatePeriod. With the last read at 10:00:00.000,
        /// a call at 10:00:00.700 returns no_error without I/O, and a call at 10:00:01.000 reads.
        /// The timestamp moves before the read, so a failed read is not retried until the next
        /// period.
        /// </summary>
        public CommunicationsNamespace.TypeError UpdateData()
        {
            DateTime t_now = DateTime.Now;
            CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
            //Текущие
            if ((t_now - this._lastCurrentTime) >= this._updatePeriod)
            {
                this._lastCurrentTime = t_now;
                if ((err = ReadCurrentEx(false)) != CommunicationsNamespace.TypeError.no_error)
                {
                    return err;
                }
            }
            return err;
        }
        /// <summary>
        /// size serves as the "no command" value for _cmd.
        /// </summary>
        public enum WorkCmd
        {
            update,
            size
        }
        #endregion
        #region Версия прибора
        /// <summary>
        /// Reads the version block into _version. A short decode is only logged, and the method
        /// still returns no_error. A device type other than IKARUSPLUS shows a warning and returns
        /// fatal_error without raising callOnReadVersionInfo.
        /// </summary>
        public CommunicationsNamespace.TypeError ReadVersion()
        {
            byte errcode = 0;
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            byte[] buf;
            buf = new byte[this._version.Size];
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            //Читаем буфер
            this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Чтение информации о приборе...");
            // Register count is the block's byte size divided by MODBUS_BYTE_IN_REG, and the reply
            // lands in a buffer of exactly that size.
            if ((ret = ProtocolNamespace.ModbusProtocol.ReadModbus_03_04(this._transmitChanel._worker._transmitProtocol, this._protoType, this._repeatTout, this._repeatCnt, this._transmitChanel._worker._buf, this._netAddr, ProtocolNamespace.ModbusProtocol.FUNCTION_03, ADDR_VERSION, (ushort)(this._version.Size / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, ref errcode, this._extErrors)) == TypeError.no_error)
            {
                if (this._version.FromBuffer(buf, 0, this._transmitChanel) == this._version.Size)
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
                    if (this._version._DeviceType != (ushort)DeviceVersion.tDevices.IKARUSPLUS)
                    {
                        this._formMain.MyMessageBox("Подключенное устройство не является устройством заданного типа!", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return TypeError.fatal_error;
                    }
                    if (callOnReadVersionInfo != null)
                    {
                        callOnReadVersionInfo();
                    }
                }
                else
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при чтении версии ({0} - ted length)", this._version.GetType()));
                }
            }
            else if (ret == TypeError.fatal_error)
            {
                this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            // A stop that arrives during the exchange still turns the result into fatal_error.
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            return ret;
        }
        #endregion
        #region Калибровки
        /// <summary>
        /// Same read pattern as ReadVersion, for the calibration block at ADDR_KALIBR into _kalibr,
        /// with no device-type check.
        /// </summary>
        public CommunicationsNamespace.TypeError ReadKalibr()
        {
            byte errcode = 0;
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            byte[] buf;
            buf = new byte[this._kalibr.Size];
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            //Читаем буфер
            this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Чтение калибровок...");
            if ((ret = ProtocolNamespace.ModbusProtocol.ReadModbus_03_04(this._transmitChanel._worker._transmitProtocol, this._protoType, this._repeatTout, this._repeatCnt, this._transmitChanel._worker._buf, this._netAddr, ProtocolNamespace.ModbusProtocol.FUNCTION_03, ADDR_KALIBR, (ushort)(this._kalibr.Size / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, ref errcode, this._extErrors)) == TypeError.no_error)
            {
                if (this._kalibr.FromBuffer(buf, 0, this._transmitChanel) == this._kalibr.Size)
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
                }
                else
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при чтении калибровок ({0} - ted length)", this._kalibr.GetType()));
                }
            }
            else if (ret == TypeError.fatal_error)
            {
                this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            return ret;
        }
        #endregion
        #region Служебные команды
        /// <summary>
        /// Serializes cmd and writes it to ADDR_SERVICE_CMD. When fakeauth is set, a cleared
        /// authorization is written first, and a failure there returns before the command is sent.
        /// The errcode argument is updated only when the command write itself fails. A
        /// serialization length mismatch is logged, but the write still goes ahead.
        /// </summary>
        public CommunicationsNamespace.TypeError WriteServiceCmd(PeltaTo.ServiceCmd cmd, bool fakeauth, ref byte errcode)
        {
            byte errorcode = 0;
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            byte[] buf = new byte[cmd.Size];
            int repeatTout = this._repeatTout;
            int repeatCnt = this._repeatCnt;

            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            //Формируем буфер
            if (cmd.ToBuffer(buf, 0, this._transmitChanel) != cmd.Size)
            {
                this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при подготовке служебной команды ({0} - unexpected length)", cmd.GetType()));
            }
            //Фейковая авторизация
            if (fakeauth)
            {
                if ((ret = this.FakeAuthorization()) != TypeError.no_error)
                {
                    return ret;
                }
            }
            switch (cmd.Cmd)
            {
                // These commands get a timeout of at least 20000 ms and at most 2 attempts. With
                // the defaults, 3000 ms × 7 becomes 20000 ms × 2; a timeout above 20000 ms is
                // kept.
                case (ushort)PeltaTo.ServiceCmd.Type.poverka_start_cmd:
                case (ushort)PeltaTo.ServiceCmd.Type.poverka_end_cmd:
                case (ushort)PeltaTo.ServiceCmd.Type.set_datetime_service_cmd:
                case (ushort)PeltaTo.ServiceCmd.Type.reset_archive_cmd:
                case (ushort)PeltaTo.ServiceCmd.Type.total_erase_archive_service_cmd:
                    if (repeatTout < 20000)
                    {
                        repeatTout = 20000;
                    }
                    if (repeatCnt > 2)
                    {
                        repeatCnt = 2;
                    }
                    break;
                default:
                    break;
            }
            //Записываем буфер
            this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Запись служебной команды...");
            if ((ret = ProtocolNamespace.ModbusProtocol.WriteModbus_10(this._transmitChanel._worker._transmitProtocol, this._protoType, repeatTout, repeatCnt, this._transmitChanel._worker._buf, this._netAddr, ProtocolNamespace.ModbusProtocol.FUNCTION_10, ADDR_SERVICE_CMD, (ushort)(cmd.Size / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, 0, ref errorcode, this._extErrors)) == TypeError.no_error)
            {
                this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
            }
            else
            {
                // Passes the device's exception code out so the caller can build the message with
                // MakeStrProtocolError.
                errcode = errorcode;
                return ret;
            }
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            return ret;
        }
        #endregion
        #region Текущие перем.
        /// <summary>
        /// Reads into the shared _current and, on success, hands it to callOnUpdateCurrentRecord;
        /// on error the callback is skipped.
        /// </summary>
        public CommunicationsNamespace.TypeError ReadCurrentEx(bool enableStatusMessage)
        {
            CommunicationsNamespace.TypeError err = TypeError.fatal_error;
            //Чтение
            if ((err = this.ReadCurrent(this._current, enableStatusMessage)) != TypeError.no_error)
            {
                return err;
            }
            //Вызов
            if (callOnUpdateCurrentRecord != null)
            {
                callOnUpdateCurrentRecord(this._current);
            }
            return TypeError.no_error;
        }
        /// <summary>
        /// Reads the current-value block into the caller's record. When enableStatusMessage is
        /// false, progress lines are suppressed, but length errors and the fatal_error message box
        /// still appear.
        /// </summary>
        public CommunicationsNamespace.TypeError ReadCurrent(PeltaTo.Current record, bool enableStatusMessage)
        {
            byte errcode = 0;
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            byte[] buf;
            buf = new byte[record.Size];
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            //Читаем буфер
            if (enableStatusMessage)
            {
                this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Чтение текущих...");
            }
            if ((ret = ProtocolNamespace.ModbusProtocol.ReadModbus_03_04(this._transmitChanel._worker._transmitProtocol, this._protoType, this._repeatTout, this._repeatCnt, this._transmitChanel._worker._buf, this._netAddr, ProtocolNamespace.ModbusProtocol.FUNCTION_03, ADDR_CURRENT, (ushort)(record.Size / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, ref errcode, this._extErrors)) == TypeError.no_error)
            {
                if (record.FromBuffer(buf, 0, this._transmitChanel) == record.Size)
                {
                    if (enableStatusMessage)
                    {
                        this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
                    }
                }
                else
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при чтении текущих ({0} - ted length)", record.GetType()));
                }
            }
            else if (ret == TypeError.fatal_error)
            {
                this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            return ret;
        }
        #endregion
        #region Поверка
        #region Токовый выход и Импульсные входа
        /// <summary>
        /// Steps through _analizer.Currents. For each value it sets the reference current and, for
        /// the last Impulses.Length steps, the pulse counts. It takes a baseline reading, starts
        /// the pulses, waits and reads again into _currentRecs[i], then keeps only the _vintegral
        /// differences. The start command is sent once, on the first step. Any failure or stop
        /// returns at once and leaves later records untouched.
        /// </summary>
        public CommunicationsNamespace.TypeError PoverkaProcess_IF()
        {
            int i, j;
            // Both are 10, so every step waits 10 seconds.
            int imin = 10;// минимальное время измерения
            int imax = 10;// максимальное время измерения
            int ia;
            //Текущие
            PeltaTo.Current record_current0 = new PeltaTo.Current();
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            //
            byte errcode = 0;
            //Время
            PeltaTo.ServiceCmd service_cmd = new PeltaTo.ServiceCmd();
            System.DateTime datetime_now1 = DateTime.Now;
            //Команда сброса счетчиков
            service_cmd.Clear();
            service_cmd.Cmd = (ushort)PeltaTo.ServiceCmd.Type.poverka_start_cmd;
            service_cmd.Chrono.FromDateTime(datetime_now1);

            if (this._stop)
            {
                return TypeError.fatal_error;
            }

            //Цикл
            for (i = 0; i < this._analizer.Currents.Length; i++)
            {
                if (this._stop)
                {
                    return TypeError.fatal_error;
                }
                // Index of the first step that also uses pulses. With 5 currents and 2 impulse
                // counts, ia = 3, so steps 3 and 4 use Impulses[0] and Impulses[1].
                ia = this._analizer.Currents.Length - this._analizer.Impulses.Length;
                //Установка тока
                if (!this._sks6.SetMeraI(this._analizer.Currents[i]))
                {
                    return TypeError.fatal_error;
                }
                if (this._stop)
                {
                    return TypeError.fatal_error;
                }
                if (i >= ia)
                {
                    //Входа
                    for (j = 0; j < 2; j++)
                    {
                        // Both pulse inputs, 0 and 1, get the same count for the step.
                        if (!this._sks6.SetImpulse((byte)j, (ushort)this._analizer.Impulses[i - ia], 204.8f, 409.6f))
                        {
                            return TypeError.fatal_error;
                        }
                    }
                }
                // The start command is written only before the first baseline read, with fake
                // authorization and the timestamp taken before the loop.
                if (i == 0)
                {
                    //Сброс счетчиков
                    if ((ret = this.WriteServiceCmd(service_cmd, true, ref errcode)) != TypeError.no_error)
                    {
                        if(ret ==TypeError.fatal_error)
                        {
                            this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        return ret;
                    }
                }
                //Чтение α0 и D0
                if ((ret = this.ReadCurrent(record_current0, true)) != TypeError.no_error)
                {
                    return ret;
                }
                // record_current0 now holds this step's baseline. It is read after the current is
                // set and before the pulses start, so the difference taken later covers only this
                // step's measuring window.
                if (this._stop)
                {
                    return TypeError.fatal_error;
                }
                //Пуск
                if (i >= ia)
                {
                    // Pulses start only after the baseline read, so they are counted inside this
                    // step's window.
                    if (!this._sks6.PuskImpulse())
                    {
                        return TypeError.fatal_error;
                    }
                }
                if (this._stop)
                {
                    return TypeError.fatal_error;
                }
                //Время подачи токового сигнала
                int t = (i < ia) ? imin : Math.Max(imin, imax);
                for (j = 0; j < t; j++)
                {
                    if (this._stop)
                    {
                        return TypeError.fatal_error;
                    }
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ожидание измерения тока {0} мА {1}({2} сек...)", FloatFormatter.Set(this._analizer.Currents[i]), (i < ia) ? "" : ", счета импульсов ", t - j));
                    // Waiting one second per pass lets _stop be noticed within about a second, and
                    // the log shows the seconds left.
                    Thread.Sleep(1000);
                }
                //Чтение α1 и D1
                if ((ret = this.ReadCurrent(this._currentRecs[i], true)) != TypeError.no_error)
                {
                    return ret;
                }
                // Turns the end reading into a per-window amount. For example, a baseline of 120.5
                // and an end value of 130.0 store 9.5.
                for (j = 0; j < this._currentRecs[i]._vintegral.Length; j++)
                {
                    this._currentRecs[i]._vintegral[j] = this._currentRecs[i]._vintegral[j] - record_current0._vintegral[j];
                }
            }
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            // Holds the last ReadCurrent result. If Currents is empty the loop never runs, and the
            // initial fatal_error is returned.
            return ret;
        }
        #endregion
        #region Дискретный выход
        /// <summary>
        /// For each entry of _analizer.IOut, sends poverka_start with FVal set to the matching
        /// Discharges value. After half a second it asks the operator for the output voltage and
        /// stores the converted value in IOut[i]. The same command object is reused, so only FVal
        /// changes and the timestamp stays the one taken before the loop. An empty IOut returns the
        /// initial fatal_error.
        /// </summary>
        public CommunicationsNamespace.TypeError PoverkaProcess_DO()
        {
            int i;
            byte errcode = 0;
            object val = null;
            //
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            //Время
            PeltaTo.ServiceCmd service_cmd = new PeltaTo.ServiceCmd();
            System.DateTime datetime_now1 = DateTime.Now;
            service_cmd.Clear();
            service_cmd.Cmd = (ushort)PeltaTo.ServiceCmd.Type.poverka_start_cmd;
            service_cmd.Chrono.FromDateTime(datetime_now1);
            //Комнда на расход

            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            for (i = 0; i < this._analizer.IOut.Length; i++)
            {
                service_cmd.FVal = this._analizer.Discharges[i];
                if ((ret = this.WriteServiceCmd(service_cmd, true, ref errcode)) != TypeError.no_error)
                {
                    if (ret == TypeError.fatal_error)
                    {
                        this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return ret;
                }
                // Gives the device half a second after the command before the operator measures.
                Thread.Sleep(500);

                // The lower bound is 0 for 0–20 mA output types and 0.19 otherwise; the upper
                // bound is 2.85. Through the REtalon formula with RCorrection 0, these become 0,
                // 2.0 and 30.0.
                if ((val = callGetNumericValue("Введите измеренное значение напряжения", string.Format("Вых.напр. при расходе {0}(м3/ч), В", this._analizer.Discharges[i]), FormEditNumericValue.valuetype.Float, 0f, (this._version.TypeIOut == DeviceVersion.tIOutType._0_20mA_IOut) ? (0f) : (0.19f), 2.85f, false)) == null)
                {
                    return TypeError.fatal_error;
                }
                // The delegate returns an object for valuetype.Float, and the unboxing cast
                // expects a boxed float. Example: 0.95 V with RCorrection 0 gives 0.95 / 95 × 1000
                // = 10.
                this._analizer.IOut[i] = (((float)val / ((REtalon + this._formMain.Conditions.RCorrection))) * 1000f);

                if (this._stop)
                {
                    return TypeError.fatal_error;
                }
            }
            if (this._stop)
            {
                return TypeError.fatal_error;
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// Full session. It reads the version, calibration and current values, checks the firmware,
        /// gets the operator's confirmation and prompts for the access button. It then runs the
        /// current and pulse stage and, when the device has an output, the DO stage. Finally it
        /// sends the end command, analyzes the records and runs FinalOperation when the analysis
        /// passes. Failure paths raise callOnPoverkaFinished(false).
        /// </summary>
        public CommunicationsNamespace.TypeError GetConnect(bool enableErrorMsg)
        {
            byte errcode = 0;
            bool doesit_hasiout = false;
            string s = "";
            CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.fatal_error;
            //Служебные команды
            PeltaTo.ServiceCmd service_cmd = new PeltaTo.ServiceCmd();

            // The state is cleared first, so a session that fails before the confirmation never
            // reports connected.
            this._state = State.disconnected;

            if ((err = this.ReadVersion()) != CommunicationsNamespace.TypeError.no_error)
            {
                // A timeout raises the finished callback only when enableErrorMsg is set, so
                // silent connection probes can fail without ending a session.
                if (err == CommunicationsNamespace.TypeError.timeout_error)
                {
                    if (enableErrorMsg)
                    {
                        if (this.callOnPoverkaFinished != null)
                        {
                            callOnPoverkaFinished(false);
                        }
                    }
                    return err;
                }
                else
                {
                    if (this.callOnPoverkaFinished != null)
                    {
                        callOnPoverkaFinished(false);
                        return err;
                    }
                }
            }
            if ((err = this.ReadKalibr()) != CommunicationsNamespace.TypeError.no_error)
            {
                if (this.callOnPoverkaFinished != null)
                {
                    callOnPoverkaFinished(false);
                    return err;
                }
            }
            if ((err = this.ReadCurrent(this._current, false)) != CommunicationsNamespace.TypeError.no_error)  //читает текущие для того, чтобы проверить "Выключен ли доступ (если нет, то после авторизации вернуть) 
            {
                if (this.callOnPoverkaFinished != null)
                {
                    callOnPoverkaFinished(false);
                    return err;
                }
            }
            // Firmware acceptance is decided by the main form. The message shows the full name
            // without the second checksum, plus the internal software version.
            if (!this._formMain.CheckDeviceVersionValidity(this._version))
            {
                s = string.Format("Недопустимая версия встроенного ПО прибора {0} {1}!", MakeStr_FullNameWithoutNoMeanCrc(this._version), MakeStr_SoftwareVersionInt(this._version));
                this._formMain.MyMessageBox(s, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                if (this.callOnPoverkaFinished != null)
                {
                    callOnPoverkaFinished(false);
                    return TypeError.fatal_error;
                }
            }
            s = string.Format("Подключен прибор {0}. Выполнить поверку?", MakeStr_FullNameWithoutNoMeanCrc(this._version));
            // Any answer other than Yes counts as a refusal.
            if (this._formMain.MyMessageBox(s, "Информация", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                if (this.callOnPoverkaFinished != null)
                {
                    callOnPoverkaFinished(false);
                    return TypeError.fatal_error;
                }
            }
            //Долгий механический доступ
            if (!Bits.GET_BIT(this._current._errors, (int)Current.tHRDErr.access_enable_hrderr))
            {
                // Shown only when the access_enable_hrderr bit in the errors word read above is
                // clear. OK continues the run whatever the device state.
                this._formMain.MyMessageBox("Нажмите и удерживайте не менее 1 сек. кнопку Доступ в приборе, затем нажмите ОК в этом сообщении!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Question);
            }

            // Marked connected before the long measurement stages; each stage failure sets it
            // back.
            this._state = State.connected;
            // The DO stage runs only when DoesItHave_IOut reports a non-zero value for this
            // version.
            doesit_hasiout = DeviceVersion.DoesItHave_IOut(this._version) != 0;
            DeviceVersion.DoesItHave_Archive(this._version);

            //Поверка
            if ((err = this.PoverkaProcess_IF()) != CommunicationsNamespace.TypeError.no_error)
            {
                this._state = State.disconnected;
                if (this.callOnPoverkaFinished != null)
                {
                    callOnPoverkaFinished(false);
                    return TypeError.fatal_error;
                }
            }
            if (doesit_hasiout)
            {
                if ((err = this.PoverkaProcess_DO()) != CommunicationsNamespace.TypeError.no_error)
                {
                    this._state = State.disconnected;
                    if (this.callOnPoverkaFinished != null)
                    {
                        callOnPoverkaFinished(false);
                        return TypeError.fatal_error;
                    }
                }
            }
            // The end command gets a fresh timestamp and is sent only if the measurement stages
            // ended with no_error.
            service_cmd.Clear();
            service_cmd.Cmd = (ushort)ServiceCmd.Type.poverka_end_cmd;
            service_cmd.Chrono.FromDateTime(DateTime.Now);
            //Перезапуск приборов
            if (err == CommunicationsNamespace.TypeError.no_error)
            {
                if ((err = this.WriteServiceCmd(service_cmd, true, ref errcode)) != CommunicationsNamespace.TypeError.no_error)
                {
                    if (err == CommunicationsNamespace.TypeError.fatal_error)
                    {
                        this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    this._state = State.disconnected;
                    if (this.callOnPoverkaFinished != null)
                    {
                        callOnPoverkaFinished(false);
                    }
                    return err;
                }
                //Анализ
                this._analizer.CopyData(this._currentRecs);
                if (this._analizer.AnalizePoverka(this._version, this._kalibr))
                {
                    // The calibration lock and tune restore run only when every channel passed; if
                    // either fails, the run ends as failed.
                    if ((err = this.FinalOperation()) != CommunicationsNamespace.TypeError.no_error)
                    {
                        this._state = State.disconnected;
                        if (this.callOnPoverkaFinished != null)
                        {
                            callOnPoverkaFinished(false);
                        }
                        return err;
                    }
                }
                else
                {
                    // A failed analysis is only logged; the run still ends with the finished
                    // callback receiving true.
                    this._transmitChanel.AddMessage(ClassError.exception_error, 0, "Один или несколько каналов не прошли поверку!");
                }
            }
            // Both dates are set on every path that reaches here, including when no end command
            // was sent.
            this._analizer.PoverkaDate = System.DateTime.Now;
            this._analizer.Chrono = System.DateTime.Now;
            //Отключение от порта
            this._state = State.disconnected;
            if (this.callOnPoverkaFinished != null)
            {
                callOnPoverkaFinished(true);
            }
            return err;
        }
        #endregion
        #region Дополнительные операции
        /// <summary>
        /// Runs after a passed verification. If the calibration-enabled bit is set, it sends the
        /// disable command, waits 1.5 s and re-reads; if the bit is still set it warns but goes on.
        /// It then reads the tunes, sets the weights of the first two digital inputs to 0 and
        /// writes them back. WriteTunes sends only the windows that differ.
        /// </summary>
        private CommunicationsNamespace.TypeError FinalOperation()
        {
            byte errcode = 0;
            CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.fatal_error;
            //Настройки
            PeltaTo.Tunes tunes = new PeltaTo.Tunes();
            //Запрещаем калибровки
            if ((err = this.ReadCurrent(this._current, false)) != CommunicationsNamespace.TypeError.no_error)
            {
                return err;
            }
            if (Bits.GET_BIT(this._current._errors, (int)PeltaTo.Current.tHRDErr.kalibr_enable_hrderr))
            {
                PeltaTo.ServiceCmd cmd = new PeltaTo.ServiceCmd();
                cmd.Clear();
                cmd.Cmd = (ushort)PeltaTo.ServiceCmd.Type.disable_kalibr_service_cmd;
                cmd.Chrono.FromDateTime(DateTime.Now);
                if ((err = this.WriteServiceCmd(cmd, true, ref errcode)) != CommunicationsNamespace.TypeError.no_error)
                {
                    if (err == CommunicationsNamespace.TypeError.fatal_error)
                    {
                        this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return err;
                }
                // Gives the device time to apply the command before the bit is checked again.
                Thread.Sleep(1500);
                //Проверка                
                if ((err = this.ReadCurrent(this._current, false)) != CommunicationsNamespace.TypeError.no_error)
                {
                    return err;
                }
                if (Bits.GET_BIT(this._current._errors, (int)PeltaTo.Current.tHRDErr.kalibr_enable_hrderr))
                {
                    this._formMain.MyMessageBox("Неисправность: калибровки не были запрещены!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            //Возвращаем настройки
            if ((err = this.ReadTunes(tunes)) != CommunicationsNamespace.TypeError.no_error)
            {
                if (err == CommunicationsNamespace.TypeError.fatal_error)
                {
                    this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return err;
            }
            // Only these two fields change, so WriteTunes writes a window only if one of them
            // differs from the device's current value.
            tunes._diinputs[0]._weight = 0;
            tunes._diinputs[1]._weight = 0;
            if ((err = this.WriteTunes(tunes)) != CommunicationsNamespace.TypeError.no_error)
            {
                if (err == CommunicationsNamespace.TypeError.fatal_error)
                {
                    this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return err;
            }
            return err;
        }
        #endregion
        #region Различные операции
        /// <summary>
        /// Builds the model string from the two feature queries; results of 1 and 0 give "АДИ-1-0".
        /// </summary>
        public static string MakeStr_DeviceName(PeltaTo.DeviceVersion version)
        {
            return string.Format("{0}-{1}-{2}", "АДИ", DeviceVersion.DoesItHave_IOut(version), DeviceVersion.DoesItHave_Archive(version));
        }
        public static string MakeStr_Serial(PeltaTo.DeviceVersion version)
        {
            return MakeStr_Serial(version._SerialNumVar);
        }
        /// <summary>
        /// Zero-pads to six digits and inserts a dash after the second: 12345 becomes "012345" and
        /// then "01-2345". Longer serials keep all their digits: 1234567 gives "12-34567".
        /// </summary>
        public static string MakeStr_Serial(UInt32 serial)
        {
            string ret = string.Format("{0}", serial.ToString("D6"));
            ret = ret.Insert(2, "-");
            return ret;
        }
        /// <summary>
        /// High byte and low byte, each as two decimal digits: 0x010A gives "АВ 01.10".
        /// </summary>
        public static string MakeStr_HardwareVersion(PeltaTo.DeviceVersion version)
        {
            return string.Format("АВ {0}.{1}", ((version._HardwareVersion >> 8) & 0xFF).ToString("D2"), (version._HardwareVersion & 0xFF).ToString("D2"));
        }
        public static string MakeStr_SoftwareVersion(PeltaTo.DeviceVersion version)
        {
            return string.Format("ПВ {0}.{1}", ((version._SoftwareVersion >> 8) & 0xFF).ToString("D2"), (version._SoftwareVersion & 0xFF).ToString("D2"));
        }
        /// <summary>
        /// Uses _Software, the same field that chooses the tunes layout, with the same byte split
        /// as the other version strings.
        /// </summary>
        public static string MakeStr_SoftwareVersionInt(PeltaTo.DeviceVersion version)
        {
            return string.Format("ПО {0}.{1}", ((version._Software >> 8) & 0xFF).ToString("D2"), (version._Software & 0xFF).ToString("D2"));
        }
        /// <summary>
        /// Uppercase hex, at least four digits: 0xAB gives "00AB".
        /// </summary>
        public static string MakeStr_SoftwareMeanCheckSumm(PeltaTo.DeviceVersion version)
        {
            return string.Format("{0}", version._CrcPoMean.ToString("X4"));
        }
        public static string MakeStr_SoftwareNoMeanCheckSumm(PeltaTo.DeviceVersion version)
        {
            return string.Format("{0}", version._CrcPoNoMean.ToString("X4"));
        }
        /// <summary>
        /// Used in GetConnect's firmware-rejection and confirmation messages; it shows only the
        /// first checksum.
        /// </summary>
        public static string MakeStr_FullNameWithoutNoMeanCrc(PeltaTo.DeviceVersion version)
        {
            return string.Format("{0} №{1}, {2}, {3}, КСПО {4}",
                 MakeStr_DeviceName(version),
                 MakeStr_Serial(version),
                 MakeStr_HardwareVersion(version),
                 MakeStr_SoftwareVersion(version),
                 MakeStr_SoftwareMeanCheckSumm(version)
                );
        }
        /// <summary>
        /// Same as the name above, plus the second checksum after a dot.
        /// </summary>
        public static string MakeStr_FullNameWithNoMeanCrc(PeltaTo.DeviceVersion version)
        {
            return string.Format("{0} №{1}, {2}, {3}, КСПО {4}.{5}",
                MakeStr_DeviceName(version),
                MakeStr_Serial(version),
                MakeStr_HardwareVersion(version),
                MakeStr_SoftwareVersion(version),
                MakeStr_SoftwareMeanCheckSumm(version),
                MakeStr_SoftwareNoMeanCheckSumm(version)
                );
        }
        /// <summary>
        /// Same hex formatting, applied to the calibration checksum.
        /// </summary>
        public static string MakeStr_KalibrCheckSumm(PeltaTo.DeviceVersion version)
        {
            return string.Format("{0}", version._CrcKalibr.ToString("X4"));
        }
        #endregion

        #region Настройки
        /// <summary>
        /// Reads the tunes block using the size set by the firmware version and decodes it with
        /// that version. Unlike the other readers it does not check _stop. A short decode is only
        /// logged, and the method still returns no_error.
        /// </summary>
        public CommunicationsNamespace.TypeError ReadTunes(PeltaTo.Tunes tunes)
        {
            // Firmware below VERSION_0x0201 uses the shorter layout. WriteTunes picks the size
            // by the same rule, so both buffers line up.
            int size = (this._version._Software < DeviceVersion.VERSION_0x0201) ? tunes.Size_less0201 : tunes.Size_more0201;
            byte errcode = 0;
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            //
            byte[] buf;
            buf = new byte[size];
            this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Чтение настроек...");
            if ((ret = ProtocolNamespace.ModbusProtocol.ReadModbus_03_04(this._transmitChanel._worker._transmitProtocol, this._protoType, this._repeatTout, this._repeatCnt, this._transmitChanel._worker._buf, this._netAddr, ProtocolNamespace.ModbusProtocol.FUNCTION_03, ADDR_TUNES, (ushort)(size / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, ref errcode, this._extErrors)) == TypeError.no_error)
            {
                if (tunes.FromBuffer(buf, 0, this._transmitChanel, this._version._Software) == size)
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
                }
                else
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при чтении настроек ({0} - unexpected length)", tunes.GetType()));
                }
            }
            else if (ret == TypeError.fatal_error)
            {
                this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return ret;
        }

        /// <summary>
        /// Serializes the desired tunes, reads and serializes the device's current tunes, and
        /// compares each window of _tunesOffsets byte by byte. Only differing windows are written,
        /// and authorization runs once before the first write. If nothing differs, nothing is
        /// written and the method returns no_error. The first failing write stops the loop and
        /// returns its error.
        /// </summary>
        public CommunicationsNamespace.TypeError WriteTunes(PeltaTo.Tunes tunes)
        {
            int i;
            int msg = 0;
            int size = (this._version._Software < DeviceVersion.VERSION_0x0201) ? tunes.Size_less0201 : tunes.Size_more0201;
            byte errcode = 0;
            PeltaTo.Tunes tunes_read = new PeltaTo.Tunes();
            CommunicationsNamespace.TypeError ret = TypeError.no_error;
            byte[] buf, buf_read;
            buf = new byte[size];
            buf_read = new byte[size];
            bool isauth = false;
            if (tunes.ToBuffer(buf, 0, this._transmitChanel, this._version._Software) != size)
            {
                this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при подготовке настроек ({0} - unexpected length)", tunes.GetType()));
            }
            if ((ret = ReadTunes(tunes_read)) != TypeError.no_error)
            {
                return ret;
            }
            tunes_read.ToBuffer(buf_read, 0, this._transmitChanel, this._version._Software);
            for (i = 0; i < this._tunesOffsets.Length; i++)
            {
                //Смещение
                int offs = (this._tunesOffsets[i]._addr - ADDR_TUNES) * BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG;
                if (this._version._Software < DeviceVersion.VERSION_0x0201)
                {
                    if (this._tunesOffsets[i]._addr == 90)
                    {
                        continue;
                    }
                    if (this._tunesOffsets[i]._addr == 92)
                    {
                        continue;
                    }
                }
                if (!CommonNamespace.Common.IsArrayEquals(buf, offs, buf_read, offs, this._tunesOffsets[i]._size))
                {
                    //Авторизация
                    if (!isauth)
                    {
                        if ((ret = this.FakeAuthorization()) != TypeError.no_error)
                        {
                            return ret;
                        }
                        isauth = true;
                    }
                    if (msg == 0)
                    {
                        this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Запись настроек...");
                        msg++;
                    }
                    // Takes the window's bytes from the desired buffer at offs and writes them to
                    // the window's own start address.
                    if ((ret = ProtocolNamespace.ModbusProtocol.WriteModbus_10(this._transmitChanel._worker._transmitProtocol, this._protoType, this._repeatTout, this._repeatCnt, this._transmitChanel._worker._buf, this._netAddr, ProtocolNamespace.ModbusProtocol.FUNCTION_10, this._tunesOffsets[i]._addr, (ushort)(this._tunesOffsets[i]._size / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, (ushort)(offs), ref errcode, this._extErrors)) == TypeError.no_error)
                    {
                        this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
                    }
                    else
                    {
                        if (ret == TypeError.fatal_error)
                        {
                            this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        return ret;
                    }
                }
            }
            return ret;
        }
        #endregion
        #region Авторизация
        /// <summary>
        /// Reads the whole authorization block from ADDR_AUTH into _auth; the register count comes
        /// from the buffer length.
        /// </summary>
        public CommunicationsNamespace.TypeError ReadAuthorization()
        {
            byte errcode = 0;
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            byte[] buf;
            buf = new byte[this._auth.Size];
            this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Чтение авторизации...");
            if ((ret = ProtocolNamespace.ModbusProtocol.ReadModbus_03_04(this._transmitChanel._worker._transmitProtocol, this._protoType, this._repeatTout, this._repeatCnt, this._transmitChanel._worker._buf, this._netAddr, (byte)(ProtocolNamespace.ModbusProtocol.FUNCTION_03), (ushort)(ADDR_AUTH), (ushort)(buf.Length / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, ref errcode, this._extErrors)) == TypeError.no_error)
            {
                if (this._auth.FromBuffer(buf, 0, this._transmitChanel) == this._auth.Size)
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
                }
                else
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при чтении авторизации ({0} - ted length)", this._auth.GetType()));
                }
            }
            else if (ret == TypeError.fatal_error)
            {
                this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return ret;
        }

        /// <summary>
        /// Stamps _auth with the current time, serializes it and writes each window of
        /// _authOffsets. A serialization length mismatch is logged but the writes go ahead. The
        /// first failing write returns its error.
        /// </summary>
        public CommunicationsNamespace.TypeError WriteAuthorization()
        {
            int i;
            int msg = 0;
            byte errcode = 0;
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            byte[] buf;
            buf = new byte[this._auth.Size];
            PeltaTo.ServiceCmd service_cmd = new PeltaTo.ServiceCmd();
            //Подготовка авторизации
            this._auth._TimeStamp = time(0);
            if (this._auth.ToBuffer(buf, 0, this._transmitChanel) != this._auth.Size)
            {
                this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, string.Format("Ошибка при подготовке данных авторизации ({0} - unexpected length)", this._auth.GetType()));
            }
            //Запись авторизации
            for (i = 0; i < this._authOffsets.Length; i++)
            {
                if (msg == 0)
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Запись данных авторизации...");
                    msg++;
                }
                // The buffer offset (577 − 576) × MODBUS_BYTE_IN_REG makes the written bytes line
                // up with the window's register address.
                if ((ret = ProtocolNamespace.ModbusProtocol.WriteModbus_10(this._transmitChanel._worker._transmitProtocol, this._protoType, this._repeatTout, this._repeatCnt, this._transmitChanel._worker._buf, this._netAddr, (byte)(ProtocolNamespace.ModbusProtocol.FUNCTION_10), (ushort)(this._authOffsets[i]._addr), (ushort)(this._authOffsets[i]._size / BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), buf, (ushort)((this._authOffsets[i]._addr - ADDR_AUTH) * BaseValueNamespace.Consts.MODBUS_BYTE_IN_REG), ref errcode, this._extErrors)) == TypeError.no_error)
                {
                    this._transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Успешно...");
                }
                else
                {
                    if (ret == TypeError.fatal_error)
                    {
                        this._formMain.MyMessageBox(MakeStrProtocolError(errcode, this._extErrors), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return ret;
                }
            }
            return ret;
        }
        /// <summary>
        /// Reads the current authorization, passes its array to callAuthorizationRequest and writes
        /// _auth back with a new timestamp. A read failure means nothing is written.
        /// </summary>
        public CommunicationsNamespace.TypeError MakeAuthorization()
        {
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            if ((ret = this.ReadAuthorization()) != TypeError.no_error)
            {
                return ret;
            }
            if (callAuthorizationRequest != null)
            {
                callAuthorizationRequest(this._auth._Array, this._auth._Array.Length);
            }
            if ((ret = this.WriteAuthorization()) != TypeError.no_error)
            {
                return ret;
            }
            return ret;
        }
        /// <summary>
        /// Clears _auth and writes it. WriteServiceCmd and WriteTunes call this before commands and
        /// changes, and it replaces whatever _auth held before.
        /// </summary>
        public CommunicationsNamespace.TypeError FakeAuthorization()
        {
            CommunicationsNamespace.TypeError ret = TypeError.fatal_error;
            this._auth.Clear();
            if ((ret = this.WriteAuthorization()) != TypeError.no_error)
            {
                return ret;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Receives the authorization bytes and their count.
        /// </summary>
        public delegate bool OnAuthorizationRequest(byte[] buf, int len);
        internal delegate void OnConnected();
        /// <summary>
        /// fSuccess is true only when GetConnect reaches its normal end.
        /// </summary>
        internal delegate void OnPoverkaFinished(bool fSuccess);
        internal delegate void OnUpdateCurrentRecord(PeltaTo.Current rec);
    }
}
