/*
 * Talks to a Hayes-style modem through a CommPortClass port. It writes AT commands, gathers
 * replies by polling the port in short slices, checks them against expected answers and probes a
 * list of baud rates to find the modem. SendModemCommand and SendData record the last command so
 * that RecieveModemAnswer can strip an echoed copy from the reply. RecieveModemAnswerEx,
 * RecieveModemAnswerDialUp and FindModem are built on that send and receive pair. Both byte
 * buffers, their lengths, the last command and the last error are shared instance state, so calls
 * must not overlap. SetCommPortClass must be called before any send or receive, and failures come
 * back as a TypeError with text kept for GetStrLastError.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Reflection;
using System.Text;
using CommonNamespace;
using CommunicationsNamespace;

namespace CommunicationsNamespace
{
    class ModemInitter
    {
    #region Members
    /// <summary>
    /// Size of both transfer buffers. A command of 1024 or more characters, once its carriage
    /// return is added, no longer fits in _wbuffer; the send methods catch that and report
    /// fatal_error.
    /// </summary>
    private const int bufferSize = 1024;
    public const string _OperationComplete = "Операция успешно завершена!";
    public const string _ModemUnexpectedAnswer = "Модем выдал неожиданный ответ \"{0}\" при выполнении команды \"{1}\"";
    public const string _ModemNotFound = "Модем не отвечает. Убедитесь в том, что он правильно подключен.";
    public const string _Command = "Command";
    public const string _Answer = "Answer";
    public const string _ModemTimeout = "Modem timeout";
    public const string _Connect = "CONNECT";
    /// <summary>
    /// _rlength counts the bytes gathered in _rbuffer during one RecieveModemAnswer call and is
    /// reset at its start. _wlength is the byte count of the text last written.
    /// </summary>
    int _rlength;
    int _wlength;
    byte[] _rbuffer = new byte[bufferSize];
    byte[] _wbuffer = new byte[bufferSize];
    /// <summary>
    /// _strLastError holds the text of the latest failure, with empty meaning none, until
    /// GetStrLastError reads and clears it. _lastCommand is the sent text without the added
    /// carriage return and is used to cut an echo from replies.
    /// </summary>
    string _strLastError;
    string _lastCommand;
    ILogger _logger;
    CommPortClass _commPortClass;
    /// <summary>
    /// Built by the constructor: _zeroScript prepares a modem and _disconnectScript drops a call;
    /// nothing in this class runs them.
    /// </summary>
    public ModemScript _zeroScript;
    public ModemScript _disconnectScript;
        #endregion
    #region Private
        #endregion
    #region Public
        // Constructor
        public ModemInitter()
        {
            _strLastError = "";
            _lastCommand = "";
            _zeroScript = new ModemScript();
            // ATZ resets the modem, ATE0 turns command echo off and ATV1 selects word result
            // codes, so later replies read OK rather than a digit.
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.FindModem, 3000, 9600, "", "", ""));
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATZ", "OK", "0"));
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATE0", "OK", "0"));
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATV1", "OK", "0"));

            _disconnectScript = new ModemScript();
            // The pauses surround the ThreePlus step because the Hayes escape to command mode
            // needs silent guard time before and after it. Received data is then cleared and ATH
            // hangs up.
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.Pause, 1200, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.ThreePlus, 3000, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.Pause, 1200, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.ClearRxBuf, 1200, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATH", "OK", "0"));
        }
        /*======================================================================
         * NAME    : GetStrLastError
         * PURPOSE : Получресультата последней операции
         * INPUTS  : -
         * RETURNS : Результат операции
         *---------------------------------------------------------------------*/
        internal string GetStrLastError()
        {
            // Read-and-clear: the first call after a failure returns its text, and any later call
            // returns the success message until a new failure is recorded.
            string ret = _strLastError != "" ? _strLastError : _OperationComplete;
            _strLastError = "";
            return ret;
        }
        internal void SetLogger(ILogger logger)
        {
            _logger = logger;
        }
        internal void SetCommPortClass(CommPortClass com)
        {
            _commPortClass = com;
        }
        /// <summary>
        /// Logs only when SetLogger has supplied a logger; otherwise the message is dropped.
        /// </summary>
        internal void AddMessageInt(ClassError _class, int code, string msg)
        {
            if (_logger != null)
            {
                _logger.AddMessage(_class, code, msg);
            }
        }
        internal void AddExceptionMessage(string method, string exception)
        {
            if (_logger != null)
            {
                _logger.AddMessage(ClassError.exception_error, 0, "Modem initter: " + exception);
            }
        }
        internal TypeError SendModemCommand(string cmd)
        {
            int i;
            TypeError ret = TypeError.no_error;

            // Stored before the carriage return is added, so that RecieveModemAnswer can match an
            // echoed command at the start of the reply.
            _lastCommand = cmd;
            cmd += '\r';

            string _cmd = cmd;
            _cmd = _cmd.Replace("\r", "");
            _cmd = _cmd.Replace("\n", "");

            // This runs before the try, so without a port object the call throws to the caller
            // instead of returning fatal_error.
            _commPortClass.AddMessageInt(ClassError.infomessage_error, 1, "Command \"" + _cmd + "\"");

            try
            {
                // Each character is narrowed to its low byte, so only single-byte text such as
                // ASCII goes out unchanged; for example, "AT" is sent as 41 54 0D.
                _wlength = cmd.Length;

                for (i = 0; i < _wlength; i++)
                {
                    _wbuffer[i] = (byte)cmd[i];
                }

                ret = _commPortClass.WriteData(_wbuffer, 0, _wlength);
            }
            catch (Exception E)
            {
                AddExceptionMessage(MethodBase.GetCurrentMethod().ToString(), E.Message);
                _strLastError = E.Message;
                ret = TypeError.fatal_error;
            }
            return ret;
        }
        internal TypeError RecieveModemAnswer(ref string ans, int msTimeout, ref bool stop)
        {
            int i = 0;
            // Each read waits at most 100 ms, or the whole timeout if that is shorter (msTimeout
            // 50 gives 50), so stop and the deadline are checked between slices.
            int TimeCheckSpan = 100;
            TypeError error = TypeError.no_error;
            DateTime timestart = DateTime.Now;

            _rlength = 0;

            try
            {
                if (TimeCheckSpan > msTimeout)
                {
                    TimeCheckSpan = msTimeout;
                }
                while (true)
                {
                    TimeSpan timeSpan = DateTime.Now - timestart;
                    if (stop)
                    {
                        error = TypeError.fatal_error;
                        return error;
                    }
                    if (timeSpan.TotalMilliseconds >= msTimeout)
                    {
                        // A reply still arriving at the deadline is returned as it stands.
                        if (_rlength > 0)
                            break;
                        error = TypeError.timeout_error;
                        return error;
                    }
                    // Reads into the free tail of _rbuffer after the bytes already gathered, and i
                    // receives the number of bytes read.
                    error = _commPortClass.ReadAnyData(_rbuffer, _rlength, _rbuffer.Length - _rlength, TimeCheckSpan, ref i, ref stop);
                    if (error == TypeError.no_error)
                    {
                        _rlength += i;
                        continue;
                    }
                    else
                        if (error == TypeError.timeout_error)
                        {
                            // Silence before any byte means the modem has not answered yet, so
                            // waiting goes on. Silence after some bytes is taken as the end of the
                            // reply.
                            if (_rlength == 0)
                            {
                                Thread.Sleep(0);
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                    // Any other port error is returned at once, and the bytes gathered so far are
                    // discarded.
                    return error;
                }
                // Decoded as ASCII. When echo is on, the reply begins with the sent command, which
                // is cut off: _lastCommand "AT" and reply "AT\r\r\nOK\r\n" leave "\r\r\nOK\r\n".
                string str = Encoding.ASCII.GetString(_rbuffer, 0, _rlength);
                if (str.StartsWith(_lastCommand))
                    str = str.Remove(0, _lastCommand.Length);
                // The text is appended rather than assigned, so a caller passing the same string
                // across calls builds up the whole answer. A null ans receives nothing.
                if (ans != null)
                    ans += str;
                return TypeError.no_error;
            }
            catch (Exception E)
            {
                AddExceptionMessage(MethodBase.GetCurrentMethod().ToString(), E.Message);
                _strLastError = E.Message;
                error = TypeError.fatal_error;
            }
            return error;
        }
        internal TypeError RecieveModemAnswerEx(string cmd, string ans1, string ans2, int msTimeout, ref bool stop)
        {
            string s = "";

            DateTime timestart = DateTime.Now;

            // An expected answer must end in a carriage return, so OK matches the line "OK\r" but
            // not "OKAY". An empty string disables that alternative, and if both are empty no
            // reply can match, so the wait ends at the deadline.
            if (ans1 != "")
                ans1 += "\r";
            if (ans2 != "")
                ans2 += "\r";
            try
            {
                while (true)
                {
                    if (stop)
                    {
                        return TypeError.fatal_error;
                    }
                    TimeSpan timeSpan = DateTime.Now - timestart;

                    // At the deadline, receiving nothing gives timeout_error with the timeout
                    // text. Receiving only non-matching replies gives fatal_error and logs the
                    // last unexpected-answer text.
                    if (timeSpan.TotalMilliseconds >= msTimeout)
                    {
                        if (s == "")
                        {
                            _strLastError = ModemInitter._ModemTimeout;
                            AddMessageInt(ClassError.modem_error, 0, _strLastError);
                            return TypeError.timeout_error;
                        }
                        else
                        {
                            AddMessageInt(ClassError.modem_error, 1, _strLastError);
                            return TypeError.fatal_error;
                        }
                    }
                    // s builds up over calls, and each call gets only the time left. For example,
                    // msTimeout 3000 with 1200 ms gone passes 1800, so the whole wait keeps to
                    // msTimeout.
                    TypeError error = RecieveModemAnswer(ref s, (int)(msTimeout - timeSpan.TotalMilliseconds), ref stop);

                    if (error == TypeError.no_error)
                    {
                        // Because s holds everything received so far, an answer split over several
                        // reads still matches once its last part arrives.
                        if ((ans1 != "" && s.IndexOf(ans1) != -1) || (ans2 != "" && s.IndexOf(ans2) != -1))
                        {
                            string answer = s;
                            answer = answer.Replace("\r", "");
                            answer = answer.Replace("\n", "");

                            _commPortClass.AddMessageInt(ClassError.infomessage_error, 1, "Answer  \"" + answer + "\"");
                            // An earlier partial chunk may have left the unexpected-answer error.
                            _strLastError = "";
                            break;
                        }
                        else
                        {
                            string answer = s;
                            answer = answer.Replace("\r", "");
                            answer = answer.Replace("\n", "");
                            // A non-matching reply does not end the wait; its error text is kept
                            // in case the deadline passes before an expected answer arrives.
                            _strLastError = string.Format(ModemInitter._ModemUnexpectedAnswer, answer, cmd);
                        }
                    }
                    else
                        if (error == TypeError.timeout_error)
                        {
                            Thread.Sleep(0);
                            continue;
                        }
                        else
                        {
                            // A failed port read (not a timeout) ends the wait with its error.
                            _strLastError = _commPortClass.GetStrLastError();
                            return error;
                        }
                }
            }
            catch (Exception E)
            {
                AddExceptionMessage(MethodBase.GetCurrentMethod().ToString(), E.Message);
                _strLastError = E.Message;
                return TypeError.fatal_error;
            }
            return TypeError.no_error;
        }
        internal TypeError FindModem(int startBaudrate, ref bool is_quit)
        {
            // These rates are tried in this order after a first pass at the port's current
            // setting.
            int[] baudrates = new int[]
		    {
			    9600,
			    115200,
			    19200,
			    1200,
			    2400,
			    4800,
			    38400,
			    57600
		    };
            int i, j;
            ModemScriptCmd mcmd = new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 1000, 9600, "AT", "OK", "0");
            TypeError error;

            // There is one more pass than there are rates. Pass 0 probes without changing the
            // port, and passes 1 to 8 set baudrates[i - 1], skipping the entry equal to
            // startBaudrate. With startBaudrate 9600 the order is current, 115200, 19200 and so
            // on.
            for (i = 0; i < baudrates.Length + 1; i++)
            {
                // A quit request is reported as timeout_error, the same code as not finding the
                // modem.
                if (is_quit)
                {
                    return TypeError.timeout_error;
                }
                if (i > 0)
                {
                    if (startBaudrate != baudrates[i - 1])
                    {
                        // Every probed rate uses 8 data bits, no parity, one stop bit and no flow
                        // control. A failure to reconfigure ends the search with that error.
                        error = _commPortClass.SetFrameParams(baudrates[i - 1], 8, Parity.None, StopBits.One, Handshake.None);
                        if (error != TypeError.no_error)
                        {
                            return error;
                        }
                    }
                    else
                        continue;
                }
                // Two AT attempts are made per rate. Only a timeout moves on; success or any other
                // error ends the search with that result. After every rate times out twice, the
                // method returns timeout_error.
                for (j = 0; j < 2; j++)
                {
                    error = SendModemCommand(mcmd._atCmd);
                    if (error != TypeError.no_error)
                    {
                        return error;
                    }
                    error = RecieveModemAnswerEx(mcmd._atCmd, mcmd._atCmdAns1, mcmd._atCmdAns2, mcmd._pause, ref is_quit);
                    switch (error)
                    {
                        case TypeError.no_error:
                            return error;
                        case TypeError.timeout_error:
                            break;
                        case TypeError.fatal_error:
                            return error;
                        default:
                            return error;
                    }
                }
            }
            return TypeError.timeout_error;
        }
        internal TypeError SendData(string cmd)
        {
            int i;
            TypeError ret = TypeError.no_error;

            // Unlike SendModemCommand, no carriage return is added, so the text goes out exactly
            // as given. It is still recorded for echo stripping.
            _lastCommand = cmd;

            string _cmd = cmd;
            _cmd = _cmd.Replace("\r", "");
            _cmd = _cmd.Replace("\n", "");

            _commPortClass.AddMessageInt(ClassError.infomessage_error, 1, "Command \"" + _cmd + "\"");

            try
            {
                _wlength = cmd.Length;

                for (i = 0; i < _wlength; i++)
                {
                    _wbuffer[i] = (byte)cmd[i];
                }

                ret = _commPortClass.WriteData(_wbuffer, 0, _wlength);
            }
            catch (Exception E)
            {
                AddExceptionMessage(MethodBase.GetCurrentMethod().ToString(), E.Message);
                _strLastError = E.Message;
                ret = TypeError.fatal_error;
            }
            return ret;
        }
        internal TypeError RecieveModemAnswerDialUp(int msTimeout, ref bool stop)
        {
            string s = "";
            TypeError err;
            DateTime timestart = DateTime.Now;
            TimeSpan timeSpan;
            // Matched as a plain substring with no carriage return added, so a CONNECT line that
            // carries more text after the word still counts.
            string ans1 = _Connect;
            try
            {
                while (true)
                {
                    if (stop)
                    {
                        err = TypeError.fatal_error;
                        break;
                    }
                    timeSpan = DateTime.Now - timestart;
                    if (timeSpan.TotalMilliseconds >= msTimeout)
                    {
                        if (s == "")
                        {
                            _strLastError = ModemInitter._ModemTimeout;
                            AddMessageInt(ClassError.modem_error, 0, _strLastError);
                            err = TypeError.timeout_error;
                            break;
                        }
                        else // ошибка дозвона
                        {
                            AddMessageInt(ClassError.modem_error, 1, _strLastError);
                            err = TypeError.fatal_error;
                            break;
                        }
                    }
                    err = RecieveModemAnswer(ref s, (int)(msTimeout - timeSpan.TotalMilliseconds), ref stop);

                    if (err == TypeError.no_error)
                    {
                        if (s.IndexOf(ans1) != -1)
                        {
                            string answer = s;
                            answer = answer.Replace("\r", "");
                            answer = answer.Replace("\n", "");

                            _commPortClass.AddMessageInt(ClassError.infomessage_error, 1, "Answer  \"" + answer + "\"");
                            break;
                        }
                        else
                        {
                            // Unlike RecieveModemAnswerEx, the first reply without CONNECT ends
                            // the wait as fatal_error, and the modem's own reply text becomes the
                            // last error.
                            string answer = s;
                            answer = answer.Replace("\r", "");
                            answer = answer.Replace("\n", "");
                            _strLastError = answer;
                            err = TypeError.fatal_error;
                            break;
                        }
                    }
                    else
                        if (err == TypeError.timeout_error)
                        {
                            Thread.Sleep(0);
                            continue;
                        }
                        else
                        {
                            // A port failure keeps its own error code and takes the port's error
                            // text.
                            _strLastError = _commPortClass.GetStrLastError();
                            break;
                        }
                }
            }
            catch (Exception E)
            {
                AddExceptionMessage(MethodBase.GetCurrentMethod().ToString(), E.Message);
                _strLastError = E.Message;
                err = TypeError.fatal_error;
            }
            return err;
        }
	#endregion
    }
}
