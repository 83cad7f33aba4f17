/*
 * Wraps a SerialPort for opening, framing, RTS/DTR control and timed reads and writes, returning
 * TypeError codes instead of throwing. Failures are kept in _strLastError until GetStrLastError
 * reads and clears them, and most are also logged through the optional ILogger. After OpenPort,
 * the native file handle is pulled out of the port's stream by reflection, and the Win32
 * line-control, error-clearing and timeout calls use it. SetTimeoutsEx derives those timeouts from
 * baud rate and data bits and caches what it sent. OpenPort and ClosePort reset that cache so a
 * reopened port receives the timeouts again.
 */
using System;
using System.IO.Ports;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Reflection;
using CommonNamespace;


namespace CommunicationsNamespace
{
    class CommPortClass
	{
		//  Constants of EscapeCommFunction
		internal const uint SETXOFF		= 1;
		internal const uint SETXON		= 2;
		internal const uint SETRTS		= 3;
		internal const uint CLRRTS		= 4;
		internal const uint SETDTR		= 5;
		internal const uint CLRDTR		= 6;
		internal const uint RESETDEV		= 7;
		internal const uint SETBREAK		= 8;
		internal const uint CLRBREAK		= 9;

		//  Constants of CreateEvent, WaitForSingleObject and GetLastError
		internal const uint ERROR_SUCCESS         = 0;
		internal const uint ERROR_FILE_NOT_FOUND  = 2;
		internal const uint ERROR_INVALID_NAME    = 123;
		internal const uint ERROR_ACCESS_DENIED   = 5;
		internal const uint ERROR_IO_PENDING		 = 997;
		internal const uint ERROR_IO_INCOMPLETE	 = 996;
		internal const uint ERROR_OPERATION_ABORTED = 995;

		/// <summary>
		/// Managed form of the Win32 COMSTAT filled by ClearCommError. The constants are bit masks
		/// for Flags, and cbInQue and cbOutQue are byte counts of the input and output queues.
		/// </summary>
		internal struct COMSTAT
		{
			internal const uint fCtsHold = 0x1;
			internal const uint fDsrHold = 0x2;
			internal const uint fRlsdHold = 0x4;
			internal const uint fXoffHold = 0x8;
			internal const uint fXoffSent = 0x10;
			internal const uint fEof = 0x20;
			internal const uint fTxim = 0x40;
			internal uint Flags;
			internal uint cbInQue;
			internal uint cbOutQue;
		}

		/// <summary>
		/// Passed by reference to SetCommTimeouts and marshalled in declaration order, so the field
		/// order has to match the native struct.
		/// </summary>
		internal struct COMMTIMEOUTS
		{
			internal Int32 ReadIntervalTimeout;
			internal Int32 ReadTotalTimeoutMultiplier;
			internal Int32 ReadTotalTimeoutConstant;
			internal Int32 WriteTotalTimeoutMultiplier;
			internal Int32 WriteTotalTimeoutConstant;
		}

		[DllImport("kernel32.dll")]
		internal extern static bool GetCommTimeouts(SafeFileHandle hFile, out COMMTIMEOUTS
			lpCommTimeouts);

		[DllImport("kernel32.dll")]
		internal extern static bool SetCommTimeouts(SafeFileHandle hFile,
													[In] ref COMMTIMEOUTS lpCommTimeouts);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal extern static bool EscapeCommFunction(SafeFileHandle hFile,
			uint dwFunc);

		/// <summary>
		/// This overload takes a raw pointer for the status, so IntPtr.Zero can be passed when no
		/// COMSTAT is wanted.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal extern static bool ClearCommError(SafeFileHandle hFile,
			out uint lpErrors,
			IntPtr lpStat);

		[DllImport("kernel32.dll")]
		internal extern static bool ClearCommError(SafeFileHandle hFile,
			out uint lpErrors, out COMSTAT cs);

		string _strLastError;
		string _name;
		int _baudRate;
		int _dataBits;
		SerialPort _handle;
		Parity _parity;
		StopBits _stopbits;
		Handshake _handshake;
		ILogger _logger;
		/// <summary>
		/// Native handle read out of SerialPort.BaseStream. It is null when that lookup failed, and
		/// every Win32 call here goes through it and is skipped while it is null.
		/// </summary>
		SafeFileHandle _unsafehandle;


