/*
 * Builds Modbus request frames, sends them through a TransmitProtocol, checks the replies and
 * copies register data back to the caller. The public entry points ReadModbus_03_04,
 * WriteModbus_10, ReadWriteModbus_48 and ReadModbus_14 split large requests into chunks and fill a
 * ModbusProtocolParams object for each chunk. Transaction takes that object, builds the frame into
 * the shared Buffers write area with one of the CreateModbus_* builders, and retries the exchange
 * on timeout. CommonAnalyse then checks the reply in the read area against the request still held
 * in the write area. Register data lives in caller arrays low byte first and goes on the wire high
 * byte first.
 */
namespace ProtocolNamespace
{
	using System;
	using System.Windows.Forms;
	
	internal class ModbusProtocol
	{
		/// <summary>
		/// Each function code constant is named by its hexadecimal value and holds the decimal
		/// equal, so FUNCTION_10 is 16, FUNCTION_14 is 20 and FUNCTION_48 is 72.
		/// </summary>
		public const byte 	FUNCTION_03 = 3;
		public const byte 	FUNCTION_04 = 4;
		public const byte 	FUNCTION_10 = 16;
		public const byte 	FUNCTION_14 = 20;
		public const byte 	FUNCTION_48 = 72;
		
		public const ushort DEFAULT_MODBUS_SIZE = 256;
		
		/// <summary>
		/// These are the chunk limits used by ReadModbus_03_04 and WriteModbus_10. They match the
		/// Modbus limits of 125 registers per read and 123 registers per multiple-register write.
		/// </summary>
		public const ushort MAX_ENABLE_0X03_REGISTERS = 125;
		public const ushort MAX_ENABLE_0X10_REGISTERS = 123;
		
		/// <summary>
		/// These counts are taken away from the buffer capacity, in registers, when
		/// ReadWriteModbus_48 sizes its read and write chunks.
		/// </summary>
		public const ushort SERVICE_READ_0X48_REGISTERS  = 4;
		public const ushort SERVICE_WRITE_0X48_REGISTERS = 8;
		
		// Коды ошибок приведены в Modbus Application Protocol Specification, V 1.1b, стр. 44
		
		public const byte no_error                               = 0;		// Нет ошибки (Нормально)
		public const byte illegal_function                       = 1;		// Принятый код функции не может быть обработан.
		public const byte illegal_data_address                   = 2;		// Адрес данных, указанный в запросе, не доступен.
		public const byte illegal_data_value                     = 3;		// Значение, содержащееся в поле данных запроса, является не допустимой величиной.
		public const byte slave_device_failure                   = 4;		// Невосстанавливаемая ошибка имела место, пока ведомое устройство пыталось выполнить затребованное действие.
		public const byte acknowledge                            = 5;		// Ведомое устройство приняло запрос и обрабатывает его, но это требует много времени. Этот ответ предохраняет ведущее устройство от генерации ошибки временного ограничения. 
		public const byte slave_device_busy                      = 6;		// Ведомое устройство занято обработкой команды. Ведущее устройство должно повторить сообщение позже, когда ведомое освободится. 
		public const byte empty1                                 = 7;		// Зарезервированный код ошибки
		public const byte memory_parity_error                    = 8;		// Ведомое устройство при чтении расширенной памяти обнаружило ошибку паритета. Ведущее устройство может повторить запрос, но обычно в таких случаях требуется ремонт. 
		public const byte empty2                                 = 9;		// Зарезервированный код ошибки
		public const byte gateway_path_anavalible                = 10;		// Шлюз запрограммирован для объединения запросов с ответом. Обычно указывает, что шлюз ошибочно НЕ сконфигурирован или перегружен. 
		public const byte gateway_target_device_failure_to_responde = 11;	// Подчиненное устройство не отвечает на сообщения шлюза. Как следствие, транзакция не заполняется. 
		
		/// <summary>
		/// CommonAnalyse tests this bit in the reply's function byte to spot an exception reply.
		/// Transaction and CommonAnalyse also store this value in errorcode when they detect a
		/// local protocol failure.
		/// </summary>
		public const byte error_modbus                           = 0x80;	// Ошибка ModBus
		
