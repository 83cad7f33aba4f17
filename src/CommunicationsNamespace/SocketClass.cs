using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CommonNamespace;


namespace CommunicationsNamespace
{
	/// <summary>
	/// Synchronous TCP client. Methods catch exceptions themselves and report through a TypeError
	/// result plus a message kept for GetStrLastError.
	/// </summary>
	class SocketClass
	{
		/// <summary>
		/// Longest wait for a connection in OpenSocket, in ms.
		/// </summary>
		const int CONNECT_TIMEOUT = 5000;
		/// <summary>
		/// Send timeout in ms, the same value CommPortClass uses for writes.
		/// </summary>
		const int WRITE_TIMEOUT = 10000;
		/// <summary>
		/// Longest single wait inside ReadAnyData, so a raised stop flag is seen within this time.
		/// </summary>
		const int POLL_SLICE = 50;

		string _strLastError;
		string _name;
		Socket _socket;
		ILogger _logger;

		internal SocketClass()
		{
			_strLastError = "";
			_name = "";
			_socket = null;
			_logger = null;
		}

		/// <summary>
		/// Read-once: returns the stored message, or a fixed success text when none is stored, then
		/// clears it.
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

		void AddExceptionMessage(string method, string exception)
		{
			ExceptionEx.Informer(exception);

			if (_logger != null)
			{
				_logger.AddMessage(ClassError.exception_error, 0, "Socket: " + exception);
			}
		}

		void ShowBufferSocket(string header, byte[] buffer, int offset, int count, bool isOut)
		{
			if (_logger != null)
			{
				_logger.ShowBuffer(header, buffer, offset, count, isOut);
			}
		}

		void SetError(string method, string message)
		{
			AddExceptionMessage(method, message);
			_strLastError = message;
		}

		/// <summary>
		/// Closes any socket still open, then connects to ip (an address or a host name) and port.
		/// A connection not made within CONNECT_TIMEOUT ms, or refused, gives fatal_error and
		/// leaves no socket open.
		/// </summary>
		internal TypeError OpenSocket(string ip, int port)
		{
			TypeError te = CloseSocket();
			if (te != TypeError.no_error)
			{
				return te;
			}

			_name = string.Format("{0}:{1}", ip, port);

			Socket socket = null;

			try
			{
				IPAddress address;
				IAsyncResult ar;

				if (IPAddress.TryParse(ip, out address))
				{
					socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					ar = socket.BeginConnect(address, port, null, null);
				}
				else
				{
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					ar = socket.BeginConnect(ip, port, null, null);
				}

				if (!ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT))
				{
					SetError(MethodBase.GetCurrentMethod().ToString(),
						string.Format("Нет соединения с {0} за {1} мс!", _name, CONNECT_TIMEOUT));
					te = TypeError.fatal_error;
				}
				else
				{
					socket.EndConnect(ar);
					socket.NoDelay = true;
					socket.SendTimeout = WRITE_TIMEOUT;
					_socket = socket;
				}
			}
			catch (SocketException ex)
			{
				SetError(MethodBase.GetCurrentMethod().ToString(),
					string.Format("Нет соединения с {0}: {1}", _name, ex.Message));
				te = TypeError.fatal_error;
			}
			catch (Exception ex)
			{
				SetError(MethodBase.GetCurrentMethod().ToString(), ex.Message);
				te = TypeError.fatal_error;
			}

			if (te != TypeError.no_error && socket != null)
			{
				socket.Close();
			}

			return te;
		}

		/// <summary>
		/// Calling this with no socket open returns no_error.
		/// </summary>
		internal TypeError CloseSocket()
		{
			TypeError te = TypeError.no_error;

			if (_socket == null)
			{
				return te;
			}

			try
			{
				try
				{
					if (_socket.Connected)
					{
						_socket.Shutdown(SocketShutdown.Both);
					}
				}
				catch (SocketException)
				{
					// The peer has already dropped the connection; closing is still done below.
				}
				_socket.Close();
			}
			catch (Exception ex)
			{
				SetError(MethodBase.GetCurrentMethod().ToString(), ex.Message);
				te = TypeError.fatal_error;
			}

			_socket = null;

			return te;
		}

