/*
 * Wraps a caller's request in a frame for one of several link formats, writes it through the
 * channel worker, then polls the worker for reply bytes until a complete, valid reply is
 * recognised or the timeout passes. Transaction drives the flow: PrepareBuffer builds the outgoing
 * frame in the private _buf, reads accumulate in _buf._rBuffer, and AnalizeBuffer hands them to a
 * per-format checker that unwraps the reply into the caller's buffer. _transactionId persists
 * between calls so Modbus TCP replies can be matched to the last request. Failures come back as
 * TypeError with text in strLastError, and exceptions become fatal_error.
 */
using System;
using System.Threading;
using CommonNamespace;
using CommunicationsNamespace;
using TransmitNamespace;

namespace ProtocolNamespace
{
	class TransmitProtocol
	{
		/// <summary>
		/// PPP framing: start and end delimiters and an escape byte; any of the three, and any byte
		/// below MARKER_PPP_LESS, is sent as MARKER_PPP_REPLACE followed by the byte XORed with
		/// MARKER_PPP_MASK, so 0x7E becomes 0x7D 0x5E.
		/// </summary>
		const byte MARKER_PPP_START    = 0x7E;
		const byte MARKER_PPP_END      = 0x7F;
		const byte MARKER_PPP_ESC      = 0x7D;
		const byte MARKER_PPP_LESS     = 0x20;
		const byte MARKER_PPP_REPLACE  = 0x7D;
		const byte MARKER_PPP_MASK     = 0x20;

		/// <summary>
		/// ASCII frames begin with MARKER_ASCII_START and end with END1 followed by END2 (CR LF).
		/// </summary>
		const byte MARKER_ASCII_START  = 0x3A;
		const byte MARKER_ASCII_END1   = 0x0D;
		const byte MARKER_ASCII_END2   = 0x0A;

		/// <summary>
		/// Incremented before every TCP frame, wrapping from 65535 to 0 as ushort arithmetic; a TCP
		/// reply is accepted only if its identifier equals the current value.
		/// </summary>
		public ushort _transactionId = 0;

		/// <summary>
		/// One-byte scratch array so the ASCII checksum byte can go through the same hex converter
		/// as the data; only index 0 is used.
		/// </summary>
		byte[] _fixBuffer = new byte[2];
		/// <summary>
		/// When true, RTU replies must also have the length expected for the request's function
		/// code; when false a matching CRC is enough.
		/// </summary>
		bool _ctrlRtuLogic = true;
		/// <summary>
		/// Private work buffers: the framed outgoing bytes and the raw received bytes, kept apart
		/// from the caller's Buffers.
		/// </summary>
		Buffers _buf;
		TransmitChanelWorker _tcw;

