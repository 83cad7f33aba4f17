using System;
using System.Threading;
using System.Windows.Forms;
using CommonNamespace;
using CommunicationsNamespace;
using ProtocolNamespace;
using TransmitNamespace;

namespace ZendaVex
{
	/// <summary>
	/// Drives the reference source with short frames: ASCII command byte(s), one data byte, then CR
	/// LF. Each public Set/Pusk method connects, sends its frames in order, and disconnects on
	/// every return after Connect succeeds.
	/// </summary>
	class Sks6Class
	{
		protected TransmitChanel _transmitChanel;
		protected Form_Main _formMain;
		/// <summary>
		/// One shared Tx/Rx buffer. Each Create* call clears it and builds a single frame, so that
		/// frame has to go through Transaction before the next one is built.
		/// </summary>
		protected Buffers _buffer = new Buffers();
		protected int _waitTout = 1000;

		#region R & I values
		string _StrAdd = "СКС-6: ";
		// значения R в Ом 
		public static float[] _RValues = { 51f, 79.7f, 95.1f, 110.4f, 125.8f, 141.2f, 232f, 673.3f };
		// значения I в мА 
		public static float[] _IValues = { 0.025f, 1f, 2.5f, 4f, 5f, 10f, 15f, 20f };
		// значения F в Гц
		public static float[] _FValues = { 10000, 5000, 2500, 1250, 625, 312.5f, 156.25f, 78.125f, 39.0625f, 19.53125f, 9.765625f, 4.882812f, 2.441405f, 1.220703f, 0.610351f, 0.305176f };
		// слова управления 
		public static UInt16[,] _ManagerWord =
		{
			{ 0x8000, 0xC000, 0xE000, 0xF000, 0xF800, 0xFC00, 0xFE00, 0xFF00, 0xFF80, 0xFFC0, 0xFFE0, 0xFFF0, 0xFFF8, 0xFFFC, 0xFFFE, 0xFFFF },
			{ 0xCCCC, 0x4000, 0x6000, 0x7000, 0x7800, 0x7C00, 0x7E00, 0x7F00, 0x7F80, 0x7FC0, 0x7FE0, 0x7FF0, 0x7FF8, 0x7FFC, 0x7FFE, 0x7FFF },
			{ 0xCCCC, 0xCCCC, 0x2000, 0x3000, 0x3800, 0x3C00, 0x3E00, 0x3F00, 0x3F80, 0x3FC0, 0x3FE0, 0x3FF0, 0x3FF8, 0x3FFC, 0x3FFE, 0x3FFF },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0x1000, 0x1800, 0x1C00, 0x1E00, 0x1F00, 0x1F80, 0x1FC0, 0x1FE0, 0x1FF0, 0x1FF8, 0x1FFC, 0x1FFE, 0x1FFF },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0800, 0x0C00, 0x0E00, 0x0F00, 0x0F80, 0x0FC0, 0x0FE0, 0x0FF0, 0x0FF8, 0x0FFC, 0x0FFE, 0x0FFF },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0400, 0x0600, 0x0700, 0x0780, 0x07C0, 0x07E0, 0x07F0, 0x07F8, 0x07FC, 0x07FE, 0x07FF },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0200, 0x0300, 0x0380, 0x03c0, 0x03E0, 0x03F0, 0x03F8, 0x03FC, 0x03FE, 0x03FF },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0100, 0x0180, 0x01C0, 0x01E0, 0x01F0, 0x01F8, 0x01FC, 0x01FE, 0x01FF },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0080, 0x00C0, 0x00E0, 0x00F0, 0x00F8, 0x00FC, 0x00FE, 0x00FF },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0040, 0x0060, 0x0070, 0x0078, 0x007C, 0x007E, 0x007F },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0020, 0x0030, 0x0038, 0x003C, 0x003E, 0x003F },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0010, 0x0018, 0x001C, 0x001E, 0x001F },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0008, 0x000C, 0x000E, 0x000F },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0004, 0x0006, 0x0007 },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0002, 0x0003 },
			{ 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0xCCCC, 0x0001 }
		};
		// значения длительностей импульса в мс
		public static float[] _Durations = { 1638.4f, 819.2f, 409.6f, 204.8f, 102.4f, 51.2f, 25.6f, 12.8f, 6.4f, 3.2f, 1.6f, 0.8f, 0.4f, 0.2f, 0.1f, 0.05f };
		// значения периода импульса в мс
		public static float[] _Periods = { 3276.8f, 1638.4f, 819.2f, 409.6f, 204.8f, 102.4f, 51.2f, 25.6f, 12.8f, 6.4f, 3.2f, 1.6f, 0.8f, 0.4f, 0.2f, 0.1f};
		#endregion
		public Sks6Class(TransmitChanel transmitChanel, Form_Main formMain)
		{
			_transmitChanel = transmitChanel;
			_formMain = formMain;
		}

		public TransmitChanel TransmitChanel
		{
			get
			{
				return _transmitChanel;
			}
		}

		// формирование сообщения для записи меры сопротивления (R) 
		bool CreateWriteMeraR(float R)
		{
			// The position of R in _RValues is the code byte sent, so reordering the table changes
			// what the source outputs. Matching uses exact float equality: 79.7f matches,
			// 79.70001f is rejected.
			int i;
			int j = -1;
			_buffer.ClearTx();
			// поиск индекса значения сопротивления
			for (i = 0; i < _RValues.Length; i++)
			{
				if (R == _RValues[i])
				{
					j = i;
					break;
				}
			}
			// если не нашли то ошибка
			if (j == -1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимое значение сопротивления...");
				return false;
			}
			// Example: R = 232 Ohm is index 6, so the frame is 'W' 'd' 0x06 CR LF, 5 bytes.
			_buffer._wBuffer[0] = (byte)'W';		// команда записи
			_buffer._wBuffer[1] = (byte)'d';		// мера R
			_buffer._wBuffer[2] = (byte)j;			// код сопротивления
			_buffer._wBuffer[3] = (byte)'\r';		// конец сообщения
			_buffer._wBuffer[4] = (byte)'\n';
			_buffer._wLength = 5;
			return true;
		}

		// формирование сообщения для записи меры тока (I)
		bool CreateWriteMeraI(int mera, float I)
		{
			// The current code is the index in _IValues. The current is checked before the measure
			// number, so an invalid current is reported first.
			int i;
			int j = -1;
			_buffer.ClearTx();
			// поиск индекса значения тока
			for (i = 0; i < _IValues.Length; i++)
			{
				if (I == _IValues[i])
				{
					j = i;
					break;
				}
			}
			// если не нашли то ошибка
			if (j == -1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимое значение тока...");
				return false;
			}
			if (mera < 0 || mera > 3)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимый номер меры тока...");
				return false;
			}
			// Example: mera 2, I = 4 mA (index 3) gives 'W' 0x62 0x03 CR LF.
			_buffer._wBuffer[0] = (byte)'W';		// команда записи
			_buffer._wBuffer[1] = (byte)(0x60 + mera);		// 0x60 - Запись меры 1 тока, 0x61 - Запись меры 2 тока , 0x62 - Запись меры 3 тока , 0x63 - Запись меры 4 тока (4-я для ЭИП)
			_buffer._wBuffer[2] = (byte)j;			// код тока
			_buffer._wBuffer[3] = (byte)'\r';		// конец сообщения
			_buffer._wBuffer[4] = (byte)'\n';
			_buffer._wLength = 5;
			return true;
		}

		// формирование сообщения для установки меры канала N (Star/Stop)
		bool CreateSetMeraForN(int isN)
		{
			// isN is not range-checked; any int is truncated to its low byte.
			_buffer.ClearTx();
			_buffer._wBuffer[0] = (byte)'P';		// команда выбора канала
			_buffer._wBuffer[1] = (byte)isN;		// 1 - Установить канал N, 0 - Установить канал F
			_buffer._wBuffer[2] = (byte)'\r';		// конец сообщения
			_buffer._wBuffer[3] = (byte)'\n';
			_buffer._wLength = 4;
			return true;
		}

		// формирование сообщения для записи количества импульсов
		bool CreateWriteImpulseNumber(int MeraN, int IsHiByte, UInt16 Number)
		{
			// The 16-bit count goes out in two frames, one per byte. IsHiByte picks both the
			// register and the byte of Number. Example: Number 300 (0x012C) on measure 1 gives 'W'
			// 0x6A 0x2C, then 'W' 0x6B 0x01.
			_buffer.ClearTx();
			if (MeraN < 0 || MeraN > 1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимый номер меры N...");
				return false;
			}
			// Zero is the only rejected count; every UInt16 value from 1 up is accepted.
			if (Number < 1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимое количество импульсов...");
				return false;
			}
			_buffer._wBuffer[0] = (byte)'W';
			_buffer._wBuffer[1] = (byte)(0x6A + MeraN * 2 + (IsHiByte != 0 ? 1 : 0));	// Запись Количества импульсов меры N (0x6A,0x6B - 1 мера; 0x6C,0x6D - 2 мера)
			_buffer._wBuffer[2] = (byte)((Number >> (IsHiByte != 0 ? 8 : 0)) & 0xFF);	// байт с количеством импульсов
			_buffer._wBuffer[3] = (byte)'\r';		// конец сообщения
			_buffer._wBuffer[4] = (byte)'\n';
			_buffer._wLength = 5;
			return true;
		}

		// формирование сообщения для записи периода/длительности импульсов за 1 раз (одна из посылок)
		bool CreateWritePeriodAndDurationOfImpulse(int MeraN, int IsHiByte, float Duration, float Period)
		{
			// Duration and Period are matched by exact float equality, and the pair indexes
			// _ManagerWord as [period index, duration index].
			int j = 0;
			int d_j = -1;
			int p_j = -1;

			_buffer.ClearTx();
			if (MeraN < 0 || MeraN > 1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимый номер меры N...");
				return false;
			}
			// определяем индекс значения длительности
			for (j = 0; j < _Durations.Length; j++)
			{
				if (_Durations[j] == Duration)
				{
					d_j = j;
					break;
				}
			}
			if (d_j == -1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимая длительность импульсов...");
				return false;
			}
			// определяем индекс значения периода
			for (j = 0; j < _Periods.Length; j++)
			{
				if (_Periods[j] == Period)
				{
					p_j = j;
					break;
				}
			}
			if (p_j == -1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимый период импульсов...");
				return false;
			}
			// 0xCCCC marks every cell where the duration index is lower than the period index,
			// i.e. where the duration is more than half the period.
			if (_ManagerWord[p_j, d_j] == 0xCCCC)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимое сочетание период/длительность импульсов...");
				return false;
			}
			// Example: Period 102.4 ms (index 5) and Duration 51.2 ms (index 5) give word 0x0400.
			// For measure 1 that is sent as 'W' 0x65 0x00, then 'W' 0x66 0x04.
			_buffer._wBuffer[0] = (byte)'W';	// команда записи
			_buffer._wBuffer[1] = (byte)(0x65 + MeraN * 2 + ((IsHiByte != 0) ? 1 : 0)); // 0x65 - Запись Слова управления меры 1 младший байт, 0x66 - Запись Слова управления меры 1 старший байт, 0x67 - Запись Слова управления меры 2 младший байт, 0x68 - Запись Слова управления меры 2 старший байт, 
			_buffer._wBuffer[2] = (byte)((_ManagerWord[p_j, d_j] >> (IsHiByte != 0 ? 8 : 0)) & 0xFF);	// байт слова управления
			_buffer._wBuffer[3] = (byte)'\r';		// конец сообщения
			_buffer._wBuffer[4] = (byte)'\n';
			_buffer._wLength = 5;
			return true;
		}

		// формирование сообщения для пуска/останова генератора импульсов
		bool CreateWriteStartStopImpulse(int isOnn)
		{
			// isOnn is sent as a raw byte with no range check.
			_buffer.ClearTx();
			_buffer._wBuffer[0] = (byte)'C';	// команда пуска/останова импульсов
			_buffer._wBuffer[1] = (byte)isOnn;		// 1 - Пуск импульсов, 0 - Останов импульсов
			_buffer._wBuffer[2] = (byte)'\r';		// конец сообщения
			_buffer._wBuffer[3] = (byte)'\n';
			_buffer._wLength = 4;
			return true;
		}
		// формирование сообщения для записи меры частоты импульсов (0x0..0xf)
		bool CreateWriteImpulseFreq(int MeraF, int IsHiByte, float F)
		{
			// Writes the same registers 0x65..0x68 as CreateWritePeriodAndDurationOfImpulse. The
			// word has a single bit set at F's index in _FValues. Example: F = 2500 (index 2)
			// gives 0x0004, so low byte 0x04 and high byte 0x00; F = 0.305176 (index 15) gives
			// 0x8000, so high byte 0x80.
			int i;
			int j = -1;
			_buffer.ClearTx();
			// поиск индекса значения частоты
			for (i = 0; i < _FValues.Length; i++)
			{
				if (_FValues[i] == F)
				{
					j = i;
					break;
				}
			}
			// если не нашли то ошибка
			if (j == -1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимое значение частоты...");
				return false;
			}
			if (MeraF < 0 || MeraF > 1)
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Недопустимый номер меры F...");
				return false;
			}
			_buffer._wBuffer[0] = (byte)'W';	// команда записи
			_buffer._wBuffer[1] = (byte)(0x65 + MeraF * 2 + (IsHiByte != 0 ? 1 : 0));		// 0x65 - Запись Слова управления меры 1 младший байт, 0x66 - Запись Слова управления меры 1 старший байт, 0x67 - Запись Слова управления меры 2 младший байт, 0x68 - Запись Слова управления меры 2 старший байт, 
			// Shifts bind tighter than &, so the word is shifted first and then masked to one
			// byte.
			_buffer._wBuffer[2] = (byte)((1 << j) >> (IsHiByte != 0 ? 8 : 0) & 0xFF);	// байт слова управления
			_buffer._wBuffer[3] = (byte)'\r';		// конец сообщения
			_buffer._wBuffer[4] = (byte)'\n';
			_buffer._wLength = 5;
			return true;
		}

		/// <summary>
		/// Returns true only when the reply starts with "Ok"; any other reply is logged as a failed
		/// command.
		/// </summary>
		bool AnalizeAnswer()
		{
			int i = 0;

			// сравниваем отправленную команду с ответом (если одинаковые то скип)
			for (i = 0; i < _buffer._wLength; i++)
			{
				if (_buffer._wBuffer[i] != _buffer._wBuffer[i])
					break;
			}
			if (i == _buffer._wLength)
				i = 0;
			// если отрицательный ответ
			if (_buffer._rBuffer[i] != (byte)'O' || _buffer._rBuffer[i + 1] != (byte)'k')
			{
				_transmitChanel.AddMessage(ClassError.exception_error, 0, "Команда не выполнена...");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sends whatever frame is currently in _buffer, making up to three attempts.
		/// </summary>
		public TypeError Transaction(Buffers bufPar)
		{
			int i;
			int retry = 0;
			const int MaxRetry = 3;
			string s = "";
			TypeError err = TypeError.no_error;

			for (i = 0; i < MaxRetry; i++)
			{
				err = _transmitChanel._worker._transmitProtocol.Transaction(_buffer, _waitTout, ConnectionParams.ProtoType._free, ref s);
				switch (err)
				{
					// This break leaves only the switch, so the loop tries again at once. Timeouts
					// are not counted in retry.
					case TypeError.timeout_error:	// NO ANSWER
						break;
					case TypeError.no_error:		// OK
						// A reply that is not "Ok" is counted in retry and sent again after 500
						// ms.
						if (AnalizeAnswer())
							return err;
						// повтор 
						Thread.Sleep(500);
						retry++;
						break;
					// Any other error ends the exchange at once with that error. The message box
					// appears only when the protocol supplied text.
					default:						// ERROR
						if (s != "")
							_formMain.MyMessageBox(_StrAdd + s, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						return err;
				}
			}
			// если № попыток > 0 значит команду послали но ответа не получили
			if (retry > 0)
				_formMain.MyMessageBox(_StrAdd + "команда не выполнена!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			else	// если вернуло таймаут значит не ответило
				_formMain.MyMessageBox(_StrAdd + "прибор не отвечает!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			// Both outcomes of running out of attempts return fatal_error to the caller.
			return TypeError.fatal_error;
		}

		// установить значение меры R
		public bool SetMeraR(float value)
		{
			// The value is checked before connecting, so an invalid R opens no connection and
			// shows a message box instead of a log entry.
			int i;

			// проверяем сопротивление
			for (i = 0; i < _RValues.Length; i++)
			{
				if (value == _RValues[i])
					break;
			}
			// выбрано недопустимое значение - обрабатываем ошибку
			if (i == _RValues.Length)
			{
				_formMain.MyMessageBox(String.Format("Выбрано недопустимое значение сопротивления при установке меры сопротивления {0}", FloatFormatter.Set(value)), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			// From here on every return path disconnects.
			if (_transmitChanel._worker.Connect() != TypeError.no_error)
			{
				_formMain.MyMessageBox(_StrAdd + _transmitChanel._worker.GetStrLastError(), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return false;
			}
			_transmitChanel.AddMessage(ClassError.infomessage_error, 0, String.Format("Установка меры R в значение {0} (Ом)...", FloatFormatter.Set(value)));
			// подготовка блока с командой записи значения в рег-р
			if (CreateWriteMeraR(value)) { if (Transaction(_buffer) != TypeError.no_error) { _transmitChanel._worker.Disconnect(); return false; } }

			_transmitChanel._worker.Disconnect();
			return true;
		}

		// установить значение меры I
		public bool SetMeraI(float value)
		{
			// Same exact-match check as SetMeraR, done before connecting.
			int i;

			// проверяем ток
			for (i = 0; i < _IValues.Length; i++)
			{
				if (value == _IValues[i])
					break;
			}
			// выбрано недопустимое значение - обрабатываем ошибку
			if (i == _IValues.Length)
			{
				_formMain.MyMessageBox(String.Format("Выбрано недопустимое значение при установке меры тока {0}", FloatFormatter.Set(value)), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (_transmitChanel._worker.Connect() != TypeError.no_error)
			{
				_formMain.MyMessageBox(_StrAdd + _transmitChanel._worker.GetStrLastError(), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return false;
			}
			// Writes the same current to measures 1..4 in order. The first failure disconnects and
			// stops, and the measures already written keep the new value.
			for (i = 0; i < 4; i++)
			{
				_transmitChanel.AddMessage(ClassError.infomessage_error, 0, String.Format("Установка меры I{0} в значение {1} (мА)...", i+1, FloatFormatter.Set(value)));
				// подготовка блока с командой записи значения в рег-р
				if (CreateWriteMeraI(i, value)) { if (Transaction(_buffer) != TypeError.no_error) { _transmitChanel._worker.Disconnect(); return false; } }
			}
			_transmitChanel._worker.Disconnect();
			return true;
		}

		public bool SetImpulse(byte MeraN, UInt16 Number, float Duration, float Period)
		{
			int i;
			string s = "";
			// MeraN is a byte, so only 0 and 1 pass.
			if (MeraN >= 2)
			{
				s = String.Format("Недопустимое значение номера меры N{0}!", MeraN);
				_formMain.MyMessageBox(s, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (_transmitChanel._worker.Connect() != TypeError.no_error)
			{
				_formMain.MyMessageBox(_StrAdd + _transmitChanel._worker.GetStrLastError(), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return false;
			}
			// Send order: select channel N, count low then high byte, control word low then high
			// byte. Each frame needs its own "Ok" before the next one is sent.
			_transmitChanel.AddMessage(ClassError.infomessage_error, 0, String.Format("Установка параметров меры N{0}...", MeraN));
			// подготовка блока с командой записи значения в рег-р
			if (CreateSetMeraForN(1)) { if (Transaction(_buffer) != TypeError.no_error) { _transmitChanel._worker.Disconnect(); return false; } }
			// i is passed as IsHiByte: 0 sends the low byte, 1 the high byte.
			for (i = 0; i < 2; i++)
			{
				s = String.Format("Установка {0} импульсов для меры N{1} {2}", Number, MeraN, (i == 0) ? " (младший байт)!" : " (старший байт)!");
				_transmitChanel.AddMessage(ClassError.infomessage_error, 0, s);
				// подготовка блока с командой записи значения в рег-р
				if (!CreateWriteImpulseNumber(MeraN, i, Number) || Transaction(_buffer) != TypeError.no_error) { _transmitChanel._worker.Disconnect(); return false; }
			}
			for (i = 0; i < 2; i++)
			{
				s = String.Format("Установка периода {0} (мс) и длительности {1} (мс) для меры N{2} {3}", FloatFormatter.Set(Period), FloatFormatter.Set(Duration), MeraN, (i == 0) ? " (младший байт)!" : " (старший байт)!");
				_transmitChanel.AddMessage(ClassError.infomessage_error, 0, s);
				// подготовка блока с командой записи значения в рег-р
				if (!CreateWritePeriodAndDurationOfImpulse(MeraN, i, Duration, Period) || Transaction(_buffer) != TypeError.no_error) { _transmitChanel._worker.Disconnect(); return false; }
			}
			_transmitChanel._worker.Disconnect();
			return true;
		}

		/// <summary>
		/// Sends only the start frame 'C' 1, in its own connection.
		/// </summary>
		public bool PuskImpulse()
		{
			if (_transmitChanel._worker.Connect() != TypeError.no_error)
			{
				_formMain.MyMessageBox(_StrAdd + _transmitChanel._worker.GetStrLastError(), "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return false;
			}
			_transmitChanel.AddMessage(ClassError.infomessage_error, 0, "Пуск импульсов...");
			if (CreateWriteStartStopImpulse(1)) { if (Transaction(_buffer) != TypeError.no_error) { _transmitChanel._worker.Disconnect(); return false; } }
			_transmitChanel._worker.Disconnect();
			return true;
		}
	}
}