		/// <summary>
		/// Writes an eight-byte read request into bufPar._wBuffer: address, function, start
		/// register and register count (both big-endian), then the CRC. Any exception is logged,
		/// passed to Informer and returned as fatal_error.
		/// </summary>
		private static CommunicationsNamespace.TypeError CreateModbus_03_04(byte netAddr, byte func, ushort Addr, ushort Regs, Buffers bufPar, CommonNamespace.ILogger ilogger)
		{
			ushort crc;
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			try
			{
				bufPar._wLength=0;
				bufPar._wBuffer[0] = netAddr;
				bufPar._wBuffer[1] = func;
				bufPar._wBuffer[2] = (byte)(Addr>>8);
				bufPar._wBuffer[3] = (byte)Addr;
				bufPar._wBuffer[4] = (byte)(Regs>>8);
				bufPar._wBuffer[5] = (byte)Regs;
				bufPar._wLength = 6;
			
				// The CRC covers the six header bytes and is appended low byte first, unlike the
				// big-endian fields before it.
				crc = CommonNamespace.CheckSumm.Crc16(bufPar._wBuffer, bufPar._wLength);
				bufPar._wBuffer[6] = (byte)crc;
				bufPar._wBuffer[7] = (byte)(crc>>8);
				bufPar._wLength += 2;
			}
			catch(Exception e)
			{
				ilogger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, e.Message);
				CommonNamespace.ExceptionEx.Informer(e.Message);
				err = CommunicationsNamespace.TypeError.fatal_error;
			}

			return err;
		}
		
		/// <summary>
		/// Builds a write-multiple-registers frame from a seven-byte header, RegsW register pairs
		/// taken from src at srcoffset, and a CRC appended low byte first.
		/// </summary>
		private static CommunicationsNamespace.TypeError CreateModbus_10(byte netAddr, ushort AddrW, ushort RegsW, byte[] src, int srcoffset, Buffers bufPar, CommonNamespace.ILogger ilogger)
		{
			int i;
			ushort crc = 0;
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			try
			{
				bufPar._wLength=0;
				bufPar._wBuffer[0] = netAddr;
				bufPar._wBuffer[1] = FUNCTION_10;
				bufPar._wBuffer[2] = (byte)(AddrW>>8);
				bufPar._wBuffer[3] = (byte)AddrW;
				bufPar._wBuffer[4] = (byte)(RegsW>>8);
				bufPar._wBuffer[5] = (byte)RegsW;
				// The byte count is a single byte, so it holds at most 255. The 123-register cap
				// in WriteModbus_10 keeps it in range (123 × 2 = 246).
				bufPar._wBuffer[6] = (byte)(RegsW*2);
				bufPar._wLength = 7;
				
				// src holds each register low byte first, and each pair is swapped so the wire
				// carries the high byte first. For example, src bytes 0x34,0x12 are sent as
				// 0x12,0x34.
				for(i=0; i<RegsW; i++)
				{
					bufPar._wBuffer[bufPar._wLength	] = src[srcoffset+i*2+1];
					bufPar._wBuffer[bufPar._wLength+1] = src[srcoffset+i*2];
					bufPar._wLength += 2;
				}
				
				crc = CommonNamespace.CheckSumm.Crc16(bufPar._wBuffer, bufPar._wLength);
				
				bufPar._wBuffer[bufPar._wLength	] = (byte)crc;
				bufPar._wBuffer[bufPar._wLength+1] = (byte)(crc>>8);
				bufPar._wLength += 2;
			}
			catch(Exception e)
			{
				ilogger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, e.Message);
				CommonNamespace.ExceptionEx.Informer(e.Message);
				err = CommunicationsNamespace.TypeError.fatal_error;
			}
			