		//Readonly and writeonly properties
		int _readIntervalTimeout = -1;
		/// <summary>
		/// These and _readIntervalTimeout hold the last timeouts SetTimeoutsEx sent, with -1
		/// marking them unset. The computed read interval is never below 1, so the first
		/// SetTimeoutsEx after a reset always applies.
		/// </summary>
		int _readTotalTimeoutMultiplier = -1;
		int _readTotalTimeoutConstant = -1;
		int _writeTotalTimeoutMultiplier = -1;
		int _writeTotalTimeoutConstant = -1;

		internal CommPortClass()
		{
			_strLastError = "";
			_name = "";
			_baudRate = -1;
			_dataBits = -1;
			_parity = Parity.None;
			_stopbits = StopBits.One;
			_handshake = Handshake.None;
			_logger = null;
			
			// Created once and reused by every OpenPort and ClosePort on this object.
			_handle = new SerialPort();
		}

		~CommPortClass()
		{
			if (_handle != null && _handle.IsOpen)
			{
				ClosePort();
			}
		}
        
		/// <summary>
		/// Reads the private _handle field from the runtime type of BaseStream. BaseStream exists
		/// only on an open port, so this must run after Open. Any failure, including a stream type
		/// without that field, leaves _unsafehandle null.
		/// </summary>
		internal void GetUnsafeHandle()
		{
			try
			{
				object oBase = _handle.BaseStream;
				Type t = oBase.GetType();
				FieldInfo fldInfo = t.GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance);
				_unsafehandle = (SafeFileHandle)fldInfo.GetValue(oBase);
			}
			catch (Exception)
			{
				_unsafehandle = null;
			}
		}

		/// <summary>
		/// Packs the five millisecond values into COMMTIMEOUTS and applies them to the native
		/// handle; SetTimeoutsEx decides when this runs.
		/// </summary>
		internal void SetTimeouts(int ReadIntervalTimeout, int ReadTotalTimeoutMultiplier, int ReadTotalTimeoutConstant, int WriteTotalTimeoutMultiplier, int WriteTotalTimeoutConstant)
		{
			if (_unsafehandle == null) return;	// no native handle (Mono): the SerialPort's own timeouts stand
			try
			{
				COMMTIMEOUTS cto = new COMMTIMEOUTS();
				cto.ReadIntervalTimeout = ReadIntervalTimeout;
				cto.ReadTotalTimeoutMultiplier = ReadTotalTimeoutMultiplier;
				cto.ReadTotalTimeoutConstant = ReadTotalTimeoutConstant;
				cto.WriteTotalTimeoutMultiplier = WriteTotalTimeoutMultiplier;
				cto.WriteTotalTimeoutConstant = WriteTotalTimeoutConstant;
				SetCommTimeouts(_unsafehandle, ref cto);
			}
			catch (Exception ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
			}
		}

		/// <summary>
		/// Resets the port's error state through ClearCommError. SetLine calls it after an aborted
		/// EscapeCommFunction, because a pending comm error can make Windows abort further I/O
		/// until cleared.
		/// </summary>
		internal void MyClearCommError()
		{
			uint errors;
			COMSTAT comStat;
			if (_unsafehandle == null) return;
			ClearCommError(_unsafehandle, out errors, out comStat);
		}

		/// <summary>
		/// Sends one EscapeCommFunction code with at most two attempts; SetLastError = true on the
		/// import makes GetLastWin32Error valid. An abort on the first try clears the comm error
		/// and retries. Other errors are logged and recorded, and the loop still makes its second
		/// attempt. Nothing is thrown, so failures show only in _strLastError and the log.
		/// </summary>
		internal void SetLine(uint line)
		{
			int i;
			bool fSuccess = false;

			if (_unsafehandle == null) return;	// no native handle (Mono): nothing to act on
			for (i = 0; i < 2; i++)
			{
				//Cannot use EscapeCommFunction to control RTS or DTR while a port is
				//using that line for flow control.
				fSuccess = EscapeCommFunction(_unsafehandle, line);
				if (fSuccess) break;

				int ex = Marshal.GetLastWin32Error();

				// A failed call that left no error code ends the attempts.
				if (ex == ERROR_SUCCESS)
				{
					break;
				}
				else if (ex == ERROR_OPERATION_ABORTED && i == 0)
				{
					MyClearCommError();
				}
				else
				{
					string strMsg = "Set line operation error!";
					AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), strMsg);
					_strLastError = strMsg;
				}
			}
		}


		/// <summary>
		/// Returns the pending error text, or a fixed success message if none is pending, then
		/// clears it so each error is reported once.
		/// </summary>
		internal string GetStrLastError()
		{
			string strRetVal = _strLastError != "" ? _strLastError : "Операция успешно завершена!";
			_strLastError = "";
			return strRetVal;
		}

		internal void SetLogger(ILogger logger)
		{
			_logger = logger;
		}

		internal void AddMessageInt(ClassError _class, int code, string msg)
		{
			if (_logger != null)
			{
				_logger.AddMessage(_class, code, msg);
			}
		}
		/// <summary>
		/// Passes the text to ExceptionEx.Informer, then logs it as exception_error with code 0 and
		/// a "Com port: " prefix.
		/// </summary>
		internal void AddExceptionMessage(string method, string exception)
		{
			ExceptionEx.Informer(exception);

            if (_logger != null)
            {
                _logger.AddMessage(ClassError.exception_error, 0, (String.Concat("Com port: " + exception)));
            }
		}

		internal void ShowBufferComm(string header, byte[] outBuffer, int offset, int count, bool isOut)
		{
			if (_logger != null)
			{
				_logger.ShowBuffer(header, outBuffer, offset, count, isOut);
			}
		}

		

		/// <summary>
		/// Stores the settings, configures and opens the SerialPort, then fetches the native
		/// handle. ResetTimeouts runs first so the next SetTimeoutsEx sends every value to the new
		/// handle. Calling this on an open port gives fatal_error, because SerialPort rejects a
		/// PortName change while open.
		/// </summary>
		internal TypeError OpenPort(string name, int baudRate, int dataBits, Parity parity, StopBits stopbits, Handshake handshake)
		{
			TypeError te = TypeError.no_error;

			_name = name;
			_baudRate = baudRate;
			_dataBits = dataBits;
			_parity = parity;
			_stopbits = stopbits;
			_handshake = handshake;

			string strMsg;

			try
			{
				_handle.PortName = name;
				_handle.BaudRate = baudRate;
				_handle.DataBits = dataBits;
				_handle.Parity = parity;
				_handle.StopBits = stopbits;
				_handle.Handshake = handshake;
				_handle.ReadTimeout = 100;	//Таймаут чтения
				_handle.WriteTimeout = 10000;  //Таймаут записи

				ResetTimeouts();

				_handle.Open();
				GetUnsafeHandle();
			}
			catch (InvalidOperationException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (ArgumentOutOfRangeException ex)
			{
				// This handler must stay above the ArgumentException one, since it catches a
				// derived type and C# rejects a base handler placed first.
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (ArgumentException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (System.IO.IOException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (UnauthorizedAccessException)
			{
				// Access denied gets its own message naming the port and saying another
				// application may be holding it.
				strMsg = string.Format("Последовательный порт {0} не готов. Возможно, он занят другим приложением!", _name);
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), strMsg);
				_strLastError = strMsg;
				te = TypeError.fatal_error;
			}
			catch (Exception ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}

			return te;
		}


		/// <summary>
		/// Retries up to 5 times, but only when SetLine throws. The first call that returns ends
		/// the loop with no_error, even if SetLine recorded a Win32 failure. SetDTR does the same
		/// for the DTR codes.
		/// </summary>
		internal TypeError SetRTS(bool state)
		{
			int i;
			int MAX_FAIL_NUMBERS = 5;
			TypeError te = TypeError.no_error;

			for (i = 0; i < MAX_FAIL_NUMBERS; i++)
			{
				try
				{
					SetLine(state == true ? SETRTS : CLRRTS);
					te = TypeError.no_error;
				}
				catch (InvalidOperationException ex)
				{
					AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
					_strLastError = ex.Message;
					te = TypeError.fatal_error;
					continue;
				}
				catch (Exception ex)
				{
					AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
					_strLastError = ex.Message;
					te = TypeError.fatal_error;
					continue;
				}

				break;
			}

			return te;
		}


		internal TypeError SetDTR(bool state)
		{
			int i;
			int MAX_FAIL_NUMBERS = 5;
			TypeError te = TypeError.no_error;

			for (i = 0; i < MAX_FAIL_NUMBERS; i++)
			{
				try
				{
					SetLine(state == true ? SETDTR : CLRDTR);
					te = TypeError.no_error;
				}
				catch (InvalidOperationException ex)
				{
					AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
					_strLastError = ex.Message;
					te = TypeError.fatal_error;
					continue;
				}
				catch (Exception ex)
				{
					AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
					_strLastError = ex.Message;
					te = TypeError.fatal_error;
					continue;
				}

				break;
			}

			return te;
		}

		/// <summary>
		/// Changes framing on the live SerialPort only; _baudRate and _dataBits, which
		/// SetTimeoutsEx reads, keep their OpenPort values.
		/// </summary>
		internal TypeError SetFrameParams(int baudRate, int dataBits, Parity parity, StopBits stopbits, Handshake handshake)
		{
			TypeError te = TypeError.no_error;

			try
			{
				_handle.BaudRate = baudRate;
				_handle.DataBits = dataBits;
				_handle.Parity = parity;
				_handle.StopBits = stopbits;
				_handle.Handshake = handshake;
			}
			catch (Exception ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}

			return te;
		}

		internal bool IsOpen()
		{
			return _handle.IsOpen;
		}

		/// <summary>
		/// Resets the timeout cache so the next opening sends them again. It closes only an open
		/// port, so repeated calls return no_error.
		/// </summary>
		internal TypeError ClosePort()
		{
			TypeError te = TypeError.no_error;

			try
			{
                ResetTimeouts();

                if (_handle.IsOpen)
				{
					_handle.Close();
				}
			}
			catch (InvalidOperationException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (Exception ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}

			return te;
		}

		/// <summary>
		/// Blocks up to SerialPort.WriteTimeout, which OpenPort sets to 10000 ms. A timeout returns
		/// timeout_error with no log entry. On success the out lamp is lit and the bytes are dumped
		/// under a header such as OUT&gt;&gt;&gt; COM1 9600 (0012 bytes).
		/// </summary>
		internal TypeError WriteData(byte[] outBuffer, int offset, int count)
		{
			TypeError te = TypeError.no_error;

			try
			{
				_handle.Write(outBuffer, offset, count);
                if (_logger != null) { _logger.LampOut(); }
			}
			catch (ArgumentNullException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (InvalidOperationException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (ArgumentOutOfRangeException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (ArgumentException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (TimeoutException ex)
			{
				_strLastError = ex.Message;
				te = TypeError.timeout_error;
			}
			catch (Exception ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}

			if (te == TypeError.no_error)
			{
                ShowBufferComm(string.Format("OUT>>> {0} {1} ({2} bytes)", _name, 
                    _handle.BaudRate.ToString(), count.ToString("D4")), outBuffer, offset, count, false);
                
            }
			return te;
		}

		/*
		 * Read the requested number of bytes, within a timeout period.
		 */
		internal TypeError ReadData(byte[] inBuffer, int offset, int count, ref int nBytesRead)
		{
			TypeError te = TypeError.no_error;

			nBytesRead = 0;

			try
			{
				// SerialPort.Read returns once at least one byte is available, so nBytesRead can
				// be anything from 1 to count. If nothing arrives in time it throws
				// TimeoutException, leaving nBytesRead at 0.
				nBytesRead = _handle.Read(inBuffer, offset, count);
			}
			catch (ArgumentNullException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (InvalidOperationException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (ArgumentOutOfRangeException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (ArgumentException ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}
			catch (TimeoutException ex)
			{
				_strLastError = ex.Message;
				te = TypeError.timeout_error;
			}
			catch (Exception ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
				te = TypeError.fatal_error;
			}

			// Only a successful read is dumped and lights the in lamp, and the dump covers just
			// the nBytesRead bytes received.
			if (te == TypeError.no_error)
			{
                ShowBufferComm(string.Format("IN >>> {0} {1} ({2} bytes)", _name,
    				_handle.BaudRate.ToString(), nBytesRead.ToString("D4")), inBuffer, offset, nBytesRead, true);
                
                if (_logger != null) { _logger.LampIn(); }
			}

			return te;
		}


        /// <summary>
        /// Polls ReadData until it returns data or a non-timeout error, until stop becomes true
        /// (fatal_error), or until msTimeout elapses (timeout_error). Each read asks for all space
        /// after offset, and count is not used. Time is checked only between reads, so the wait can
        /// exceed msTimeout by up to one ReadData wait.
        /// </summary>
        internal TypeError ReadAnyData(byte[] inBuffer, int offset, int count, int msTimeout, ref int nBytesRead, ref bool stop)
        {
            TypeError te = TypeError.no_error;

            DateTime startTime = DateTime.Now;

            nBytesRead = 0;


            while (true)
            {
				if (stop)
				{
					te = TypeError.fatal_error;
					break;
				}

                //set zero every time therefore register read does not fail :)
                nBytesRead = 0;

                if ((DateTime.Now - startTime).TotalMilliseconds >= msTimeout)
                {
                    te = TypeError.timeout_error;
                    break;
                }

                te = ReadData(inBuffer, offset, (inBuffer.Length - offset), ref nBytesRead);
                if (te == TypeError.timeout_error)
                {
                    // Sleep(0) yields the rest of the time slice to other ready threads before the
                    // next attempt.
                    System.Threading.Thread.Sleep(0);
                    continue;
                }
                else
                {
                    break;
                }
            }

            return te;
        }

		// Applies the port timeouts when they differ from the ones set last.
		public void SetTimeoutsEx(int msTimeout)
		{
            
			int numTimeoutsChanged = 0;

			//t3.5 характерный интервал (которым у нас является msTimeout - определено на сайте) 
			//между старт-битами 2 последовательных посылок по modbus
			int nBits = 20;

			// Integer milliseconds. With 8 data bits at 9600 baud, 11 * 1000 * 20 / 9600 = 22; at
			// 115200 it is 1. Above 220000 baud it would be 0, which the clamp lifts to 1.
			int readIntervalTimeout			= (_dataBits + 3) * 1000 * nBits / _baudRate;
			if (readIntervalTimeout < 1)
			{
				readIntervalTimeout = 1;
			}

			int readTotalTimeoutMultiplier	= 0;         // Это мы не используем
			int readTotalTimeoutConstant	= msTimeout;// Это общий таймаут, без учета промежутков между символами

			// A non-positive msTimeout falls back to 10 ms for the total read timeout.
			if (readTotalTimeoutConstant <= 0)
			{
				readTotalTimeoutConstant = 10;
			}

			int writeTotalTimeoutMultiplier = 0;
			// Follows SerialPort.WriteTimeout, which is 10000 ms after OpenPort.
			int writeTotalTimeoutConstant = _handle.WriteTimeout;

			if (_readIntervalTimeout != readIntervalTimeout) ++numTimeoutsChanged;
			if (_readTotalTimeoutMultiplier != readTotalTimeoutMultiplier) ++numTimeoutsChanged;
			if (_readTotalTimeoutConstant != readTotalTimeoutConstant) ++numTimeoutsChanged;
			if (_writeTotalTimeoutMultiplier != writeTotalTimeoutMultiplier) ++numTimeoutsChanged;
			if (_writeTotalTimeoutConstant != writeTotalTimeoutConstant) ++numTimeoutsChanged;

			try
			{
				// When any one value differs, the cache is updated before the native call and all
				// five values are sent together.
				if (numTimeoutsChanged > 0)
				{
					_readIntervalTimeout = readIntervalTimeout;
					_readTotalTimeoutMultiplier = readTotalTimeoutMultiplier;
					_readTotalTimeoutConstant = readTotalTimeoutConstant;
					_writeTotalTimeoutMultiplier = writeTotalTimeoutMultiplier;
					_writeTotalTimeoutConstant = writeTotalTimeoutConstant;

					SetTimeouts(
						readIntervalTimeout,
						readTotalTimeoutMultiplier,
						readTotalTimeoutConstant,
						writeTotalTimeoutMultiplier,
						writeTotalTimeoutConstant);
				}
			}
			catch (Exception ex)
			{
				AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
				_strLastError = ex.Message;
			}
		}
        
        /// <summary>
        /// Marks the cache unset so the next SetTimeoutsEx sends all values.
        /// </summary>
        public void ResetTimeouts()
        {
            _readIntervalTimeout = -1;
            _readTotalTimeoutMultiplier = -1;
            _readTotalTimeoutConstant = -1;
            _writeTotalTimeoutMultiplier = -1;
            _writeTotalTimeoutConstant = -1;
        }

        /// <summary>
        /// Updates both the SerialPort and _baudRate, so the next SetTimeoutsEx recomputes the read
        /// interval. If the SerialPort rejects the rate, _baudRate keeps its old value.
        /// </summary>
        public TypeError SetBaudRate(int br)
        {
            TypeError te = TypeError.fatal_error;

            if (_handle != null)
            {
                try
                {
                    _handle.BaudRate = br;
                    _baudRate = br;
                    te = TypeError.no_error;
                }
                catch (Exception ex)
                {
                    AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
                    _strLastError = ex.Message;
                    te = TypeError.fatal_error;
                }
            }

            return te;
        }

	};//end of class CommPortClass

}//end of namespace CommunicationsNamespace