		public TransmitProtocol(TransmitChanelWorker tcw)
		{
			_buf = new Buffers();
			_tcw = tcw;
		}
		public ILogger GetILogger()
		{
			return _tcw.ILogger;
		}
		/// <summary>
		/// On no_error the decoded reply is in bufPar._rBuffer with its length in bufPar._rLength;
		/// timeout_error means msTimeout ms passed after the write with no accepted reply.
		/// </summary>
		public TypeError Transaction(Buffers bufPar, int msTimeout, ConnectionParams.ProtoType protoType, ref string strLastError)
		{
			int i;
			int nBytesRead = 0;
			TypeError res = TypeError.no_error;
			DateTime dtBegin = DateTime.Now;
			TimeSpan ts;
			bool bFinish = false;

			// ReadData appends at offset _rLength, so zeroing it makes every transaction start
			// filling the receive buffer from offset 0.
			_buf._rLength = 0;
			try
			{
				// Готовим данные для передачи
				if ((res = PrepareBuffer(protoType, bufPar, ref strLastError)) != TypeError.no_error)
				{
					return res;
				}
				// Выводим данные
				if ((res = _tcw.WriteData(_buf._wBuffer, _buf._wLength)) != TypeError.no_error)
				{
					strLastError = _tcw.GetStrLastError();
					return res;
				}
				// The timer restarts after the write, so framing and writing do not count toward
				// msTimeout.
				dtBegin = DateTime.Now;
				while (true)
				{
					// Таймаут запроса
					ts = DateTime.Now - dtBegin;
					if (ts.TotalMilliseconds >= msTimeout)
					{
						res = TypeError.timeout_error;
						break;
					}
					// Читаем данные.
					switch (res = _tcw.ReadData(_buf._rBuffer, _buf._rLength, ref nBytesRead, msTimeout))
					{
						case TypeError.no_error:
							// Bytes accumulate across reads; a partial frame stays in the buffer
							// until its analyzer accepts it.
							_buf._rLength += nBytesRead;
							// If the received data starts with every byte of the sent frame, that
							// prefix is treated as an echo and removed; e.g. wLength 8 and rLength
							// 15 with the first 8 matching leaves 7 bytes moved to offset 0.
							if (_buf._rLength >= _buf._wLength)
							{
								// Проверяем - не вывод ли это? Если да, удаляем его из принятых данных
								for (i = 0; i < _buf._wLength; i++)
								{
									if (_buf._wBuffer[i] != _buf._rBuffer[i])
									{
										break;
									}
								}
								if (i == _buf._wLength)
								{
									if (_buf._rLength > _buf._wLength)
									{
										bufPar._rLength = _buf._rLength - _buf._wLength;
										Array.Copy(_buf._rBuffer, _buf._wLength, _buf._rBuffer, 0, bufPar._rLength);
										_buf._rLength = bufPar._rLength;
									}
									else
									{
										// Only the echo has arrived: analysis is skipped and,
										// because _rLength is unchanged, the next read appends
										// after it and the check repeats.
										res = TypeError.timeout_error;
										Thread.Sleep(0);
										continue;
									}
								}
							}
							// Any result other than no_error, including "frame not complete yet",
							// leaves bFinish false, so the loop keeps reading until the timeout.
							if ((res = AnalizeBuffer(protoType, bufPar._rBuffer, ref bufPar._rLength, ref strLastError)) == TypeError.no_error)
							{
								bFinish = true;
							}
							break;
						case TypeError.timeout_error:
							// Thread.Sleep(0) only yields the rest of the time slice, so this is a
							// tight polling loop bounded by the timeout check.
							Thread.Sleep(0);
							continue;
						case TypeError.fatal_error:
							strLastError = _tcw.GetStrLastError();
							return res;
						default:
							strLastError = _tcw.GetStrLastError();
							return res;
					}
					if (bFinish)
					{
						break;
					}
					Thread.Sleep(0);
				}
			}
			catch (Exception e)
			{
				ExceptionEx.Informer(e.Message);
				strLastError = e.Message;
				res = TypeError.fatal_error;
				return res;
			}
			return res;
		}

