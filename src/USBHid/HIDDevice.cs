/*
 * Finds, opens and talks to a USB HID device through the Windows SetupAPI and HID calls.
 * HID_GetSerNums walks HID interface indexes using GetHidDevicePath and OpenDeviceByVidPid, and
 * records the first device whose manufacturer and product strings match into m_SerialNumListAr.
 * HID_Open reopens that entry's path, checks its serial number, and stores the handle and report
 * lengths in m_HidDevice. HID_WriteFile, HID_ReadFile and HID_Close all share that state. Messages
 * travel as reports of report id 63, a length byte and up to 61 payload bytes, and a short chunk
 * ends a message. The AddLog, AddDebugString and Chars* methods forward text and raw reports to
 * optional caller delegates.
 */
using System;
using System.Runtime.InteropServices;

namespace USBHid {
  public class HIDDevice {
		public const ushort USB_VENDOR			= 0x2047;
		public const ushort USB_PRODUCT			= 0x0301;

		/// <summary>
		/// Manufacturer/product pairs of the kind HID_GetSerNums takes; it compares them with
		/// exact, case-sensitive equality against strings read from the device.
		/// </summary>
		public const string TV7_MANUFACTURER = "Texas Instruments";
		public const string TV7_PRODUCT = "MSP430-based HID Device";

		public const string RAP_KEY_MANUFACTURER = "RAP";
		public const string RAP_KEY_PRODUCT = "Access key";

		/// <summary>
		/// Written to byte 0 of every output report and required in byte 0 of accepted input
		/// reports. It also fixes the chunk size, because payloads are capped at 63 - 2 = 61 bytes.
		/// </summary>
		public const int CONST_REPORT_ID = 0x3f;

		/// <summary>
		/// Holds the open handle, open flag, report lengths and input buffer shared by HID_Open,
		/// HID_Close, HID_WriteFile and HID_ReadFile.
		/// </summary>
		private HIDDeviceData m_HidDevice = new HIDDeviceData();

		/// <summary>
		/// Filled by HID_GetSerNums; the entry at m_Cnt also serves as the scratch slot that
		/// receives each candidate device path before a match is confirmed.
		/// </summary>
		public TrackSerialNumbersAr m_SerialNumListAr = new TrackSerialNumbersAr();

		public delegate void OnAddLog( string str );
		public delegate void OnAddDebugString( string str );
		public delegate void OnCharsTransmitted( byte[] buffer, int lenght );
		public delegate void OnCharsRecieved( byte[] buffer, int lenght );
		public OnAddLog callOnAddLog = null;
		public OnAddDebugString callOnAddDebugString = null;
		public OnCharsTransmitted callOnCharsTransmitted = null;
		public OnCharsRecieved callOnCharsRecieved = null;

		/// <summary>
		/// When true, HID_ReadFile traces each pass through AddDebugString; nothing in this class
		/// sets it.
		/// </summary>
		private bool debugWrite = false;

		/// <summary>
		/// Scratch output report, zeroed and rebuilt for every chunk; WriteFile sends
		/// wOutReportBufferLength bytes from it, so that length must stay within 256.
		/// </summary>
		byte[] reportw = new byte[256];
		byte[] reportr = new byte[256];

		/// <summary>
		/// Interface index of the last match; the next scan starts here so repeated calls resume at
		/// the previously found device.
		/// </summary>
		int lastindex = 0;

		public HIDDevice() {
		}

		/// <summary>
		/// Polled at the top of every read and write pass; a true result would cancel pending I/O
		/// and return HID_DEVICE_USER_INTERRUPT, but it always returns false.
		/// </summary>
		public bool MyIsQuitByUser() {
			return false;
		}

		/// <summary>
		/// This and the next three forwarders do nothing when their delegate is unassigned.
		/// </summary>
		public void AddLog( string str ) {
			if( callOnAddLog != null ) {
				callOnAddLog.Invoke( str );
			}
		}

