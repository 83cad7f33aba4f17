using System;
using System.Runtime.InteropServices;
using CommonNamespace;
using CommunicationsNamespace;
using ZendaVex;

namespace PeltaTo
{
	/// <summary>
	/// Service command laid out as Cmd (UInt16), Chrono, FVal (Single). FromBuffer and ToBuffer
	/// must keep this order, and Size must match it.
	/// </summary>
	class ServiceCmd
	{
		public enum Type
        {
            /// <summary>
            /// Values 0..13 are implicit and sequential, so inserting a member shifts every later
            /// code.
            /// </summary>
            poverka_start_cmd,				// Запуск поверки  (0)
            poverka_end_cmd,                // Остановка поверки (1)
            kalibr_p_meas_cmd,              // Начало измерения значения датчика влажности  (2)
            kalibr_p_save_cmd,              // Сохранение результатов измерения (3)
            kalibr_do_step1_cmd,            // Переход к первому этапу калибровки (4)
            kalibr_do_step2_cmd,            // Переход ко второму этапу калибровки (5)
            kalibr_do_save_cmd,				// Сохранение результатов калибровки (6)
			set_datetime_service_cmd,       // установка/корректировка текущей отметки времени (7)
			dout_on_cmd,                    // Включение / выключение электромагнитного реле (8)
			dout_off_cmd,                   // Включение / выключение электромагнитного реле (9)
			reset_archive_cmd,				// Сброс только архива ошибок (10)
			meandr_on_cmd,                  // включить меандр на выходах iXyz (11)
			meandr_off_cmd,					// выключить меандр на выходах iXyz (12)
			correct_datetime_service_cmd,   // Коррекция только текущего времени прибора (13)
			// коды без отклика
			disable_kalibr_service_cmd = 0x7FFF,     // Запрет режима калибровки (32767)
		    total_erase_archive_service_cmd = 0x8000,// Очистка архива (32768)
		    /// <summary>
		    /// Follows 0x8000, so it equals 0x8001 and is not a count of commands.
		    /// </summary>
		    size_cmd
        }
		public UInt16 Cmd;
		public RTC Chrono;
		public Single FVal;	// частота / коэффициент

		public int Size
		{
			// With UInt16 = 2 and Single = 4 bytes, Size is 6 plus Chrono.Size.
			get { return (sizeof(UInt16) + Chrono.Size + sizeof(Single)); }
		}

		public ServiceCmd()
		{
			Chrono = new RTC();
			Clear();
		}

		public void Clear()
		{
			Cmd = 0;
			FVal = 0;
			Chrono.Clear();
		}

		public int FromBuffer(byte[] buffer, int offset, ILogger logger)
		{
			int len = 0;

			try
			{
				// BitConverter reads in host byte order, which is little-endian on x86/x64.
				Cmd = BitConverter.ToUInt16(buffer, offset + len);
				len += Marshal.SizeOf(Cmd);
				len += Chrono.FromBuffer(buffer, offset + len, logger);
				FVal = BitConverter.ToSingle(buffer, offset + len);
				len += Marshal.SizeOf(FVal);
				if (len != Size)
					logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
			}
			catch (Exception ex)
			{
				// On an exception, the fields read so far keep their new values, and the byte
				// count reached before the failure is returned.
				logger.AddMessage(ClassError.exception_error, 0, ex.Message);
			}
			return len;
		}

		public int ToBuffer(byte[] buffer, int offset, ILogger logger)
		{
			int len = 0;

			try
			{
				// Writes fields in the same order FromBuffer reads them.
				Common.UInt16ToBuffer(Cmd, buffer, offset + len, ref len);
				len += Chrono.ToBuffer(buffer, offset + len, logger);
				Common.FloatToBuffer(FVal, buffer, offset + len, ref len);
				if (len != Size)
					logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
			}
			catch (Exception ex)
			{
				logger.AddMessage(ClassError.exception_error, 0, ex.Message);
			}
			return len;
		}
	}
}
