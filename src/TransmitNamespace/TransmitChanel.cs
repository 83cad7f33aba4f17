/*
 * Runs a background thread that opens and releases a communication link through
 * TransmitChanelWorker and, while the link is up, polls each IkarusClass element in
 * _driverElements. Other threads post commands by writing _cmd under _sync. MainThread takes each
 * command and resets _cmd to State.size, meaning no command, so a command posted twice before the
 * loop reads it is acted on once. Posted commands take effect only after StartThread. StopThread
 * posts exit, sets the worker's stop flag and waits for the thread. Log messages go to Form_Main
 * when one was given.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using ZendaVex;
using CommonNamespace;
using CommunicationsNamespace;

namespace TransmitNamespace
{
	class TransmitChanel : ILogger
	{
		#region Members

		/// <summary>
		/// State.size doubles as "no command pending" in _cmd. _state only ever takes connect or
		/// disconnect and starts as disconnect, the enum's first value.
		/// </summary>
		public enum State
		{
			disconnect,
			connect,
			exit,
			size
		}
		#endregion
        #region Members
        public  TransmitChanelWorker _worker;
		public  State _state;
        public State _cmd = State.size;
		public List<IkarusClass> _driverElements;
		Thread _thread;
        private  Object _sync = new Object();
		public string StrFinalMessage = "";

		Form_Main _formMain;
		int _baudRateInd;
        #endregion
		/*======================================================================
		 * NAME    : TransmitChanel
		 * PURPOSE : Constructor
		 * INPUTS  : formMain
		 * RETURNS : -
		 *---------------------------------------------------------------------*/
		public TransmitChanel(Form_Main formMain)
		{
			this._formMain = formMain;
			this._driverElements = new List<IkarusClass>();

			this._worker = new TransmitChanelWorker(this);

# region DEF_DirectConnection
			// Defaults are direct COM on COM1 at 9600 baud, 8 data bits, no parity, one stop bit
			// and no flow control. The IP and phone fields hold values for the other channel
			// types.
			this._worker._params._type = ConnectionParams.ChanelType._directcom;
			this._worker._params._comname = "COM1";
			this._worker._params._combaudRate = 9600;
			this._worker._params._comdataBits = 8;
			this._worker._params._comparity = Parity.None;
			this._worker._params._comstopbits = StopBits.One;
			this._worker._params._comhandshake = Handshake.None;
# endregion
# region DEF_GSMConnection
			this._worker._params._ipaddress = "0.0.0.0";
			this._worker._params._ipport = 5001;
# endregion
# region DEF_ModemConnection
			this._worker._params._phonenumber = "0123456789";
# endregion
		}
		/*======================================================================
		 * NAME    : ~TransmitChanel
		 * PURPOSE : Destructor
		 * INPUTS  : 
		 * RETURNS : 
		 *---------------------------------------------------------------------*/
		~TransmitChanel()
		{
			try
			{
				// Stops the worker thread when the object is finalized. Errors are reported rather
				// than thrown, since an exception escaping a finalizer ends the process.
				this.StopThread();
			}
			catch (Exception E)
			{
				ExceptionEx.Informer(E.Message);
				this.AddMessage(
						ClassError.exception_error,
						0,
						E.Message);
			}
		}
        public  void LampIn()
        {

        }
        public  void LampOut()
        {

        }
		/*======================================================================
		 * NAME    : AddMessage
		 * PURPOSE : Добавление сообщения в лог
		 * INPUTS  : message - Добавляемое сообщение
		 * RETURNS : -
		 *---------------------------------------------------------------------*/
		public void AddMessage(ClassError _class, int code, string msg)
		{
			if (this._formMain != null)
			{
				this._formMain.AddMessage(_class, code, msg);
			}
		}
		/*======================================================================
		 * NAME    : ShowBuffer
		 * PURPOSE : Добавление сообщения с содержимым буфера в лог
		 * INPUTS  : buffer - буфер, который нужно добавить к сообщению
		 *         : offset - смещение начала данных в буфере, которые нужно добавить к сообщению
		 *         : count -  количество байтов, данных в буфере, которые нужно добавить к сообщению
		 * RETURNS : -
		 *---------------------------------------------------------------------*/
		public void ShowBuffer(string header, byte[] buffer, int offset, int count, bool isOut)
		{
			int i;
		    // Produces one log line; for example, header TX with bytes 0x01 and 0xAB gives "TX 002
		    // bytes: 01 AB". The count is padded to three digits.
		    string strbuffer = string.Format("{0} {1} bytes:", header, count.ToString("D3"));
			for (i = 0; i < count; i++)
			{
				strbuffer += string.Format(" {0}", buffer[offset + i].ToString("X2"));
			}
			this.AddMessage(ClassError.infomessage_error, 2, strbuffer);
		}
		public void StartThread()
		{
			this._thread = new Thread(this.MainThread);
			// A background thread does not keep the process alive when the application exits.
			this._thread.IsBackground = true;
			this._thread.Start();
		}
		public void StartConnect()
		{
            lock (_sync)
            {
                // Only posts the request. MainThread acts on it on its next pass, and a later post
                // made before then replaces it.
                this._cmd = State.connect;
            }	
		}
		public void StartDisconnect()
		{
            lock (_sync)
            {
                this._cmd = State.disconnect;
            }	
		}
		public void StopThread()
		{
			try
			{
				if (this._thread != null)
				{
					int i = 0;
					int	MAX_TIMEOUT_EXIT_THREAD = 100;

					// Posting exit and setting the stop flag together make Work leave its element
					// loop early and the next MainThread pass exit.
					lock(_sync)
					{
						this._cmd = State.exit;
						this._worker._stop |= true;
					}
					if (this._thread.IsAlive)
					{
						// Waits for up to 100 joins of 10 ms, about one second. If the thread is
						// still alive after that, this thread clears the stop flag, disconnects
						// and aborts the worker.
						for (i = 0; i < MAX_TIMEOUT_EXIT_THREAD; i++)
						{
							this._thread.Join(10);
							if (!this._thread.IsAlive) break;
						}
						if (i == MAX_TIMEOUT_EXIT_THREAD)
						{
							this._worker._stop = false;
							this._worker.Disconnect();
							this._thread.Abort();
						}
					}
					this._thread = null;
				}
			}
			catch (Exception E)
			{
				this.AddMessage(
						ClassError.exception_error,
						0,
						E.Message);
				ExceptionEx.Informer(E.Message);
			}
		}
		#region TransmitChanelLoop
		/*======================================================================
		 * NAME    : Transmitting
		 * PURPOSE : Тестирование
		 * INPUTS  : -
		 * RETURNS : -
		 *---------------------------------------------------------------------*/
		public void MainThread()
		{
		    State loop_cmd;
			int restart_cmd = 0;
            int SLIP_TIME_WORK = 500;
			try
			{
				while (true)
				{
					lock(_sync)
					{
						loop_cmd = this._cmd;
						this._cmd = State.size;
					}
					// restart_cmd stays 1 from a connect command until a disconnect or exit. While
					// it is set, a link that is down with no pending command is reopened on every
					// pass; this covers both a failed Connect and a release after every element
					// failed.
					if ((restart_cmd > 0) && (loop_cmd == State.size) && (this._state == State.disconnect)) loop_cmd = State.connect;
					switch (loop_cmd)
					{
						case State.connect:
							{
								restart_cmd = 1;
								this.AddMessage(ClassError.infomessage_error, 0, "Открытие канала связи...");
								// After a successful open, the elements are reset to disconnected
								// so each one redoes its connection in Work. If Connect fails,
								// _state stays disconnect and the restart rule retries it.
								if (this._worker.Connect() == TypeError.no_error)
								{
									this._state = State.connect;
									this.SetDisconnected();
								}
							}
							break;
						case State.disconnect:
						case State.exit:
							{
								restart_cmd = 0;
								if(loop_cmd == State.exit) this._worker._stop = false;
								this.AddMessage(ClassError.infomessage_error, 0, "Освобождение канала связи...");
								// _state becomes disconnect only if Disconnect succeeds, but the
								// elements are reset either way. Only exit clears the stop flag
								// before Disconnect runs.
								if (this._worker.Disconnect() == TypeError.no_error)
								{
									this._state = State.disconnect;
								}
                                this.SetDisconnected();

								if (this.StrFinalMessage != "")
								{
									this.AddMessage(ClassError.infomessage_error, 0, this.StrFinalMessage);
									this.StrFinalMessage = "";
								}
								if (loop_cmd == State.exit)
								{
									this.AddMessage(ClassError.infomessage_error, 0, "Выход...");
									return;
								}
							}
							break;
						case State.size:
							{
								if (this._state == State.connect)
								{
									// Work returns the number of elements that connected or polled
									// successfully. Zero without a stop request means every device
									// failed, so the link is released and then reopened through
									// restart_cmd. With no elements nothing failed.
									if ((this.Work() == 0) && !this._worker._stop && (this._driverElements.Count > 0))
									{
										this.AddMessage(ClassError.infomessage_error, 0, "Освобождение канала связи...");
										if (this._worker.Disconnect() == TypeError.no_error)
										{
											this._state = State.disconnect;
										}
									}
								}
								else
								{
									// With no link, the loop idles 500 ms per pass, plus the 10 ms
									// pause after the switch.
									Thread.Sleep(SLIP_TIME_WORK);
								}
							}
							break;
					}
					Thread.Sleep(10);
				}
			}
			catch (ThreadAbortException)
			{
				// On an abort or any other exception, the stop flag is cleared and the link
				// released before the thread ends.
				this._worker._stop = false;
				this._worker.Disconnect();
			}
			catch (Exception E)
			{
				this._worker._stop = false;
				this._worker.Disconnect();

				this.AddMessage(ClassError.exception_error, 0, E.Message);
				ExceptionEx.Informer(E.Message);
			}
		}
		/*======================================================================
		 * NAME    : Work
		 * PURPOSE : Тестирование
		 * INPUTS  : -
		 * RETURNS : -
		 *---------------------------------------------------------------------*/
		public int Work()
		{
			int i, j, ret = 0;
			IkarusClass elem = null;
			TypeError error = TypeError.no_error;

			int[] baudrates = new int[]
				{
					9600,
					19200
				};
			int bCount;

			try
			{
				for (i = 0; i < this._driverElements.Count; i++)
				{
					if (this._worker._stop)
					{
						this.AddMessage(ClassError.infomessage_error, 0, "Останов...");
						return ret;
					}
					try
					{
						elem = this._driverElements[i];
						switch (elem.ConnectionState)
						{
							case IkarusClass.State.disconnected:
								{
									this.AddMessage(ClassError.infomessage_error, 0, "Установление связи с устройством...");
									// Two rates are tried only on a direct COM link with automatic
									// baud rate; otherwise there is a single attempt at the
									// current setting.
									bCount = ((this._worker._params._type == ConnectionParams.ChanelType._directcom) && this._worker._params._autoBaudRate) ? baudrates.Length : 1;
									for (j = 0; j < bCount; j++)
									{
										if ((this._worker._params._type == ConnectionParams.ChanelType._directcom) && this._worker._params._autoBaudRate)
										{
										    // _baudRateInd persists across calls, so each attempt
										    // starts at the rate that last succeeded, or at the
										    // rate after one that timed out.
										    this._worker.SetBaudRate(baudrates[this._baudRateInd]);
										}
										// GetConnect receives true only on the final attempt:
										// false at the first rate and then true at the second, or
										// true on a single attempt. A success adds one to the
										// count and ends the attempts.
										if ((error = elem.GetConnect((j == bCount - 1))) == TypeError.no_error)
										{
											ret++;
											break;
										}
										if((error == TypeError.timeout_error) && ((this._worker._params._type == ConnectionParams.ChanelType._directcom) && this._worker._params._autoBaudRate))
										{
										    // Only a timeout moves to the other rate; after any
										    // other error, the next attempt uses the same rate.
										    this._baudRateInd = Common.GetNextIdx(this._baudRateInd, 0, bCount-1);
										}
									}
								}
								break;
							case IkarusClass.State.connected:
								{
									// A connected element runs one WorkLoop pass, and only success
									// adds to the count.
									if ((error = elem.WorkLoop()) == TypeError.no_error)
									{
										ret++;
									}
								}
								break;
							default:
								AddMessage(ClassError.communication_error, 0, "Недопустимое значение состояния подключения прибора!");
								break;
						}
					}
					catch (ThreadAbortException)
					{
						return ret;
					}
					catch (Exception E)
					{
						// An exception in one element is logged, and the loop goes on to the next
						// element.
						this.AddMessage(ClassError.exception_error, 0, E.Message);
						ExceptionEx.Informer(E.Message);
					}
				}
			}
			catch (ThreadAbortException)
			{
				return ret;
			}
			catch (Exception E)
			{
				this.AddMessage(ClassError.exception_error, 0, E.Message);
				ExceptionEx.Informer(E.Message);
			}
			return ret;
		}
		private void SetDisconnected()
		{
            for (int i = 0; i < this._driverElements.Count; i++)
            {
                // This is an exact type match, so an instance of a class derived from IkarusClass
                // is not reset and is logged as an unknown element type instead.
                if (this._driverElements[i].GetType() == typeof(IkarusClass))
                {
                    this._driverElements[i].SetDisconnected();
                }
                else
                {
                    AddMessage(ClassError.exception_error, 0, string.Format("Неопределенный тип элемента ({0})...", this._driverElements[i].GetType().ToString()));
                }
            }
		}
		#endregion
	}
}