		public void AddDebugString( string str ) {
			if( callOnAddDebugString != null ) {
				callOnAddDebugString.Invoke( str );
			}
		}

		public void CharsTransmitted( byte[] buffer, int lenght ) {
			if( callOnCharsTransmitted != null ) {
				callOnCharsTransmitted.Invoke( buffer, lenght );
			}
		}

		public void CharsRecieved( byte[] buffer, int lenght ) {
			if( callOnCharsRecieved != null ) {
				callOnCharsRecieved.Invoke( buffer, lenght );
			}
		}

		/// <summary>
		/// Scans HID interfaces for a device with the given VID/PID and exact manufacturer and
		/// product strings. Each candidate is opened only long enough to read its three strings.
		/// The loop stops at the first match, so a call adds at most one entry. It returns m_Cnt.
		/// </summary>
		public int HID_GetSerNums( ushort vid, ushort pid, string manufacturer, string product ) {
			int i;
			int index;
			int err = 0;

			int Utf16BufferSize = 256;
			string HID_Serial_Number = "";
			string HID_Manufacturer = "";
			string HID_Product = "";

			index = lastindex;

			// 256 bytes hold 128 UTF-16 characters; the same unmanaged buffer is reused for all
			// three strings and freed once after the loop.
			IntPtr pIntPtr = Marshal.AllocHGlobal( Utf16BufferSize );

			m_SerialNumListAr.Clear();
			// Runs 129 passes with wraparound at 128, so the start index is visited twice; e.g.
			// lastindex 5 visits 5..127, then 0..5.
			for( i = 0; i <= 128; i++, index++ ) {
				if( index >= 128 ) {
					index = 0;
				}
				// The path lands directly in slot m_Cnt; a non-matching device's path is left
				// there and overwritten by the next hit.
				if( GetHidDevicePath( vid, pid, index, ref m_SerialNumListAr.m_serialNumList[m_SerialNumListAr.m_Cnt].devicePath ) == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS ) {
					HID_Serial_Number = HID_Manufacturer = HID_Product = "";
					IntPtr hHidDeviceHandle = OpenDeviceByVidPid( m_SerialNumListAr.m_serialNumList[m_SerialNumListAr.m_Cnt].devicePath, vid, pid, ref err );
					// Accepts a valid handle, or error 32 (ERROR_SHARING_VIOLATION) left in err by
					// OpenDeviceByVidPid.
					if( ( hHidDeviceHandle != (IntPtr)FileApi.INVALID_HANDLE_VALUE ) || ( err == 32 ) ) {

						if( USBApi.HidD_GetSerialNumberString( hHidDeviceHandle, pIntPtr, Utf16BufferSize ) ) {
							HID_Serial_Number = Marshal.PtrToStringAuto( pIntPtr );
						}
						if( USBApi.HidD_GetManufacturerString( hHidDeviceHandle, pIntPtr, Utf16BufferSize ) ) {
							HID_Manufacturer = Marshal.PtrToStringAuto( pIntPtr );
						}
						if( USBApi.HidD_GetProductString( hHidDeviceHandle, pIntPtr, Utf16BufferSize ) ) {
							HID_Product = Marshal.PtrToStringAuto( pIntPtr );
						}
						FileApi.CloseHandle( hHidDeviceHandle );

						// A failed string query leaves "", so a device that reports no strings is
						// skipped unless "" was passed.
						if( ( HID_Manufacturer != manufacturer ) || ( HID_Product != product ) ) {
							continue;
						}
						// Caps the list at 6 entries.
						if( m_SerialNumListAr.m_Cnt >= 6 ) {
							break;
						}
						m_SerialNumListAr.m_serialNumList[m_SerialNumListAr.m_Cnt].deviceStatus = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
						m_SerialNumListAr.m_serialNumList[m_SerialNumListAr.m_Cnt].serialNum = HID_Serial_Number;
						m_SerialNumListAr.m_serialNumList[m_SerialNumListAr.m_Cnt].manufacturer = HID_Manufacturer;
						m_SerialNumListAr.m_serialNumList[m_SerialNumListAr.m_Cnt].product = HID_Product;

						m_SerialNumListAr.m_Cnt++;
						// Remembered so the next call starts its scan at this device.
						lastindex = index;
						break;
					} else {
						AddLog( string.Format( "OpenDeviceByVidPid not success" ) );
					}
				}
			}

			Marshal.FreeHGlobal( pIntPtr );

			if( m_SerialNumListAr.m_Cnt == 0 ) {
				AddLog( "No usb device found" );
			}

			return m_SerialNumListAr.m_Cnt;
		}