		// Подготовка буфера для передачи
		TypeError PrepareBuffer(ConnectionParams.ProtoType protoType, Buffers bufPar, ref string strLastError)
		{
			int i;
			ushort lrc;
			ushort lenPayload = 0;
			TypeError res = TypeError.no_error;

			// The outgoing frame is always built from offset 0 of _buf._wBuffer.
			_buf._wLength = 0;
			try
			{
				switch (protoType)
				{
					// Free and RTU payloads are copied unchanged; no checksum is added here, so an
					// RTU caller's buffer must already contain its CRC.
					case ConnectionParams.ProtoType._free:
						Array.Copy(bufPar._wBuffer, 0, _buf._wBuffer, 0, bufPar._wLength);
						_buf._wLength = bufPar._wLength;
						break;
					case ConnectionParams.ProtoType._modbusrtu:
						Array.Copy(bufPar._wBuffer, 0, _buf._wBuffer, 0, bufPar._wLength);
						_buf._wLength = bufPar._wLength;
						break;
					case ConnectionParams.ProtoType._modbusascii:
						// The caller's last two bytes are not sent; the checksum covers the first
						// wLength-2 bytes and only its low byte is appended, each binary byte
						// becoming two ASCII characters, so wLength 8 yields 1 + 12 + 2 + 2 = 17
						// bytes.
						lrc = CheckSumm.Crc(bufPar._wBuffer, bufPar._wLength - 2);
						_fixBuffer[0] = (byte)lrc;
						_buf._wBuffer[_buf._wLength] = MARKER_ASCII_START;
						_buf._wLength++;
						for (i = 0; i < bufPar._wLength - 2; i++)
						{
							CodeConverter.BinByteToAsciiByte(bufPar._wBuffer, i, _buf._wBuffer, _buf._wLength);
							_buf._wLength += 2;
						}
						CodeConverter.BinByteToAsciiByte(_fixBuffer, 0, _buf._wBuffer, _buf._wLength);
						_buf._wLength += 2;
						_buf._wBuffer[_buf._wLength] = MARKER_ASCII_END1;
						_buf._wLength++;
						_buf._wBuffer[_buf._wLength] = MARKER_ASCII_END2;
						_buf._wLength++;
						break;
					case ConnectionParams.ProtoType._modbustcp:
						// Six-byte header: transaction id big-endian, two zero bytes, payload
						// length big-endian; the caller's last two bytes are omitted, so wLength 8
						// gives lenPayload 6 and a 12-byte frame.
						_transactionId++;
						lenPayload = (ushort)(bufPar._wLength - 2);
						_buf._wBuffer[_buf._wLength] = (byte)(_transactionId >> 8);
						_buf._wLength++;
						_buf._wBuffer[_buf._wLength] = (byte)(_transactionId & 0x00FF);
						_buf._wLength++;
						_buf._wBuffer[_buf._wLength] = 0;
						_buf._wLength++;
						_buf._wBuffer[_buf._wLength] = 0;
						_buf._wLength++;
						_buf._wBuffer[_buf._wLength] = (byte)(lenPayload >> 8);
						_buf._wLength++;
						_buf._wBuffer[_buf._wLength] = (byte)(lenPayload & 0x00FF);
						_buf._wLength++;
						Array.Copy(bufPar._wBuffer, 0, _buf._wBuffer, _buf._wLength, lenPayload);
						_buf._wLength += lenPayload;
						break;
					case ConnectionParams.ProtoType._ppp:
						// Each escaped byte takes two output bytes, so the payload 01 7E 41
						// becomes 7E 7D 21 7D 5E 41 7F.
						_buf._wBuffer[_buf._wLength] = MARKER_PPP_START;
						_buf._wLength++;
						for (i = 0; i < bufPar._wLength; i++)
						{
							if ((bufPar._wBuffer[i] == MARKER_PPP_START) || (bufPar._wBuffer[i] == MARKER_PPP_END) || (bufPar._wBuffer[i] == MARKER_PPP_ESC) || (bufPar._wBuffer[i] < MARKER_PPP_LESS))
							{
								_buf._wBuffer[_buf._wLength] = MARKER_PPP_REPLACE;
								_buf._wLength++;
								_buf._wBuffer[_buf._wLength] = (byte)(bufPar._wBuffer[i] ^ MARKER_PPP_MASK);
								_buf._wLength++;
							}
							else
							{
								_buf._wBuffer[_buf._wLength] = bufPar._wBuffer[i];
								_buf._wLength++;
							}
						}
						_buf._wBuffer[_buf._wLength] = MARKER_PPP_END;
						_buf._wLength++;
						break;
					default:
						// Transaction returns this error before WriteData, so nothing is sent for
						// an unknown format.
						strLastError = "Неизвестный протокол!";
						res = TypeError.fatal_error;
						break;
				}
			}
			catch (Exception e)
			{
				ExceptionEx.Informer(e.Message);
				strLastError = e.Message;
				res = TypeError.fatal_error;
			}
			return res;
		}