		/// <summary>
		/// Sends all count bytes. A send that stalls for WRITE_TIMEOUT ms gives timeout_error
		/// without logging, and every other failure gives fatal_error. The buffer is dumped to the
		/// log only after a successful write.
		/// </summary>
		internal TypeError WriteData(byte[] outBuffer, int offset, int count)
		{
			TypeError te = TypeError.no_error;

			if (_socket == null)
			{
				_strLastError = "Сокет не открыт!";
				return TypeError.fatal_error;
			}

			try
			{
				int nSent = 0;
				while (nSent < count)
				{
					nSent += _socket.Send(outBuffer, offset + nSent, count - nSent, SocketFlags.None);
				}
				if (_logger != null) { _logger.LampOut(); }
			}
			catch (SocketException ex)
			{
				if (ex.SocketErrorCode == SocketError.TimedOut)
				{
					_strLastError = ex.Message;
					te = TypeError.timeout_error;
				}
				else
				{
					SetError(MethodBase.GetCurrentMethod().ToString(), ex.Message);
					te = TypeError.fatal_error;
				}
			}
			catch (Exception ex)
			{
				SetError(MethodBase.GetCurrentMethod().ToString(), ex.Message);
				te = TypeError.fatal_error;
			}

			if (te == TypeError.no_error)
			{
				ShowBufferSocket(string.Format("OUT>>> {0} ({1} bytes)", _name, count.ToString("D4")),
					outBuffer, offset, count, false);
			}

			return te;
		}

		/// <summary>
		/// Waits up to msTimeout ms for data and returns no_error as soon as at least one byte has
		/// been read into inBuffer at offset (at most count bytes). No data in time gives
		/// timeout_error, which is not logged, so callers can poll quietly. A raised stop flag, a
		/// socket error or a connection closed by the peer gives fatal_error. nBytesRead stays 0 on
		/// any error.
		/// </summary>
		internal TypeError ReadAnyData(byte[] inBuffer, int offset, int count, int msTimeout, ref int nBytesRead, ref bool stop)
		{
			TypeError te = TypeError.no_error;

			DateTime startTime = DateTime.Now;

			nBytesRead = 0;

			if (_socket == null)
			{
				_strLastError = "Сокет не открыт!";
				return TypeError.fatal_error;
			}

			if (count <= 0)
			{
				_strLastError = "Нет места в буфере приема!";
				return TypeError.fatal_error;
			}

			try
			{
				while (true)
				{
					if (stop)
					{
						_strLastError = "Операция прервана!";
						te = TypeError.fatal_error;
						break;
					}

					int msLeft = msTimeout - (int)(DateTime.Now - startTime).TotalMilliseconds;
					if (msLeft <= 0)
					{
						_strLastError = string.Format("Нет данных от {0} за {1} мс.", _name, msTimeout);
						te = TypeError.timeout_error;
						break;
					}

					// Readable also means closed or reset by the peer; Receive then returns 0 or
					// throws.
					if (!_socket.Poll(Math.Min(msLeft, POLL_SLICE) * 1000, SelectMode.SelectRead))
					{
						continue;
					}

					int n = _socket.Receive(inBuffer, offset, count, SocketFlags.None);
					if (n == 0)
					{
						SetError(MethodBase.GetCurrentMethod().ToString(),
							string.Format("Соединение с {0} закрыто удаленной стороной!", _name));
						te = TypeError.fatal_error;
						break;
					}

					nBytesRead = n;
					break;
				}
			}
			catch (Exception ex)
			{
				SetError(MethodBase.GetCurrentMethod().ToString(), ex.Message);
				te = TypeError.fatal_error;
			}

			if (te == TypeError.no_error)
			{
				ShowBufferSocket(string.Format("IN >>> {0} ({1} bytes)", _name, nBytesRead.ToString("D4")),
					inBuffer, offset, nBytesRead, true);

				if (_logger != null) { _logger.LampIn(); }
			}

			return te;
		}

	};//end of class SocketClass

}//end of namespace CommunicationsNamespace