		/// <summary>
		/// Builds a fresh list of present HID-class interfaces on each call, takes the one at
		/// index, and reads its device path in two steps. It reports success only when the path
		/// contains "vid_XXXX&amp;pid_XXXX". For example, 0x2047/0x0301 gives
		/// "vid_2047&amp;pid_0301". Contains is case-sensitive, so the hex digits must appear
		/// uppercase as formatted. In every other case the status stays HID_DEVICE_UNKNOWN_ERROR,
		/// including an index past the last interface.
		/// </summary>
		public unsafe TrackSerialNumbers.HidStatus GetHidDevicePath( ushort VID, ushort PID, int index, ref string devicePath ) {
			TrackSerialNumbers.HidStatus status = TrackSerialNumbers.HidStatus.HID_DEVICE_UNKNOWN_ERROR;
			Guid gHid;

			gHid = Guid.Empty;
			IntPtr hDevInfo = IntPtr.Zero;

			USBApi.HidD_GetHidGuid( ref gHid );

			IntPtr i = USBApi.SetupDiGetClassDevs( ref gHid, null, null, USBApi.ClassDevsFlags.DIGCF_PRESENT | USBApi.ClassDevsFlags.DIGCF_DEVICEINTERFACE );

			hDevInfo = i;

			if( i != IntPtr.Zero ) {
				USBApi.SP_DEVICE_INTERFACE_DATA spDevInterfaceData = new USBApi.SP_DEVICE_INTERFACE_DATA();
				spDevInterfaceData.cbSize = Marshal.SizeOf( spDevInterfaceData );

				if( index < 128 && USBApi.SetupDiEnumDeviceInterfaces( hDevInfo, IntPtr.Zero, ref gHid, index, ref spDevInterfaceData ) != 0 ) {
					int setupDiGetDeviceInterfaceDetail_Ret = 0;
					int requiredSize = 0;

					USBApi.PSP_DEVICE_INTERFACE_DETAIL_DATA spDevInterfaceDetailData = new USBApi.PSP_DEVICE_INTERFACE_DETAIL_DATA();

					// First call passes no buffer, only to learn requiredSize; its return value is
					// ignored.
					USBApi.SetupDiGetDeviceInterfaceDetail( hDevInfo, ref spDevInterfaceData, null, 0, ref requiredSize, null );

					// SetupAPI checks cbSize against the structure's fixed header size, which
					// differs by pointer size, not against the full buffer.
					if( IntPtr.Size == 8 ) {
						spDevInterfaceDetailData.cbSize = 8;
					} else {
						spDevInterfaceDetailData.cbSize = 5;
					}

					setupDiGetDeviceInterfaceDetail_Ret = USBApi.SetupDiGetDeviceInterfaceDetail( hDevInfo, ref spDevInterfaceData, ref spDevInterfaceDetailData, requiredSize, ref requiredSize, null );

					if( setupDiGetDeviceInterfaceDetail_Ret != 0 ) {
						string tempdevicePath = string.Format( "vid_{0:X4}&pid_{1:X4}", VID, PID );

						if( ( setupDiGetDeviceInterfaceDetail_Ret != 0 ) && ( spDevInterfaceDetailData.DevicePath.Contains( tempdevicePath ) ) ) {
							devicePath = spDevInterfaceDetailData.DevicePath;
							status = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
						}
					} else {
						uint GetLastError;
						GetLastError = (uint)Marshal.GetLastWin32Error();
						AddLog( string.Format( "SetupDiGetDeviceInterfaceDetail 0x{0}", GetLastError.ToString( "X8" ) ) + " " + MessageFormatter.FormatStringMessage( GetLastError ) );
					}
				}
				// Destroys the list once it was created, whether or not a path was found.
				USBApi.SetupDiDestroyDeviceInfoList( hDevInfo );
			}

			return ( status );
		}

