/*
 * Drives one communication link to a peripheral, chosen by _params._type as a direct COM port, a
 * modem dialled over that COM port, or a TCP socket. Connect closes the previously opened link
 * first and then opens the new one. WriteData and ReadData pass bytes through whichever channel
 * the type selects, and modem links are dialled and hung up by running ModemScript command lists
 * through ExecuteScript. The public _stop flag is checked by the wait loops and passed by
 * reference into the lower read and modem calls, so setting it from another thread cuts a wait
 * short. Failures store a message in _strLastError, which GetStrLastError returns and clears.
 */
using System;
using CommonNamespace;
using CommunicationsNamespace;
using ProtocolNamespace;

namespace TransmitNamespace
{
    /// <summary>
    /// Класс объекта связи. Он осуществляет общения с периферийным устройством, 
    /// имея свойство соединения, общим для компьютера, представляющий каналом общения типа:
    /// Обычное соединение, модемное, пассивный Ethernет.
    /// Объект работает в двух потоках - это поток выполнения компьютера и
    /// поток измерения (принции транзакции).
    /// </summary>
    class TransmitChanelWorker
    {
        /// <summary>
        /// Параметры
        /// </summary>
        public ConnectionParams _params = null;                 // параметры соединения для запросов
        public bool _isConnected = false;

        public TransmitProtocol _transmitProtocol;              // протокол приема/передачи
        public Buffers _buf;                                    // буфер обмена с протоколом
        private ILogger _logger = null;                         // логгер

        /// <summary>
        /// Setting this true makes WriteData refuse to write, makes ReadData return fatal_error,
        /// and stops ExecuteScript before its next command.
        /// </summary>
        public bool _stop = false;



        /*Устройства связи*/
        private CommPortClass _commPort;                            // класс ассинхроннного обмена через СОМ-порт
        private SocketClass _socket;                                // класс синхронного обмена через TCP ethernet сокет
        private ModemInitter _modemInitter;                         // класс установщика соединения модема
        /// <summary>
        /// Set by Connect before each open attempt; it starts as direct COM, so the very first
        /// Connect begins by closing the COM port.
        /// </summary>
        private ConnectionParams.ChanelType _openType = ConnectionParams.ChanelType._directcom; // тип открытого соединения

        private string _strLastError = "";                          // строка последней ошибки



