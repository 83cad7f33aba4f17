/*
 * Holds the program's connection, report and storage options as public read/write properties, each
 * backed by a private field with a default value. Load obtains an instance through Serializer and
 * adjusts one flag afterwards; Save hands the current instance back to the same Serializer.
 * CopyFrom and IsEquals cover the same sixteen fields, so a copy made by CopyFrom compares equal
 * to its source until either is changed. StrConnectType is neither copied nor compared.
 */
using System;
using System.Net;
using CommonNamespace;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ZendaVex
{
	public class Settings
	{
		// Параметры подключения
		public enum tConnectType { ethernet, direct, size };	// тип подключения
		public string[] StrConnectType = new string[] { "IP network (TCP)", "прямое (СОМ-порт)" };
		private string _ipaddr = "127.0.0.1";					// сетевой адрес (по-умолчанию)
		private int _ipport = 5001;								// сетевой порт (по-умолчанию)
		private tConnectType _connecttype;						// тип подключения
		private string _commport = "";                          // СОМ-порт для прибора
		private int _baudRate = 9600;                           // скорость соединения в бодах для прибора
		private string _commportsks6 = "COM1";					// СОМ-порт для СКС-6
		private List<string> _poveritelList = new List<string>();   // список поверителей
		private bool _autoBaudRate = true;                      // автоматическое определение скорости соединения
		private string _owner = "ООО \"ОБРАЗЕЦ\"";          // Владелец
		private string _formNumber = "435-3-50";				// Номер формы
		private int _reportType = 1;							// тип оформления результата (1-пригодно,0-годно)
		private bool _autoFormNumber = true;					// автоматическое формирование номера
		private bool _dbUseWorkFolder = true;                   // использование рабочей папки для БД
		private string _dbWorkFolder = "";                      // Рабочая папка для БД (если задана)
		private bool _createPDFWhilePrinting = false;           // Признак: создавать ли PDF файл при печати
		private bool _useBarCodeScanner = true;                 // Признак: использовать ли сканер штрих-кодов

		public string IPAddress
		{
			get { return _ipaddr; }
			set { _ipaddr = value; }
		}

		public int IPPort
		{
			get { return _ipport; }
			set { _ipport = value; }
		}

		public tConnectType ConnectType
		{
			get { return _connecttype; }
			set { _connecttype = value; }
		}

		public string CommPort
		{
			get { return _commport; }
			set { _commport = value; }
		}

		public string Owner
		{
            get { return _owner; }
            set { _owner = value; }
        }

		public string FormNumber
		{
            get { return _formNumber; }
            set { _formNumber = value; }
        }

		public int BaudRate
		{
			get { return _baudRate; }
			set { _baudRate = value; }
		}

		public string CommPortSks6
		{
			get { return _commportsks6; }
			set { _commportsks6 = value; }
        }

		/// <summary>
		/// The setter replaces the list reference itself, so after assignment this object and the
		/// caller share one list; CopyFrom, by contrast, refills whatever list is current here.
		/// </summary>
		public List<string> PoveritelList
		{
			get { return _poveritelList; }
			set { _poveritelList = value; }
        }

		public bool AutoBaudRate
		{
			get { return _autoBaudRate; }
			set { _autoBaudRate = value; }
        }

		public int ReportType
		{
			get { return _reportType; }
			set { _reportType = value; }
        }

		public bool AutoFormNumber
		{
			get { return _autoFormNumber; }
			set { _autoFormNumber = value; }
        }

        public string DbWorkFolder
        {
            get { return _dbWorkFolder; }
			set { _dbWorkFolder = value; }
		}

		public bool DbUseWorkFolder
        {
            get { return _dbUseWorkFolder; }
            set { _dbUseWorkFolder = value;	}
        }

		public bool CreatePDFWhilePrinting
		{
			get { return _createPDFWhilePrinting; }
			set { _createPDFWhilePrinting = value; }
		}

		public bool UseBarCodeScanner
		{
			get { return _useBarCodeScanner; }
			set { _useBarCodeScanner = value; }
		}

		/// <summary>
		/// Requires a non-null src. Scalars and strings are assigned directly, while the inspector
		/// list is rebuilt element by element, so later additions to src's list do not appear in
		/// this object.
		/// </summary>
		public void CopyFrom(Settings src)
		{
			_ipaddr = src._ipaddr;
			_ipport = src._ipport;
			_connecttype = src._connecttype;
			_commport = src._commport;
			_baudRate = src._baudRate;
			_commportsks6 = src._commportsks6;
			_owner = src._owner;
			_formNumber = src._formNumber;
			_reportType = src._reportType;

			// Clearing first keeps the result equal to src's list instead of appending to entries
			// already present.
			_poveritelList.Clear();
			for (int i = 0; i < src._poveritelList.Count; i++)
				_poveritelList.Add( src._poveritelList[i] );

			_autoBaudRate = src._autoBaudRate;
			_autoFormNumber = src._autoFormNumber;
			_dbWorkFolder = src._dbWorkFolder;
			_dbUseWorkFolder = src._dbUseWorkFolder;
			_createPDFWhilePrinting = src._createPDFWhilePrinting;
			_useBarCodeScanner = src._useBarCodeScanner;
		}

		/// <summary>
		/// Returns null when Serializer yields null, and the null check skips the adjustment in
		/// that case. A loaded file with DbUseWorkFolder false and an empty DbWorkFolder comes back
		/// with DbUseWorkFolder true, since there is no folder to fall back on.
		/// </summary>
		public static Settings Load(string filename)
		{
			Settings s = (Settings)Serializer.Load(typeof(Settings), filename);

			if ( s != null && !s._dbUseWorkFolder && s._dbWorkFolder.Equals("") )
				s._dbUseWorkFolder = true;

			return s;
		}
		public bool Save(string filename)
		{
			return Serializer.Save(this, filename);
		}

        /// <summary>
        /// Requires a non-null cmp. Each differing field adds one to err; strings compare by value
        /// with the != operator. The inspector lists first compare by count, then element by
        /// element in order, stopping at the first mismatch, so a list difference adds at most one.
        /// For example, ["A","B"] against ["B","A"] is unequal even though both hold the same
        /// names.
        /// </summary>
        public bool IsEquals(Settings cmp)
        {
            int err = 0;

            if (_ipaddr != cmp._ipaddr) err++;
            if (_ipport != cmp._ipport) err++;
            if (_owner != cmp._owner) err++;
            if (_formNumber != cmp._formNumber) err++;
            if (_connecttype != cmp._connecttype) err++;
            if (_commport != cmp._commport) err++;
            if (_baudRate != cmp._baudRate) err++;
            if (_commportsks6 != cmp._commportsks6) err++;
            if (_reportType != cmp._reportType) err++;
            if (_poveritelList.Count != cmp._poveritelList.Count) err++;
            else
            {
                for (int i = 0; i < _poveritelList.Count; i++)
                    if (_poveritelList[i] != cmp._poveritelList[i]) { err++; break; }
            }
            if (_autoBaudRate != cmp._autoBaudRate) err++;
            if (_autoFormNumber != cmp._autoFormNumber) err++;
            if (_dbWorkFolder != cmp._dbWorkFolder) err++;
            if (_dbUseWorkFolder != cmp._dbUseWorkFolder) err++;
            if (_createPDFWhilePrinting != cmp._createPDFWhilePrinting) err++;
            if (_useBarCodeScanner != cmp._useBarCodeScanner) err++;

            // Only zero or non-zero matters; the number of differing fields is not returned.
            return err == 0 ? true : false;
        }

    }
}