		/// <summary>
		/// Opens the path for read/write, first with no sharing. Only if that fails with error 32
		/// does it retry with shared read/write. It then confirms VID/PID through
		/// HidD_GetAttributes. On mismatch or failure the handle is closed and INVALID_HANDLE_VALUE
		/// is returned. err carries the last CreateFile error, or the HidD_GetAttributes error.
		/// </summary>
		public IntPtr OpenDeviceByVidPid( string devicePath, ushort vid, ushort pid, ref int err ) {
			IntPtr hHidDeviceHandle = (IntPtr)FileApi.INVALID_HANDLE_VALUE;

			err = 0;

			for( int i = 0; i < 2; i++ ) {
				if( i == 0 ) {
					hHidDeviceHandle = FileApi.CreateFile( devicePath, FileApi.GENERIC_WRITE | FileApi.GENERIC_READ, 0, IntPtr.Zero, FileApi.OPEN_EXISTING, 0, IntPtr.Zero );
				} else {
					hHidDeviceHandle = FileApi.CreateFile( devicePath, FileApi.GENERIC_WRITE | FileApi.GENERIC_READ, FileApi.FILE_SHARE_READ | FileApi.FILE_SHARE_WRITE, IntPtr.Zero, FileApi.OPEN_EXISTING, 0, IntPtr.Zero );
				}
				// Read after every attempt, even a successful one; any value other than 32 stops
				// the retry.
				err = Marshal.GetLastWin32Error();
				if( err != 32 ) {
					break;
				}
			}

			if( hHidDeviceHandle != (IntPtr)FileApi.INVALID_HANDLE_VALUE ) {

				USBApi.PHIDD_ATTRIBUTES HIDAttributes = new USBApi.PHIDD_ATTRIBUTES();

				if( USBApi.HidD_GetAttributes( hHidDeviceHandle, ref HIDAttributes ) ) {
					if( ( HIDAttributes.VendorID != vid ) || ( HIDAttributes.ProductID != pid ) ) {
						FileApi.CloseHandle( hHidDeviceHandle );
						hHidDeviceHandle = (IntPtr)FileApi.INVALID_HANDLE_VALUE;
					}
				} else {
					err = Marshal.GetLastWin32Error();
					AddLog( string.Format( "HidD_GetAttributes 0x{0}", err.ToString( "X8" ) ) + " " + MessageFormatter.FormatStringMessage( (uint)err ) );
					FileApi.CloseHandle( hHidDeviceHandle );
					hHidDeviceHandle = (IntPtr)FileApi.INVALID_HANDLE_VALUE;
				}
			} else {
				AddLog( string.Format( "CreateFile hHidDeviceHandle == (IntPtr)FileApi.INVALID_HANDLE_VALUE" ) );
			}
			return ( hHidDeviceHandle );
		}

		/// <summary>
		/// Resets m_HidDevice to a closed state with 1500 ms timeouts and zero report lengths.
		/// </summary>
		public void HID_Init() {
			m_HidDevice.hndHidDevice = IntPtr.Zero;
			m_HidDevice.bDeviceOpen = false;
			m_HidDevice.uGetReportTimeout = 1500u;
			m_HidDevice.uSetReportTimeout = 1500u;
			m_HidDevice.wInReportBufferLength = 0;
			m_HidDevice.wOutReportBufferLength = 0;
			m_HidDevice.inBufferUsed = 0;
		}