        //---------------------------------------------------------------------------------------------------------------//

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logger">логер</param>
        public TransmitChanelWorker(ILogger logger)
        {
            _logger = logger;

            _params = new ConnectionParams();

            _commPort = new CommPortClass();                        // асинхронный обмен (датчики, блоки и т.д.)
            _commPort.SetLogger(_logger);
            _socket = new SocketClass();                            // tcp ethernet сокет
            _socket.SetLogger(_logger);
            _modemInitter = new ModemInitter();
            _modemInitter.SetLogger(_logger);                       // модем
            // The modem initter is given the same CommPortClass, so modem commands travel over the
            // port that ConnectModem opens.
            _modemInitter.SetCommPortClass(_commPort);

            // The protocol receives this worker and reaches the link through it.
            _transmitProtocol = new TransmitProtocol(this);         // регистратор (пассивное опрос)
            _buf = new Buffers();
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Интерфейс сообщений об ошибках
        /// </summary>
        /// <returns></returns>
        public ILogger ILogger { get { return _logger; } }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Функция возвращает строку последней ошибки
        /// </summary>
        /// <returns></returns>
        internal string GetStrLastError()
        {
            // Reading clears the message, so a second call returns the success text until a new
            // error is stored.
            string ret = _strLastError == "" ? "Операция успешно завершена!" : _strLastError;
            _strLastError = "";
            return ret;
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Подключение объекта и открытие порта
        /// </summary>
        /// <returns></returns>
        public TypeError Connect()
        {
            TypeError error = TypeError.fatal_error;

            // Closing uses the type opened last, so changing the type before Connect still closes
            // the old link. A failed close aborts the connect with that error.
            if ((error = Disconnect()) != TypeError.no_error)
                return error;

            // Recorded before the open attempt, so even a failed open leads the next Disconnect to
            // close this kind of link.
            _openType = _params._type;
            switch (_params._type)
            {
                case ConnectionParams.ChanelType._directcom:
                    // Opens the port, then raises RTS, then DTR; each step runs only if the
                    // previous one succeeded, and the first failure's error and port message are
                    // kept.
                    if ((error = _commPort.OpenPort(_params._comname, _params._combaudRate, _params._comdataBits, _params._comparity, _params._comstopbits, _params._comhandshake)) != TypeError.no_error)
                        _strLastError = _commPort.GetStrLastError();
                    else if ((error = _commPort.SetRTS(true)) != TypeError.no_error)
                        _strLastError = _commPort.GetStrLastError();
                    else if ((error = _commPort.SetDTR(true)) != TypeError.no_error)
                        _strLastError = _commPort.GetStrLastError();
                    break;
                case ConnectionParams.ChanelType._modemcom:
                    // ConnectModem stores its own error text, so nothing more is recorded here.
                    if ((error = ConnectModem()) != TypeError.no_error)
                        break;
                    break;
                case ConnectionParams.ChanelType._ipnet:
                    if ((error = _socket.OpenSocket(_params._ipaddress, _params._ipport)) != TypeError.no_error)
                        _strLastError = _socket.GetStrLastError();

                    break;
                default:
                    _strLastError = "Неизвестный тип соединения!";
                    error = TypeError.fatal_error;
                    break;
            }
            // Any failure delays the return by one second, which spaces out callers that retry
            // Connect in a loop.
            if (error != TypeError.no_error)
                System.Threading.Thread.Sleep(1000);    // 1 секунда

            return error;
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Отключение устройства и закрытие порта
        /// </summary>
        /// <returns></returns>
        public TypeError Disconnect()
        {
            TypeError error = TypeError.fatal_error;

            // Chooses by _openType rather than _params._type.
            switch (_openType)
            {
                case ConnectionParams.ChanelType._directcom:
                    if ((error = _commPort.ClosePort()) != TypeError.no_error)
                        _strLastError = _commPort.GetStrLastError();
                    break;
                case ConnectionParams.ChanelType._modemcom:
                    // DisconnectModem checks the port and records its own error text.
                    if ((error = DisconnectModem()) != TypeError.no_error)
                        break;
                    break;
                case ConnectionParams.ChanelType._ipnet:
                    if ((error = _socket.CloseSocket()) != TypeError.no_error)
                        _strLastError = _socket.GetStrLastError();
                    break;
                default:
                    _strLastError = "Неизвестный тип соединения!";
                    error = TypeError.fatal_error;
                    break;
            }
            return error;
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Отдавать  данные во внешнюю данных
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public TypeError WriteData(byte[] buffer, int count)
        {
            // The channel is chosen by the current _params._type, not _openType, and direct and
            // modem links both write through the COM port. Exceptions are passed to
            // ExceptionEx.Informer and returned as fatal_error.
            TypeError error = TypeError.fatal_error;

            try
            {
                // A pending stop request rejects the write before any data goes out.
                if (_stop)
                    return TypeError.fatal_error;

                switch (_params._type)
                {
                    case ConnectionParams.ChanelType._directcom:
                    case ConnectionParams.ChanelType._modemcom:
                        if ((error = _commPort.WriteData(buffer, 0, count)) != TypeError.no_error)
                            _strLastError = _commPort.GetStrLastError();
                        break;
                    case ConnectionParams.ChanelType._ipnet:
                        if ((error = _socket.WriteData(buffer, 0, count)) != TypeError.no_error)
                            _strLastError = _socket.GetStrLastError();
                        break;
                    default:
                        _strLastError = "Неизвестный тип соединения!";
                        error = TypeError.fatal_error;
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionEx.Informer(ex.Message);
                _strLastError = ex.Message;
                error = TypeError.fatal_error;
            }
            return error;
        }
        //---------------------------------------------------------------------------------------------------------------//


        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Считывать данные с внешнего источника
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="nBytesRead"></param>
        /// <param name="msTimeout"></param>
        /// <returns></returns>
        public TypeError ReadData(byte[] buffer, int offset, ref int nBytesRead, int msTimeout)
        {
            // Reads into buffer from offset, giving each lower read a wait of at most 100 ms,
            // until a read returns anything other than a timeout, _stop is set, or msTimeout has
            // passed in total. For example, with msTimeout 50 each wait is shortened to 50. The
            // loop ends on the first read that does not time out, so nBytesRead is what that
            // single read delivered.
            int nBytesReadTmp = 0;													// промежуточное количество прочитанных байт
            int sleepTime = 100;

            TypeError error = TypeError.no_error;									// результат работатабельных функции
            DateTime startTime = DateTime.Now;										// время начала чтения
            TimeSpan realTime;
            bool isBreak = false;

            nBytesRead = 0;
            try
            {
                switch (_params._type)
                {
                    case ConnectionParams.ChanelType._directcom:
                    case ConnectionParams.ChanelType._modemcom:
                        // For COM-based links the port timeout is set to the whole msTimeout
                        // before polling starts.
                        SetCommTimeoutsEx(msTimeout);										// установка таймаута ответа
                        break;
                }

                if (sleepTime > msTimeout)											// лимитируем максимальное время ожидания
                    sleepTime = msTimeout;

                while (true)
                {
                    // With msTimeout zero or negative, the timeout check fires on the first pass
                    // and returns timeout_error without reading.
                    realTime = DateTime.Now - startTime;

                    if (_stop)
                    {                                            // если был принудительный выход
                        error = CommunicationsNamespace.TypeError.fatal_error;
                        break;
                    }
                    else if (realTime.TotalMilliseconds >= msTimeout)
                    {					// если вышел таймаут
                        error = CommunicationsNamespace.TypeError.timeout_error;
                        break;
                    }
                    else
                    {
                        switch (_params._type)
                        {
                            case ConnectionParams.ChanelType._directcom:
                            case ConnectionParams.ChanelType._modemcom:
                                // Free space is counted from offset to the end of buffer, and
                                // _stop goes by reference so the lower read can see a stop
                                // requested elsewhere.
                                if ((error = _commPort.ReadAnyData(buffer, offset + nBytesRead, buffer.Length - offset - nBytesRead, sleepTime, ref nBytesReadTmp, ref _stop)) != TypeError.no_error)
                                    _strLastError = _commPort.GetStrLastError();
                                break;
                            case ConnectionParams.ChanelType._ipnet:
                                if ((error = _socket.ReadAnyData(buffer, offset + nBytesRead, buffer.Length - offset - nBytesRead, sleepTime, ref nBytesReadTmp, ref _stop)) != TypeError.no_error)
                                    _strLastError = _socket.GetStrLastError();
                                break;
                            default:
                                isBreak = true;
                                _strLastError = "Неизвестный тип соединения!";
                                error = TypeError.fatal_error;
                                break;
                        }
                    }

                    if (isBreak)
                        break;

                    // A timeout from one read only means no data yet; any other result, success
                    // included, ends the loop.
                    if (error != CommunicationsNamespace.TypeError.timeout_error)
                        break;

                    // Sleep(0) gives up the rest of the time slice before polling again.
                    System.Threading.Thread.Sleep(0);
                }
                // Only on success are the bytes added to the count; every failure returns the
                // error with nBytesRead left at zero.
                if (error == TypeError.no_error)
                {
                    nBytesRead += nBytesReadTmp;
                }
                else
                {
                    return error;
                }
            }
            catch (Exception ex)
            {
                // Exceptions become fatal_error with their message stored.
                _strLastError = ex.Message;
                error = TypeError.fatal_error;
            }
            return error;
        }
        //---------------------------------------------------------------------------------------------------------------//


        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Выполнениекоманд скрипта
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        public TypeError ExecuteScript(ModemScript script)
        {
            // Runs the script's commands in order and returns the error value last assigned; Pause
            // and ClearRxBuf never assign it. The script stops before the next command when _stop
            // is set or a command has set mbBreak.
            bool mbBreak = false;
            int i;
            int j;
            int pause;

            int baudRate = _params._combaudRate;

            string strAnswer = "";

            // варианты возвратов в данной функции
            TypeError error = TypeError.no_error;


            for (i = 0; i < script._cmdArray.Count; i++)							// цикл по скрипту команд
            {
                if (_stop)
                {
                    mbBreak = true;
                    break;
                }

                ModemScriptCmd cmd = (ModemScriptCmd)script._cmdArray[i];

                switch (cmd._cmdType)
                {
                    case ModemScriptCmd.CmdType.FindModem:
                        // A FindModem failure is reported but ends the script only when the wait
                        // was stopped; otherwise later commands still run and may replace error.
                        if ((error = _modemInitter.FindModem(baudRate, ref _stop)) != TypeError.no_error)
                        {
                            if (error == TypeError.timeout_error)
                            {
                                if (_stop)
                                    mbBreak = true;
                                else
                                    _modemInitter.AddMessageInt(ClassError.modem_error, 2, "Модем не отвечает. Убедитесь в том, что он правильно подключен.");
                            }
                            else
                            {
                                _modemInitter.AddMessageInt(ClassError.modem_error, 1, _modemInitter.GetStrLastError());
                            }
                        }
                        break;
                    case ModemScriptCmd.CmdType.Pause:
                        // The pause runs in 100 ms steps so that _stop is checked between them:
                        // 250 gives 2 steps (200 ms), and anything under 100 is raised to one
                        // step.
                        pause = cmd._pause / 100;
                        if (pause == 0) pause++;
                        for (j = 0; j < pause; j++)                             // каждые 0.1 с. проверяем на любой внешний выход
                        {
                            if (_stop)
                            {
                                mbBreak = true;
                                break;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                        break;
                    case ModemScriptCmd.CmdType.SetBaudRate:
                        // Reframes the port to 8 data bits, no parity, one stop bit and no
                        // handshake at the command's baud rate; a failure ends the script.
                        if ((error = _commPort.SetFrameParams(cmd._baudRate, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, System.IO.Ports.Handshake.None)) != TypeError.no_error)
                        {
                            _modemInitter.AddMessageInt(ClassError.modem_error, 1, _commPort.GetStrLastError());
                            mbBreak = true;
                        }
                        break;
                    case ModemScriptCmd.CmdType.AtCmd:
                        // Up to two tries. A missing or wrong answer on the first try is retried
                        // silently; a second failure is reported, with a timeout reported as
                        // "modem not found", and ends the script. A send failure or a stop request
                        // ends it at once.
                        for (j = 0; j < 2; j++)
                        {                     // 2 попытки, иногда с первой модем не откликается
                            mbBreak = false;
                            if ((error = _modemInitter.SendModemCommand(cmd._atCmd)) != TypeError.no_error)
                            {
                                _modemInitter.AddMessageInt(ClassError.modem_error, 1, _modemInitter.GetStrLastError());
                                mbBreak = true;
                                break;
                            }
                            if ((error = _modemInitter.RecieveModemAnswerEx(cmd._atCmd, cmd._atCmdAns1, cmd._atCmdAns2, cmd._pause, ref _stop)) == TypeError.no_error)
                                break;
                            if (!_stop)
                            {
                                if (j > 0)
                                {
                                    if (error == TypeError.timeout_error)
                                    {
                                        _modemInitter.AddMessageInt(ClassError.modem_error, 2, "Модем не найден!");
                                    }
                                    else
                                    {
                                        _modemInitter.AddMessageInt(ClassError.modem_error, 1, _modemInitter.GetStrLastError());
                                    }
                                    mbBreak = true;
                                }
                            }
                            else
                            {
                                mbBreak = true;
                                break;
                            }
                        }
                        break;
                    case ModemScriptCmd.CmdType.ThreePlus:
                        // The escape sequence is sent as raw data; a send failure ends the script
                        // without a message.
                        if ((error = _modemInitter.SendData("+++")) != TypeError.no_error)
                        {
                            mbBreak = true;
                        }
                        break;
                    case ModemScriptCmd.CmdType.DialUp:
                        // Sends the dial command, then waits for the dial answer using the
                        // command's pause value as the wait. Any failure ends the script, with a
                        // message only when not stopped.
                        if ((error = _modemInitter.SendModemCommand(cmd._atCmd)) != TypeError.no_error)
                        {
                            _modemInitter.AddMessageInt(ClassError.modem_error, 1, _modemInitter.GetStrLastError());
                            mbBreak = true;
                        }
                        else if ((error = _modemInitter.RecieveModemAnswerDialUp(cmd._pause, ref _stop)) != TypeError.no_error)
                        {
                            if (!_stop)
                            {
                                if (error == TypeError.timeout_error)
                                {
                                    _modemInitter.AddMessageInt(ClassError.modem_error, 2, "Модем не отвечает. Убедитесь в том, что он правильно подключен.");
                                }
                                else
                                {
                                    _modemInitter.AddMessageInt(ClassError.modem_error, 1, _modemInitter.GetStrLastError());
                                }
                            }
                            mbBreak = true;
                        }
                        break;
                    case ModemScriptCmd.CmdType.ClearRxBuf:
                        strAnswer = "";
                        // Drains whatever the modem has already sent, with a wait of 100, and logs
                        // it as an info message with CR and LF removed; the read status is not
                        // used, so error is unchanged.
                        _modemInitter.RecieveModemAnswer(ref strAnswer, 100, ref _stop);
                        if (strAnswer != "")
                        {
                            strAnswer = strAnswer.Replace("\r", "");
                            strAnswer = strAnswer.Replace("\n", "");
                            _modemInitter.AddMessageInt(ClassError.infomessage_error, 0, "Answer  \"" + strAnswer + "\"");
                        }
                        break;
                }
                if (mbBreak)											// если была ошибка в выполнении предыдущей команды
                    break;												// выходим
            }
            return error;
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        public TypeError ConnectModem()
        {
            // Opens the COM port with the stored parameters, raises RTS and DTR, drains stale
            // modem output and then runs the dial script; the first failing step's error is
            // returned.
            int baudRate = _params._combaudRate;

            string strAnswer = "";

            // варианты возвратов в данной функции
            TypeError error = TypeError.no_error;

            ModemScript dialUpScript = new ModemScript();
            // dialUpScript starts from _modemInitter._zeroScript through CopyThisToParam, and the
            // dial command is appended after those commands.
            _modemInitter._zeroScript.CopyThisToParam(dialUpScript);
            // The dial command uses 120000 as its pause, which the DialUp case passes as the wait
            // for the answer. It also carries 9600 as its baud value, "ATDT" followed by the phone
            // number, and "CONNECT" as the expected answer.
            dialUpScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.DialUp, 120000, 9600, "ATDT" + _params._phonenumber, "CONNECT", "0"));

            if ((error = _commPort.OpenPort(_params._comname, _params._combaudRate, _params._comdataBits, _params._comparity,     // открытие внешнего СОМ-порта 
                _params._comstopbits, _params._comhandshake)) != TypeError.no_error)
            {
                _strLastError = _commPort.GetStrLastError();
                return error;
            }
            else if ((error = _commPort.SetRTS(true)) != TypeError.no_error)
            {
                _strLastError = _commPort.GetStrLastError();
                return error;
            }
            else if ((error = _commPort.SetDTR(true)) != TypeError.no_error)
            {
                _strLastError = _commPort.GetStrLastError();
                return error;
            }
            _modemInitter.RecieveModemAnswer(ref strAnswer, 100, ref _stop);                                             // чистим буфер ответов модема
            if ((error = ExecuteScript(dialUpScript)) != TypeError.no_error)                                              // выполняем осн. настройку модема
                return error;

            return error;
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        public TypeError DisconnectModem()
        {
            // Runs the disconnect script and closes the port only when the port is open; otherwise
            // it returns no_error. The script's result is overwritten by the close result, so only
            // a close failure is returned.
            TypeError error = TypeError.no_error;
            ModemScript script = _modemInitter._disconnectScript;
            if (_commPort.IsOpen())                                                             // если порт открыт
            {
                error = ExecuteScript(script);                                                  // выполняем отключение модема
                if ((error = _commPort.ClosePort()) != TypeError.no_error)                      // закрытие порта
                {

                    _strLastError = _commPort.GetStrLastError();
                }
            }
            return error;
        }
        //---------------------------------------------------------------------------------------------------------------//


        //---------------------------------------------------------------------------------------------------------------//
        public void SetCommTimeoutsEx(Int32 msTimeout)
        {
            // Applies to the COM port whatever the link type; ReadData calls it only for COM-based
            // links.
            _commPort.SetTimeoutsEx(msTimeout);
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        /// <summary>
        /// Функция устанавливает скорость связи.
        /// </summary>
        /// <param name="br">скорость</param>
        /// <returns></returns>
        public TypeError SetBaudRate(int br)
        {
            // Changes only the COM port's rate; the socket is not touched.
            return _commPort.SetBaudRate(br);
        }
        //---------------------------------------------------------------------------------------------------------------//
    }
}