		// Анализ буфера после получения
		TypeError AnalizeBuffer(ConnectionParams.ProtoType protoType, byte[] buffer, ref int nBytesRead, ref string strLastError)
		{
			// Each checker returns timeout_error while the data is incomplete or invalid, which
			// Transaction treats as "keep reading".
			TypeError res = TypeError.timeout_error;
			try
			{
				switch (protoType)
				{
					case ConnectionParams.ProtoType._free:
						res = AnalizeBuffer_Free(buffer, ref nBytesRead, ref strLastError);
						break;
					case ConnectionParams.ProtoType._modbusrtu:
						res = AnalizeBuffer_ModbusRTU(buffer, ref nBytesRead, ref strLastError);
						break;
					case ConnectionParams.ProtoType._modbusascii:
						res = AnalizeBuffer_ModbusASCII(buffer, ref nBytesRead, ref strLastError);
						break;
					case ConnectionParams.ProtoType._modbustcp:
						res = AnalizeBuffer_ModbusTCP(buffer, ref nBytesRead, ref strLastError);
						break;
					case ConnectionParams.ProtoType._ppp:
						res = AnalizeBuffer_PPP(buffer, ref nBytesRead, ref strLastError);
						break;
					default:
						strLastError = "Неизвестный протокол!";
						res = TypeError.fatal_error;
						break;
				}
			}
			catch (Exception e)
			{
				ExceptionEx.Informer(e.Message);
				strLastError = e.Message;
				res = TypeError.fatal_error;
			}
			return res;
		}
		/// <summary>
		/// Accepts whatever has been received so far, after echo removal, on the first successful
		/// read.
		/// </summary>
		TypeError AnalizeBuffer_Free(byte[] buffer, ref int nBytesRead, ref string strLastError)
		{
			TypeError res = TypeError.no_error;
			Array.Copy(_buf._rBuffer, 0, buffer, 0, _buf._rLength);
			nBytesRead = _buf._rLength;
			return res;
		}
		/// <summary>
		/// The CRC16 is computed over all but the last two bytes and compared with those two read
		/// by BitConverter in machine byte order.
		/// </summary>
		TypeError AnalizeBuffer_ModbusRTU(byte[] buffer, ref int nBytesRead, ref string strLastError)
		{
			bool bOk = false;
			ushort wCorrectCrc = 0;
			ushort wCrc = 0;
			ushort wrCount;
			TypeError res = TypeError.timeout_error;

			// Минимальный ответ: адрес (1 байт) + код функции (1 байт) + код исключения (1 байт) + КС (2 байта) = 5 байт
			if (_buf._rLength >= 5)
			{
					wCorrectCrc = CheckSumm.Crc16(_buf._rBuffer, _buf._rLength - 2);
					wCrc = BitConverter.ToUInt16(_buf._rBuffer, _buf._rLength - 2);
					if (wCorrectCrc == wCrc)
					{
						if (!_ctrlRtuLogic)
						{
							res = TypeError.no_error;
							Array.Copy(_buf._rBuffer, 0, buffer, 0, _buf._rLength);
							nBytesRead = _buf._rLength;
						}
						else
						{
							// The expected reply length depends on the function code in byte 1 of
							// the sent frame; a reply whose function byte carries the error bit is
							// accepted at any length of at least 5.
							switch (_buf._wBuffer[1])
							{
								case ModbusProtocol.FUNCTION_03:
								case ModbusProtocol.FUNCTION_04:
									if ((_buf._rBuffer[1] & ModbusProtocol.error_modbus) > 0)
									{
										bOk = true;		// Исключение
									}
									else
									{
										// Register count is request bytes 4-5, big-endian; a count
										// of 3 expects 3 * 2 + 5 = 11 bytes.
										wrCount = (ushort)((_buf._wBuffer[4] << 8) + _buf._wBuffer[5]);
										// Адрес (1 байт) + код функции (1 байт) + кол-во байт данных (1 байт) + данные (2 * wReadCount) + КС (2 байта) = 5 + 2 * wReadCount
											if (_buf._rLength == wrCount * 2 + 5)
											{
												bOk = true;
											}
									}
									break;
								case ModbusProtocol.FUNCTION_10:
									if ((_buf._rBuffer[1] & ModbusProtocol.error_modbus) > 0)
									{
										bOk = true;		// Исключение
									}
									else if (_buf._rLength == 8)
									{
										bOk = true;
									}
									break;
								case ModbusProtocol.FUNCTION_48:
									// Request bytes 12-13 must equal reply bytes 4-5 first; then a
									// count of 0 expects 8 bytes and a count of 4 expects 4 * 2 +
									// 8 = 16.
									if ((_buf._wBuffer[12] == _buf._rBuffer[4]) && (_buf._wBuffer[13] == _buf._rBuffer[5]))
									{
										if ((_buf._rBuffer[1] & ModbusProtocol.error_modbus) > 0)
										{
											bOk = true;		// Исключение
										}
										else
										{
											wrCount = (ushort)((_buf._wBuffer[4] << 8) + _buf._wBuffer[5]);
												if (wrCount == 0)
												{
													if (_buf._rLength == 8)
													{
														bOk = true;
													}
												}
												else if (_buf._rLength == wrCount * 2 + 8)
												{
													bOk = true;
												}
										}
									}
									break;
								default:
									// For other function codes the CRC alone decides.
									bOk = true;
									break;
							}
							if (bOk)
							{
								// The reply is copied out only once its length matches; until then
								// timeout_error makes Transaction read more.
								res = TypeError.no_error;
								Array.Copy(_buf._rBuffer, 0, buffer, 0, _buf._rLength);
								nBytesRead = _buf._rLength;
							}
						}
					}
			}
			return res;
		}
		TypeError AnalizeBuffer_ModbusASCII(byte[] buffer, ref int nBytesRead, ref string strLastError)
		{
			// The scan keeps the last start marker and needs END1 then END2 after it; a later
			// start marker sets rFound back to 1.
			int rFound = 0, i, posStart = -1, posEnd = -1;
			ushort wCorrectCrc = 0, wCrc = 0;
			TypeError res = TypeError.timeout_error;

			if (_buf._rLength >= 5)
			{
				for (i = 0; i < _buf._rLength; i++)
				{
					switch (_buf._rBuffer[i])
					{
						case MARKER_ASCII_START:
							rFound = 1;
							posStart = i;
							break;
						case MARKER_ASCII_END1:
							if (rFound == 1)
							{
								rFound = 2;
							}
							break;
						case MARKER_ASCII_END2:
							if (rFound == 2)
							{
								rFound = 3;
								posEnd = i;
							}
							break;
					}
				}
				if (rFound == 3 && posStart != -1 && posEnd != -1)
				{
					if (posEnd > posStart)
					{
						// Hex characters between the start marker and CR; e.g. a start at 0 and LF
						// at 16 gives 14 characters, decoded into 7 bytes whose last is the
						// checksum of the first 6.
						int nReply = posEnd - posStart - 2;
						nBytesRead = 0;
						for (i = 0; i < nReply; i += 2)
						{
							CodeConverter.AsciiByteToBinByte(_buf._rBuffer, posStart + 1 + i, buffer, nBytesRead);
							nBytesRead++;
						}
						wCorrectCrc = CheckSumm.Crc(buffer, nBytesRead - 1);
						wCrc = buffer[nBytesRead - 1];
						if (wCorrectCrc == wCrc)
						{
							res = TypeError.no_error;
						}
					}
				}
			}
			return res;
		}
		TypeError AnalizeBuffer_ModbusTCP(byte[] buffer, ref int nBytesRead, ref string strLastError)
		{
			ushort tid, lp;
			TypeError res = TypeError.timeout_error;

			// The header is needed first; lp from bytes 4-5 is the payload length, so lp 5 waits
			// for 11 bytes.
			if (_buf._rLength >= 6)
			{
				tid = (ushort)((_buf._rBuffer[0] << 8) + _buf._rBuffer[1]);
				lp = (ushort)((_buf._rBuffer[4] << 8) + _buf._rBuffer[5]);
				// Кадр TCP - слишком короткий?
				if (_buf._rLength >= (6 + lp))
				{
					// Это наш ответ?
					if (tid == _transactionId)
					{
						res = TypeError.no_error;
						Array.Copy(_buf._rBuffer, 6, buffer, 0, lp);
						nBytesRead = lp;
					}
				}
			}
			return res;
		}
		TypeError AnalizeBuffer_PPP(byte[] buffer, ref int nBytesRead, ref string strLastError)
		{
			int rFound = 0, i, posStart = -1, posEnd = -1;
			ushort wCorrectCrc = 0, wCrc = 0;
			TypeError res = TypeError.timeout_error;

			// Uses the last start marker and the first end marker after it.
			if (_buf._rLength > 3)
			{
				for (i = 0; i < _buf._rLength; i++)
				{
					switch (_buf._rBuffer[i])
					{
						case MARKER_PPP_START:
							rFound = 1;
							posStart = i;
							break;
						case MARKER_PPP_END:
							if (rFound == 1)
							{
								rFound = 2;
								posEnd = i;
							}
							break;
						default:
							break;
					}
				}
				if (rFound == 2 && posStart != -1 && posEnd != -1)
				{
					if (posEnd > posStart)
					{
						int nReply = posEnd - posStart - 1;
						nBytesRead = 0;
						for (i = 0; i < nReply; i++)
						{
							// Заменяем маркер замены
							if (_buf._rBuffer[posStart + 1 + i] == MARKER_PPP_REPLACE)
							{
								buffer[nBytesRead] = (byte)(_buf._rBuffer[posStart + 1 + i + 1] ^ MARKER_PPP_MASK);
								nBytesRead++;
								i++;
							}
							else
							{
								buffer[nBytesRead] = _buf._rBuffer[posStart + 1 + i];
								nBytesRead++;
							}
						}
						// The last two decoded bytes are the CRC16 of the rest, read in machine
						// byte order.
						wCorrectCrc = CheckSumm.Crc16(buffer, nBytesRead - 2);
						wCrc = BitConverter.ToUInt16(buffer, nBytesRead - 2);
						// Принятое значение КС16 сопоставляем с истинным
						if (wCorrectCrc == wCrc)
						{
							res = TypeError.no_error;
						}
					}
				}
			}
			return res;
		}
	}
}