		public void HID_UnInit( HIDDeviceData pstrHidDevice ) {
		}

		/// <summary>
		/// Closes any open device, then opens the path recorded by HID_GetSerNums. Checking the
		/// serial number again guards against a different device now sitting at that path. On
		/// success it stores the handle, reads the report lengths from the device caps, and sets
		/// the driver's input buffer count. Several distinct failures all return
		/// HID_DEVICE_ALREADY_OPENED.
		/// </summary>
		public TrackSerialNumbers.HidStatus HID_Open( ushort vid, ushort pid, TrackSerialNumbers pTrackSerialNumbers ) {
			IntPtr hHidDeviceHandle = IntPtr.Zero;

			string HID_Serial_Number = "";
			int err = 0;

			int Utf16BufferSize = 256;
			IntPtr pIntPtr = Marshal.AllocHGlobal( Utf16BufferSize );

			IntPtr lpData = IntPtr.Zero;

			USBApi.POSVERSIONINFOW osVersionInfo = new USBApi.POSVERSIONINFOW();

			// Its result is ignored; HID_DEVICE_NOT_OPENED here is normal when nothing was open.
			HID_Close();
			if( pTrackSerialNumbers.deviceStatus != TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS ) {
				AddLog( "pTrackSerialNumbers.deviceStatus != TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS!" );
				Marshal.FreeHGlobal( pIntPtr );
				return ( TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED );
			}

			hHidDeviceHandle = OpenDeviceByVidPid( pTrackSerialNumbers.devicePath, vid, pid, ref err );
			if( hHidDeviceHandle == (IntPtr)FileApi.INVALID_HANDLE_VALUE ) {
				AddLog( "hHidDeviceHandle == INVALID_HANDLE_VALUE" );
				Marshal.FreeHGlobal( pIntPtr );
				return ( TrackSerialNumbers.HidStatus.HID_DEVICE_ALREADY_OPENED );
			}

			if( USBApi.HidD_GetSerialNumberString( hHidDeviceHandle, pIntPtr, Utf16BufferSize ) ) {
				HID_Serial_Number = Marshal.PtrToStringAuto( pIntPtr );
			}
			Marshal.FreeHGlobal( pIntPtr );

			// On mismatch the handle is closed before returning, so nothing stays stored.
			if( pTrackSerialNumbers.serialNum != HID_Serial_Number ) {
				AddLog( "pTrackSerialNumbers.serialNum != HID_Serial_Number" );
				FileApi.CloseHandle( hHidDeviceHandle );
				return ( TrackSerialNumbers.HidStatus.HID_DEVICE_ALREADY_OPENED );
			}

			// Set before the caps query; if HidD_GetPreparsedData fails, the handle stays stored
			// and flagged open, so HID_Close can still release it.
			m_HidDevice.bDeviceOpen = true;

			// сохраняем открытый хэндл
			m_HidDevice.hndHidDevice = hHidDeviceHandle;

			if( USBApi.HidD_GetPreparsedData( hHidDeviceHandle, ref lpData ) ) {
				USBApi.HIDP_CAPS myCaps = new USBApi.HIDP_CAPS();
				if( USBApi.HidP_GetCaps( lpData, ref myCaps ) != 0 ) {
					// A zero length in the caps keeps the previous value, which is zero after
					// HID_Init. HID report lengths include the report id byte.
					if( myCaps.InputReportByteLength > 0 ) {
						m_HidDevice.wInReportBufferLength = (ushort)myCaps.InputReportByteLength;
					}
					if( myCaps.OutputReportByteLength > 0 ) {
						m_HidDevice.wOutReportBufferLength = (ushort)myCaps.OutputReportByteLength;
					}
				}

				osVersionInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf( osVersionInfo );
				USBApi.GetVersionEx( ref osVersionInfo );

				// Platform 2 is the NT family. Version 5.0 gets 200 input buffers, and 5.1 or any
				// later major version gets 512; e.g. 6.1 takes the first branch because 6 > 5.
				if( osVersionInfo.dwPlatformId == 2u && osVersionInfo.dwMajorVersion >= 5u ) {
					if( osVersionInfo.dwMajorVersion > 5u || osVersionInfo.dwMinorVersion >= 1u ) {
						USBApi.HidD_SetNumInputBuffers( m_HidDevice.hndHidDevice, 512 );
					}
					else if( osVersionInfo.dwMinorVersion == 0u ) {
						USBApi.HidD_SetNumInputBuffers( m_HidDevice.hndHidDevice, 200 );
					}
				}
				USBApi.HidD_FreePreparsedData( lpData );

				return ( TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS );
			}

			AddLog( "return HID_DEVICE_ALREADY_OPENED" );
			return TrackSerialNumbers.HidStatus.HID_DEVICE_ALREADY_OPENED;
		}