			return err;
		}
		
		/// <summary>
		/// Builds a combined write-and-read frame. The 14-byte header holds the read address and
		/// count, the write address and count, a two-byte write byte count and the transaction id,
		/// all big-endian. The write data and the CRC follow.
		/// </summary>
		private static CommunicationsNamespace.TypeError CreateModbus_48(byte netAddr, ushort AddrR, ushort RegsR, ushort AddrW, ushort RegsW, byte[] src, int srcoffset, Buffers bufPar, ref ushort transactionId, CommonNamespace.ILogger ilogger)
		{
			int i;
			ushort crc = 0;
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			// The id is incremented before the frame is built. Transaction rebuilds the frame on
			// every retry, so each attempt carries a new id. The counter wraps as a ushort.
			transactionId++;
			try
			{
				bufPar._wLength=0;
				bufPar._wBuffer[0] = netAddr;
				bufPar._wBuffer[1] = FUNCTION_48;
				bufPar._wBuffer[2] = (byte)(AddrR>>8);
				bufPar._wBuffer[3] = (byte)AddrR;
				bufPar._wBuffer[4] = (byte)(RegsR>>8);
				bufPar._wBuffer[5] = (byte)RegsR;
				bufPar._wBuffer[6] = (byte)(AddrW>>8);
				bufPar._wBuffer[7] = (byte)AddrW;
				bufPar._wBuffer[8] = (byte)(RegsW>>8);
				bufPar._wBuffer[9] = (byte)RegsW;
				bufPar._wBuffer[10] = (byte)((RegsW*2)>>8);
				bufPar._wBuffer[11] = (byte)(RegsW*2);
				bufPar._wBuffer[12] = (byte)(transactionId>>8);
				bufPar._wBuffer[13] = (byte)transactionId;
				bufPar._wLength = 14;
				
				for(i=0; i<RegsW; i++)
				{
					bufPar._wBuffer[bufPar._wLength	+0] = src[srcoffset+i*2+1];
					bufPar._wBuffer[bufPar._wLength+1] = src[srcoffset+i*2];
					bufPar._wLength += 2;
				}
				
				crc = CommonNamespace.CheckSumm.Crc16(bufPar._wBuffer, bufPar._wLength);
				
				bufPar._wBuffer[bufPar._wLength	+0] = (byte)crc;
				bufPar._wBuffer[bufPar._wLength+1] = (byte)(crc>>8);
				bufPar._wLength += 2;
			}
			catch(Exception e)
			{
				ilogger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, e.Message);
				CommonNamespace.ExceptionEx.Informer(e.Message);
				err = CommunicationsNamespace.TypeError.fatal_error;
			}
			return err;
		}
		
		/// <summary>
		/// Builds a Read File Record request with one sub-request: byte count 7 (reference type
		/// plus three two-byte fields), reference type 6, then file number, record number and
		/// record length. With the CRC the frame is 12 bytes long.
		/// </summary>
		private static CommunicationsNamespace.TypeError CreateModbus_14(byte netAddr, ushort fileno, ushort recno, ushort reclen, Buffers bufPar, CommonNamespace.ILogger ilogger)
		{
			ushort crc = 0;
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			try
			{
				bufPar._wLength=0;
				bufPar._wBuffer[0] = netAddr;
				bufPar._wBuffer[1] = FUNCTION_14;
				bufPar._wBuffer[2] = 7;
				bufPar._wBuffer[3] = 6;
				bufPar._wBuffer[4] = (byte)(fileno>>8);
				bufPar._wBuffer[5] = (byte)fileno;
				bufPar._wBuffer[6] = (byte)(recno>>8);
				bufPar._wBuffer[7] = (byte)recno;
				bufPar._wBuffer[8] = (byte)(reclen>>8);
				bufPar._wBuffer[9] = (byte)reclen;
				bufPar._wLength = 10;
			
				crc = CommonNamespace.CheckSumm.Crc16(bufPar._wBuffer, bufPar._wLength);
				bufPar._wBuffer[10] = (byte)crc;
				bufPar._wBuffer[11] = (byte)(crc>>8);
				bufPar._wLength += 2;
			}
			catch(Exception e)
			{
				ilogger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, e.Message);
				CommonNamespace.ExceptionEx.Informer(e.Message);
				err = CommunicationsNamespace.TypeError.fatal_error;
			}

			return err;
		}
		
		/// <summary>
		/// Runs one request/reply exchange for the frame described by par. It builds the frame,
		/// sends it up to repeatCnt times while the transport times out, validates the reply with
		/// CommonAnalyse, and on success copies RegsR registers into par.dest. errorcode receives
		/// the device or protocol error code.
		/// </summary>
		private static CommunicationsNamespace.TypeError Transaction(ModbusProtocolParams par, ref byte errorcode, ModbusExtendErrors extErrors)
		{
			int i;
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			string errmes = "";
			bool is_answering = false; // подразумевается ответ с данными
			byte b;
			CommonNamespace.ILogger ilogger = par.tp.GetILogger();
			
			try
			{
				for(i=0; i<par.repeatCnt; i++)
				{
					// The frame is rebuilt inside the retry loop, so a 0x48 retry is sent with a
					// new transaction id rather than the old one.
					switch(par.func)
					{
											// Чтение
						case FUNCTION_03:
						case FUNCTION_04:
							if((err=CreateModbus_03_04(par.netAddr,
							                           par.func,
							                           par.AddrR,
							                           par.RegsR,
							                           par.bufPar,
							                           ilogger)) != CommunicationsNamespace.TypeError.no_error) return err;
							break;
							
											// Запись
						case FUNCTION_10:
							if((err=CreateModbus_10(par.netAddr,
							                        par.AddrW,
							                        par.RegsW,
							                        par.src,
							                        par.srcoffset,
							                        par.bufPar,
							                        ilogger)) != CommunicationsNamespace.TypeError.no_error) return err;
							break;
							
											// Запись-чтение
						case FUNCTION_48:
							if((err=CreateModbus_48(par.netAddr,
							                        par.AddrR,
							                        par.RegsR,
							                        par.AddrW,
							                        par.RegsW,
							                        par.src,
							                        par.srcoffset,
							                        par.bufPar,
							                        ref par.tp._transactionId,
							                        ilogger)) != CommunicationsNamespace.TypeError.no_error) return err;
							break;
							
											// Чтение файла
						case FUNCTION_14:
							if((err=CreateModbus_14(par.netAddr,
							                        par.Fileno,
							                        par.Recno,
							                        par.RegsR,
							                        par.bufPar,
							                        ilogger)) != CommunicationsNamespace.TypeError.no_error) return err;
							break;
							
						// An unknown function code fails before anything is sent.
						default:
							ilogger.AddMessage(CommunicationsNamespace.ClassError.protocol_error, 2, "Недопустимый код функции!");
							err = CommunicationsNamespace.TypeError.fatal_error;
							errorcode = error_modbus;
							return err;
					}
					
					// tp.Transaction sends the write buffer and fills the read buffer and
					// _rLength. Only its TypeError result decides what happens next.
					err = par.tp.Transaction(par.bufPar, 
					                         par.repeatTimeout,
					                         par.protoType,
					                         ref errmes);
					
					switch(err)
					{
						// A timeout starts the next attempt. If the last attempt also times out,
						// the loop ends with timeout_error, the analysis is skipped and that error
						// is returned.
						case CommunicationsNamespace.TypeError.timeout_error:
							break; // Повторяем
							
						case CommunicationsNamespace.TypeError.no_error:
							// Setting i to repeatCnt makes this pass the last one, so a good reply
							// stops the retries.
							i = par.repeatCnt;
							break;
							
						case CommunicationsNamespace.TypeError.fatal_error:
							return err;
						
						// Any error other than a timeout is returned at once, without a retry.
						default:
							return err;
					} // switch(err)
				} // for(i...)
				
				if(err == CommunicationsNamespace.TypeError.no_error)
				{
					if((err=CommonAnalyse(par.protoType,
					                      par.bufPar, 
					                      ref errorcode, 
					                      ilogger,
					                      extErrors)) == CommunicationsNamespace.TypeError.no_error)
					{
						// Data is copied from a fixed header offset for each function: 3 for
						// 0x03/0x04 (address, function, byte count), 6 for 0x48, and 5 for 0x14
						// (address, function, response length, file response length, reference
						// type). For example, with RegsR = 2 on a 0x03 reply, bytes 3 to 6 go to
						// dest.
						switch(par.func)
						{
												// Чтение
							case FUNCTION_03:
							case FUNCTION_04:
								if(par.RegsR > 0)
								{
									Array.Copy(par.bufPar._rBuffer, 3,
											   par.dest, par.destoffset,
											   par.RegsR*2);
									is_answering = true;
								}
								break;
								
												// Запись
							case FUNCTION_10:
								break;
								
												// Запись-чтение
							case FUNCTION_48:
								if(par.RegsR > 0)
								{
									Array.Copy(par.bufPar._rBuffer, 6,
											   par.dest, par.destoffset,
											   par.RegsR*2);
									is_answering = true;
								}
								break;
								
												// Чтение файла
							case FUNCTION_14:
								if(par.RegsR > 0)
								{
									Array.Copy(par.bufPar._rBuffer, 5,
											   par.dest, par.destoffset,
											   par.RegsR*2);
									is_answering = true;
								}
								break;
								
							default:
								ilogger.AddMessage(CommunicationsNamespace.ClassError.protocol_error, 2, "Недопустимый код функции!");
								err = CommunicationsNamespace.TypeError.fatal_error;
								errorcode = error_modbus;
								break;
						} // switch(par.func)
					
												// Перестановка байтов данных для
												// корректной подстановки при чтении
						if(is_answering)
						{
							for(i=0; i<par.RegsR; i++)
							{
								b = par.dest[par.destoffset+i*2   ];
								par.dest[par.destoffset + i*2 + 0] = par.dest[par.destoffset+i*2+1];
								par.dest[par.destoffset + i*2 + 1] = b;
							}
						}
					} // if((err=CommonAnalyse( )) == CommunicationsNamespace.TypeError.no_error)
				} // if(err == CommunicationsNamespace.TypeError.no_error)
			}
			catch(Exception e)
			{
				// An exception here, such as dest being too short for Array.Copy, becomes
				// fatal_error. errorcode keeps whatever CommonAnalyse set.
				CommonNamespace.ExceptionEx.Informer(e.Message);
				errmes = e.Message;
				err = CommunicationsNamespace.TypeError.fatal_error;
			}

			return err;
		}
		
		/// <summary>
		/// Validates the reply in _rBuffer against the request still in _wBuffer. It handles an
		/// exception reply first, then checks the expected length for each function and the echoed
		/// function code. Every failure is logged and returned as fatal_error, with errorcode set.
		/// </summary>
		private static CommunicationsNamespace.TypeError CommonAnalyse(TransmitNamespace.ConnectionParams.ProtoType protoType, 
		                                                               Buffers bufPar, 
		                                                               ref byte errorcode, 
		                                                               CommonNamespace.ILogger ilogger,
		                                                               ModbusExtendErrors extErrors)
		{
			int i;
			string errmes = "";
			ushort correctlen = 0;
			
			// errorcode is cleared first, so a reply that passes every check leaves it at
			// no_error.
			errorcode = no_error;
			
			if((bufPar._rBuffer[1] & error_modbus) != 0)
			{
					// Обработка служебной ошибки в 72-й функции:
					if((bufPar._rBuffer[1] & 0x7f) == ModbusProtocol.FUNCTION_48)
					{
						// In a 0x48 exception reply the code is taken from byte 2, or from byte 3
						// when byte 2 is zero. Other functions use the standard exception code in
						// byte 2.
						if(bufPar._rBuffer[2] != 0)
						{
							errorcode = bufPar._rBuffer[2];
						}
						else
						{
							errorcode = bufPar._rBuffer[3];
						}
					}
					else
					{
						errorcode = bufPar._rBuffer[2];
					}
				
				switch(errorcode)
				{
					case illegal_function:
						errmes = "Недопустимая функция ModBus!";
						break;
						
					case illegal_data_address:
						errmes = "Недопустимый адрес в запросе!";
						break;
						
					case illegal_data_value:
						errmes = "Недопустимые значения в поле данных запроса!";
						break;
						
					case slave_device_failure:
						errmes = "Устройство не может выполнить операцию!";
						break;
						
					case acknowledge:
						errmes = "Устройство уведомило о том, что запрос обработан, но выполнение займет длительное время!";
						break;
						
					case slave_device_busy:
						errmes = "Запрос не может быть обработан сейчас, повторите запрос позднее!";
						break;
						
					case memory_parity_error:
						errmes = "Обнаружена ошибка четности при чтении памяти!";
						break;
					
					case gateway_path_anavalible:
						errmes = "Gateway path anavalible!";
						break;
					
					case gateway_target_device_failure_to_responde:
						errmes = "Gateway target device failure to responde!";
						break;
						
					// An exception reply whose code is zero logs nothing, but it still returns
					// fatal_error below.
					case no_error:
						break;
						
					default:
						// Codes not handled above are searched in extErrors by index, and the
						// first match gives the message. Otherwise a generic message with the
						// numeric code is logged.
						for(i=0; i<extErrors.Count; i++)
						{
							if(extErrors.GetCode(i) == errorcode)
							{
								errmes = extErrors.GetStr(i);
								break;
							}
						}
						if(errmes == "")
						{
							errmes = string.Format("Устройство вернуло необрабатываемый код ошибки (код {0})!", errorcode);
						}
						break;
				} // switch(errorcode)
				
				if(errmes != "")
				{
					ilogger.AddMessage(CommunicationsNamespace.ClassError.protocol_error, 0, errmes);
				}

				// Every exception reply is fatal. Because it is not a timeout, Transaction never
				// retries it.
				return CommunicationsNamespace.TypeError.fatal_error;
			} // if((bufPar._rBuffer[1] & error_modbus) != 0)

			// This switch works out the expected total reply length. The register count is read
			// back from the request buffer, not from the reply.
			switch(bufPar._rBuffer[1])
			{
												// Чтение
				case FUNCTION_03:
				case FUNCTION_04:
					// For example, a request for 10 registers expects 10 × 2 + 5 = 25 bytes:
					// address, function, byte count, the data and a two-byte CRC.
					correctlen = (ushort)((bufPar._wBuffer[4] << 8 | bufPar._wBuffer[5]));

					correctlen *= 2;
					correctlen += 5;
					break;
					
												// Запись
				case FUNCTION_10:
					// A 0x10 reply echoes the start address and register count in 8 bytes
					// including the CRC. Bytes 2 to 5 must equal the request bytes.
					correctlen = 8;
					if(bufPar._rBuffer[2] != bufPar._wBuffer[2] ||
					   bufPar._rBuffer[3] != bufPar._wBuffer[3] ||
						bufPar._rBuffer[4] != bufPar._wBuffer[4] ||
					   bufPar._rBuffer[5] != bufPar._wBuffer[5])
					{
						ilogger.AddMessage(CommunicationsNamespace.ClassError.protocol_error, 1, "Неправильный формат ответа для функции 0x10!");
						errorcode = error_modbus;
						
						return CommunicationsNamespace.TypeError.fatal_error;;
					}
				
					break;
					
												// Запись-чтение
				case FUNCTION_48:
					// In a 0x48 request, bytes 4 and 5 hold RegsR. The expected length is the data
					// plus 6 header bytes plus 2 CRC bytes, so RegsR = 4 gives 16.
					correctlen = (ushort)((bufPar._wBuffer[4] << 8 | bufPar._wBuffer[5])); // RegsR

					correctlen *= 2;
					correctlen += 6;
					correctlen += 2;
					break;
					
												// Чтение файла
				case FUNCTION_14:
					// For 0x14, correctlen stays 0, and the length mismatch below is ignored for
					// this function.
					break;
				
				default:
					ilogger.AddMessage(CommunicationsNamespace.ClassError.protocol_error, 2, string.Format("Необрабатываемый код функции при анализе ответа (код {0})!", bufPar._rBuffer[1]));
					errorcode = error_modbus;
					return CommunicationsNamespace.TypeError.fatal_error;
			} // switch(bufPar._rBuffer[1])
			
			// This comparison runs after the switch, so a reply with an unknown function code is
			// reported as unhandled before it is reported as a mismatch.
			if(bufPar._rBuffer[1] != bufPar._wBuffer[1])
			{
				ilogger.AddMessage(CommunicationsNamespace.ClassError.protocol_error, 2, "Неправильный код функции в ответе!");
				errorcode = error_modbus;
				return CommunicationsNamespace.TypeError.fatal_error;
			}
			
			// The expected length is reduced by one for Modbus ASCII and by two for Modbus TCP, so
			// _rLength from the transport must follow that rule. For example, a 25-byte RTU read
			// is expected as 24 bytes in ASCII and 23 in TCP.
			if(protoType == TransmitNamespace.ConnectionParams.ProtoType._modbusascii)
			{
				correctlen--;
			}
			else
				if(protoType == TransmitNamespace.ConnectionParams.ProtoType._modbustcp)
				{
					correctlen-=2;
				}
			
			if(correctlen != bufPar._rLength)
			{
				if(bufPar._rBuffer[1] != FUNCTION_14)
				{
					errmes = string.Format("Принято неверное количество байт данных (принято {0}, ожидалось {1})!", bufPar._rLength, correctlen);
					ilogger.AddMessage(CommunicationsNamespace.ClassError.protocol_error, 1, errmes);
					errorcode = error_modbus;
					return CommunicationsNamespace.TypeError.fatal_error;
				}
			}
			
			return CommunicationsNamespace.TypeError.no_error;
		}
		
		/// <summary>
		/// Reads Regs registers starting at Addr into dest, in chunks of at most 125 registers, one
		/// Transaction per chunk. It stops at the first failing chunk, so dest may already hold
		/// earlier chunks. With Regs = 0 nothing is sent and no_error is returned.
		/// </summary>
		internal static CommunicationsNamespace.TypeError ReadModbus_03_04(TransmitProtocol tp, 
		                                                                   TransmitNamespace.ConnectionParams.ProtoType protoType, 
		                                                                   int repeatTimeout,
		                                                                   int repeatCnt,
		                                                                   Buffers bufPar,
		                                                                   byte netAddr,
		                                                                   byte func,
		                                                                   ushort Addr,
		                                                                   ushort Regs,
		                                                                   byte[] dest,
		                                                                   ref byte errorcode,
		                                                                   ModbusExtendErrors extErrors)
		{
			ushort addr = Addr;
			ushort regs1 = Regs;
			ushort regs = Regs;
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			ModbusProtocolParams par = new ModbusProtocolParams();
			
			for(;regs>0;)
			{
				if(regs > MAX_ENABLE_0X03_REGISTERS)
				{
					regs1 = MAX_ENABLE_0X03_REGISTERS;
				}
				else
				{
					regs1 = regs;
				}
				
				par.netAddr = netAddr;
				par.func = func;
				par.AddrR = addr;
				par.RegsR = regs1;
				par.AddrW = 0;
				par.RegsW = 0;
				par.src = null;
				par.srcoffset = 0;
				par.dest = dest;
				// The offset counts the bytes already read. With Regs = 300 the chunks are 125,
				// 125 and 50 registers at Addr, Addr+125 and Addr+250, with dest offsets 0, 250
				// and 500.
				par.destoffset = (Regs-regs)*2;
				par.bufPar = bufPar;
				par.tp = tp;
				par.protoType = protoType;
				par.repeatTimeout =repeatTimeout;
				par.repeatCnt = repeatCnt;
				
				err = Transaction(par, ref errorcode, extErrors);
				
				if(err != CommunicationsNamespace.TypeError.no_error) return err;
				
				addr += regs1;
				regs -= regs1;
			}
			
			return err;
		}
		
		/// <summary>
		/// Writes Regs registers from src, starting at byte srcoffset, in chunks of at most 123
		/// registers. func is passed through unchanged, and Transaction builds the frame for that
		/// code.
		/// </summary>
		internal static CommunicationsNamespace.TypeError WriteModbus_10(TransmitProtocol tp, 
		                                                                 TransmitNamespace.ConnectionParams.ProtoType protoType,
		                                                                 int repeatTimeout,
		                                                                 int repeatCnt,
		                                                                 Buffers bufPar,
		                                                                 byte netAddr,
		                                                                 byte func,
		                                                                 ushort Addr,
		                                                                 ushort Regs,
		                                                                 byte[] src,
		                                                                 ushort srcoffset,
		                                                                 ref byte errorcode,
		                                                                 ModbusExtendErrors extErrors)
		{
			ushort addr = Addr;
			ushort regs1 = Regs;
			ushort regs = Regs;
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			ModbusProtocolParams par = new ModbusProtocolParams();

			for(;regs>0;)
			{
				if(regs > MAX_ENABLE_0X10_REGISTERS)
				{
					regs1 = MAX_ENABLE_0X10_REGISTERS;
				}
				else
				{
					regs1 = regs;
				}
				
				par.netAddr = netAddr;
				par.func = func;
				par.AddrR = 0;
				par.RegsR = 0;
				par.AddrW = addr;
				par.RegsW = regs1;
				par.src = src;
				// For example, with Regs = 250 the chunks are 123, 123 and 4 registers, read from
				// srcoffset, srcoffset+246 and srcoffset+492.
				par.srcoffset = srcoffset + ((Regs-regs)*2);
				par.dest = null;
				par.destoffset = 0;
				par.bufPar = bufPar;
				par.tp = tp;
				par.protoType = protoType;
				par.repeatTimeout =repeatTimeout;
				par.repeatCnt = repeatCnt;

				err = Transaction(par, ref errorcode, extErrors);
				
				if(err != CommunicationsNamespace.TypeError.no_error) return err;
				
				addr += regs1;
				regs -= regs1;
			}
			
			return err;
		}
		
		/// <summary>
		/// Writes RegsW registers from src and reads RegsR registers into dest using function 0x48.
		/// Each loop pass sends one combined frame, with each side's chunk sized from
		/// extendedBufSize. The transactionId parameter is not used here: Transaction increments
		/// tp._transactionId instead.
		/// </summary>
		internal static CommunicationsNamespace.TypeError ReadWriteModbus_48(TransmitProtocol tp, 
		                                                                     TransmitNamespace.ConnectionParams.ProtoType protoType, 
		                                                                     int repeatTimeout,
		                                                                     int repeatCnt,
		                                                                     Buffers bufPar,
		                                                                     byte netAddr,
		                                                                     ref ushort transactionId,
		                                                                     ushort AddrR,
		                                                                     ushort RegsR,
		                                                                     byte[] dest,
		                                                                     ushort AddrW,
		                                                                     ushort RegsW,
		                                                                     byte[] src,
		                                                                     ref byte errorcode,
		                                                                     int extendedBufSize,
		                                                                     ModbusExtendErrors extErrors)
		{
			ushort addrR = AddrR;
			ushort regsR1 = RegsR;
			ushort regsR = RegsR;
			ushort addrW = AddrW;
			ushort regsW1 = RegsW;
			ushort regsW = RegsW;
			
			// extendedBufSize is in bytes and maxSize is in registers. For example, 256 bytes
			// gives maxSize 128, so each pass reads up to 124 registers and writes up to 120.
			ushort maxSize = (ushort)(extendedBufSize/2);
			
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			ModbusProtocolParams par = new ModbusProtocolParams();
			
			// The loop runs until both sides are done. Once one side is finished, later frames
			// carry a zero count for that side while the other side continues.
			for(;regsR>0||regsW>0;)
			{
				if(regsR > maxSize-SERVICE_READ_0X48_REGISTERS)
				{
					regsR1 = (ushort)(maxSize-SERVICE_READ_0X48_REGISTERS);
				}
				else
				{
					regsR1 = regsR;
				}
				
				if(regsW > maxSize-SERVICE_WRITE_0X48_REGISTERS)
				{
					regsW1 = (ushort)(maxSize-SERVICE_WRITE_0X48_REGISTERS);
				}
				else
				{
					regsW1 = regsW;
				}

				par.netAddr = netAddr;
				par.func = FUNCTION_48;
				par.AddrR = addrR;
				par.RegsR = regsR1;
				par.AddrW = addrW;
				par.RegsW = regsW1;
				par.src = src;
				// The src offset counts from the start of src, because this method takes no caller
				// offset.
				par.srcoffset = (RegsW-regsW)*2;
				par.dest = dest;
				par.destoffset = (RegsR-regsR)*2;
				par.bufPar = bufPar;
				par.tp = tp;
				par.protoType = protoType;
				par.repeatTimeout =repeatTimeout;
				par.repeatCnt = repeatCnt;

				err = Transaction(par, ref errorcode, extErrors);
				if(err != CommunicationsNamespace.TypeError.no_error) return err;
				
				// Each address advances by the chunk size of its own side, so the read and write
				// sides move on independently.
				addrR += regsR1;
				regsR -= regsR1;
				
				addrW += regsW1;
				regsW -= regsW1;
			}
			
			return err;
		}
		
		/// <summary>
		/// Reads one file record in a single 0x14 request, with no chunking. RecLen is passed as
		/// RegsR, so Transaction copies RecLen × 2 bytes from reply offset 5 into dest at offset 0
		/// and swaps each pair.
		/// </summary>
		internal static CommunicationsNamespace.TypeError ReadModbus_14(TransmitProtocol tp, 
		                                                                TransmitNamespace.ConnectionParams.ProtoType protoType, 
		                                                                int repeatTimeout,
		                                                                int repeatCnt,
		                                                                Buffers bufPar,
		                                                                byte netAddr,
		                                                                ushort FileNo,
		                                                                ushort RecNo,
		                                                                ushort RecLen,
		                                                                byte[] dest,
		                                                                ref byte errorcode,
		                                                                ModbusExtendErrors extErrors)
		{
			CommunicationsNamespace.TypeError err = CommunicationsNamespace.TypeError.no_error;
			
			ModbusProtocolParams par = new ModbusProtocolParams();

			par.netAddr = netAddr;
			par.func = FUNCTION_14;
			par.Fileno = FileNo;
			par.Recno = RecNo;
			par.RegsR = RecLen;
			par.src = null;
			par.srcoffset = 0;
			par.dest = dest;
			par.destoffset = 0;
			par.bufPar = bufPar;
			par.tp = tp;
			par.protoType = protoType;
			par.repeatTimeout =repeatTimeout;
			par.repeatCnt = repeatCnt;
			
			err = Transaction(par, ref errorcode, extErrors);
			// Both paths return err, so the check changes nothing about the result.
			if(err != CommunicationsNamespace.TypeError.no_error) return err;
			return err;
		}
	}
}