		/// <summary>
		/// Closes only when flagged open and the handle is neither zero nor invalid. If the flag is
		/// set but the handle is bad, the flag stays true and HID_DEVICE_HANDLE_ERROR is returned.
		/// </summary>
		public TrackSerialNumbers.HidStatus HID_Close() {
			TrackSerialNumbers.HidStatus status = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;

			if( m_HidDevice.bDeviceOpen ) {
				if( m_HidDevice.hndHidDevice != IntPtr.Zero && m_HidDevice.hndHidDevice != (IntPtr)FileApi.INVALID_HANDLE_VALUE ) {
					FileApi.CloseHandle( m_HidDevice.hndHidDevice );
					m_HidDevice.hndHidDevice = (IntPtr)FileApi.INVALID_HANDLE_VALUE;
					m_HidDevice.bDeviceOpen = false;
				} else {
					status = TrackSerialNumbers.HidStatus.HID_DEVICE_HANDLE_ERROR;
				}
			} else {
				status = TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED;
			}
			return ( status );
		}

		/// <summary>
		/// Sends bufferSize bytes as one report per chunk of up to 61 bytes. The first chunk
		/// shorter than 61 is the last one sent. For example, 130 bytes go as 61, 61 and 8. Exactly
		/// 122 bytes go as 61, 61, then an empty report, so the reader still sees a short chunk.
		/// Zero bytes send one empty report.
		/// </summary>
		public TrackSerialNumbers.HidStatus HID_WriteFile( byte[] buffer, int bufferSize ) {
			TrackSerialNumbers.HidStatus status = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;

			int err = 0;
			int i = 0;
			byte count = 0;

			int n;
			int nBytesWrite = bufferSize;
			int nBytesWriten = 0;


			int size = CONST_REPORT_ID;

			// count becomes 1 once a short chunk is taken, which ends the loop after that chunk is
			// sent.
			while( nBytesWrite >= 0 && ( count == 0 && status == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS ) ) {
				if( MyIsQuitByUser() == true ) {
					FileApi.CancelIo( m_HidDevice.hndHidDevice );
					status = TrackSerialNumbers.HidStatus.HID_DEVICE_USER_INTERRUPT;
					break;
				}

				if( nBytesWrite >= ( size - 2 ) ) {
					nBytesWriten = ( size - 2 );
				} else {
					nBytesWriten = nBytesWrite;
					count++;
				}
				for( i = 0; i < reportw.Length; i++ ) {
					reportw[i] = 0;
				}
				reportw[0] = (byte)size;
				// Byte 1 is the payload length plus one and byte 2 the payload length;
				// HID_ReadFile reads the length from byte 2.
				reportw[1] = (byte)( nBytesWriten + 1 );
				reportw[2] = (byte)( nBytesWriten );
				// bufferSize - nBytesWrite is the number of bytes already sent, i.e. the offset of
				// this chunk.
				Array.Copy( buffer, bufferSize - nBytesWrite, reportw, 3, nBytesWriten );

				nBytesWrite -= nBytesWriten;
				if( m_HidDevice.bDeviceOpen == true ) {

					n = 0;
					// Synchronous call with no OVERLAPPED; the count returned in n is not checked.
					if( FileApi.WriteFile( m_HidDevice.hndHidDevice, reportw, m_HidDevice.wOutReportBufferLength, ref n, IntPtr.Zero ) == false ) {
						err = Marshal.GetLastWin32Error();
						AddLog( string.Format( "WriteFile return false. GetLastError=={0}, message=={1}", err.ToString( "X8" ), MessageFormatter.FormatStringMessage( (uint)err ) ) );

						FileApi.CancelIo( m_HidDevice.hndHidDevice );
						status = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_FAILED;

						break;
					} else {
						status = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
					}

					if( status == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS ) {
						if( status == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS ) {
							//если всё в порядке и ошибок не было
							CharsTransmitted( reportw, m_HidDevice.wOutReportBufferLength );
						}

						// Pauses 10 ms between chunks, but not after the final short one.
						if( count == 0 ) {
							System.Threading.Thread.Sleep( 10 );
						}
					}
				} else {
					// A closed device ends the loop after the first chunk is built; nothing is
					// sent.
					status = TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED;
				}

			}
			return ( status );
		}

		/// <summary>
		/// Reads reports until one carries fewer than 61 payload bytes, which mirrors the write
		/// framing. nBytesRead accumulates the payload across chunks. Once msTout has passed the
		/// next pass ends with HID_DEVICE_TRANSFER_TIMEOUT; a ReadFile already waiting for a
		/// report is not cut short.
		/// </summary>
		public TrackSerialNumbers.HidStatus HID_ReadFile( byte[] buffer, int bufferSize, ref int nBytesRead, uint msTout ) {
			TrackSerialNumbers.HidStatus status = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
			int n = 0;
			int err = 0;
			byte myReportId = (byte)( CONST_REPORT_ID );

			// The timeout is measured from here and checked only at the top of each pass.
			DateTime t1 = DateTime.Now;

			nBytesRead = 0;
			if( debugWrite ) {
				AddDebugString( "\r\n*** HID_ReadFile start: функция, читающая кусочками по 60 байта" );
			}
			while( status == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS ) {
				n = 0;

				if( MyIsQuitByUser() == true ) {
					FileApi.CancelIo( m_HidDevice.hndHidDevice );
					status = TrackSerialNumbers.HidStatus.HID_DEVICE_USER_INTERRUPT;
					break;
				}

				if( m_HidDevice.bDeviceOpen == false ) {
					status = TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED;
					break;
				}

				if( ( DateTime.Now - t1 ).TotalMilliseconds >= msTout ) {
					status = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_TIMEOUT;
					break;
				}

				if( debugWrite ) {
					AddDebugString( "**** ReadFile start: win api функция" );
				}
				// Synchronous read of one input report of wInReportBufferLength bytes into
				// m_HidDevice.inBuffer.
				if( FileApi.ReadFile( m_HidDevice.hndHidDevice, m_HidDevice.inBuffer, m_HidDevice.wInReportBufferLength, ref n, IntPtr.Zero ) == false ) {
					err = Marshal.GetLastWin32Error();
					if( err != 0 && debugWrite ) {
						AddDebugString( string.Format( "**** ReadFile end: win api функция вернула false, GetLastError={0}", err ) );
					}

					AddLog( string.Format( "ReadFile return false. GetLastError=={0}, message=={1}", err, MessageFormatter.FormatStringMessage( (uint)err ) ) );
					status = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_FAILED;
					break;
				}
				if( debugWrite ) {
					AddDebugString( "**** ReadFile end: win api функция вернула true" );
				}

				// Every report received is forwarded, including ones later discarded for a
				// different report id.
				if( ( status == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS ) && ( n > 0 ) ) {
					CharsRecieved( m_HidDevice.inBuffer, n );
				}

				if( status == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS && ( n >= 2 ) ) {
					// The overflow check runs before the report id check. For example, with
					// bufferSize 100 and 61 bytes already read, a chunk of 61 gives 122 > 100. The
					// method then stops with the first 61 bytes kept in buffer.
					if( ( nBytesRead + m_HidDevice.inBuffer[2] ) > bufferSize ) {
						status = TrackSerialNumbers.HidStatus.HID_DEVICE_BUFFER_OVERFLOW;
						break;
					}
					// Reports with another id are skipped and reading continues.
					if( ( m_HidDevice.inBuffer[0] == (byte)CONST_REPORT_ID ) ) {
						Array.Copy( m_HidDevice.inBuffer, 3, buffer, nBytesRead, m_HidDevice.inBuffer[2] );
						nBytesRead += m_HidDevice.inBuffer[2];

						// With the writer's framing, a 122-byte message ends on its empty third
						// report, leaving nBytesRead at 122.
						if( m_HidDevice.inBuffer[2] < ( myReportId - 2 ) ) {
							status = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
							break;
						}
					}
				}
			}

			if( debugWrite ) {
				AddDebugString( "*** HID_ReadFile end: функция, читающая кусочками по 60 байта\r\n" );
			}

			return status;
		}

		/// <summary>
		/// Reflects only the flag; it stays true after HID_Close returns HID_DEVICE_HANDLE_ERROR.
		/// </summary>
		public bool IsOpened() {
			return ( m_HidDevice.bDeviceOpen );
		}

		/// <summary>
		/// Registers the window for arrival and removal notices of HID-class device interfaces. The
		/// filter structure is copied to unmanaged memory just for the call and freed right after.
		/// A zero handle from the call maps to HID_DEVICE_HANDLE_ERROR.
		/// </summary>
		public TrackSerialNumbers.HidStatus HID_RegisterForDeviceNotification( IntPtr handlerWnd, ref IntPtr diNotifyHandle ) {
			DeviceDetector.DEV_BROADCAST_DEVICEINTERFACE broadcastInterface = new DeviceDetector.DEV_BROADCAST_DEVICEINTERFACE();
			broadcastInterface.dbcc_size = (uint)Marshal.SizeOf( broadcastInterface );
			broadcastInterface.dbcc_devicetype = DeviceDetector.DBT_DEVTYP_DEVICEINTERFACE; // Device type is "Device Interface"

			USBApi.HidD_GetHidGuid( ref broadcastInterface.dbcc_classguid );

			IntPtr pBroadcastInterface = Marshal.AllocHGlobal( (int)broadcastInterface.dbcc_size );

			Marshal.StructureToPtr( broadcastInterface, pBroadcastInterface, true );

			diNotifyHandle = DeviceDetector.RegisterDeviceNotification( handlerWnd, pBroadcastInterface, DeviceDetector.DEVICE_NOTIFY_WINDOW_HANDLE );

			Marshal.FreeHGlobal( pBroadcastInterface );

			if( IntPtr.Zero == diNotifyHandle ) {
				return ( TrackSerialNumbers.HidStatus.HID_DEVICE_HANDLE_ERROR );
			}
			return ( TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS );
		}

		/// <summary>
		/// A nonzero result from UnregisterDeviceNotification means success.
		/// </summary>
		public TrackSerialNumbers.HidStatus HID_UnRegisterForDeviceNotification( IntPtr diNotifyHandle ) {
			if( DeviceDetector.UnregisterDeviceNotification( diNotifyHandle ) != 0 ) {
				return TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
			}
			return TrackSerialNumbers.HidStatus.HID_DEVICE_HANDLE_ERROR;
		}
	}
}
