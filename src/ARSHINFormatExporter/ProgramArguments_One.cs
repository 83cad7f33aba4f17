/*
 * Models one device's verification record, with a nested type for a measuring instrument used in
 * it. Both types are plain get/set properties over private fields, with no validation or computed
 * values. A record holds its details as strings, two DateTimes and two flags, plus two lists:
 * Mieta of plain strings and Mis of instrument entries. Instruments can be copied field by field
 * with CopyFrom; nothing else links the two types.
 */
using System;
using System.Collections.Generic;

namespace ARSHINFormatExporter
{
    /// <summary>
    /// One device's verification record for the external converter. Serialized as XML, so the
    /// member names are the element names the converter reads. Lists start empty, because
    /// XmlSerializer appends to them when reading.
    /// </summary>
    public class ProgramArguments_One
    {
        /// <summary>
        /// One measuring instrument used in the verification. TypeNum, ManufactureNum and
        /// InventoryNum stay null until set.
        /// </summary>
        public class ProgramArguments_One_Mi
        {
            private string _mi;                 // средство измерений
            private string _typeNum;            // регистрационный номер типа
            private string _manufactureNum;     // заводской номер
            private string _inventoryNum;       // инвентарный номер

            /// <summary>
            /// XmlSerializer needs this public parameterless constructor to create an instrument
            /// when reading; it leaves all four fields null.
            /// </summary>
            public ProgramArguments_One_Mi()
            {
            }

            /// <summary>
            /// Only Mi is set here; a caller fills the three numbers through their setters.
            /// </summary>
            public ProgramArguments_One_Mi(string mi)
            {
                _mi = mi;
            }

            public string Mi
            {
                get { return _mi; }
                set { _mi = value; }
            }

            public string TypeNum
            {
                get { return _typeNum; }
                set { _typeNum = value; }
            }

            public string ManufactureNum
            {
                get { return _manufactureNum; }
                set { _manufactureNum = value; }
            }

            public string InventoryNum
            {
                get { return _inventoryNum; }
                set { _inventoryNum = value; }
            }

            /// <summary>
            /// Copies the four string references from src, reading its private fields directly.
            /// Strings are immutable, so later changes to src do not reach this instance. A null
            /// src throws NullReferenceException before any field changes.
            /// </summary>
            public void CopyFrom(ProgramArguments_One_Mi src)
            {
                _mi = src._mi;
                _typeNum = src._typeNum;
                _manufactureNum = src._manufactureNum;
                _inventoryNum = src._inventoryNum;
            }
        }

        private string _registerNumber;         // регистрационный номер в ФИФ
        private string _serialNumber;           // заводской номер прибора
        private string _deviceName;             // наименование прибора
        private string _signCipher;             // шифр знака поверки (код организации)
        private string _organization;           // организация, выполнившая поверку
        /// <summary>
        /// An unset date stays DateTime.MinValue, and nothing checks that _validDate falls after
        /// _verificationDate.
        /// </summary>
        private DateTime _verificationDate;     // дата поверки
        private DateTime _validDate;            // поверка действительна до
        private string _certNum;                // номер свидетельства
        /// <summary>
        /// Both flags start false and are independent of each other; setting one does not clear the
        /// other.
        /// </summary>
        private bool _signInPassport;           // знак поверки в паспорте
        private bool _signOnDevice;             // знак поверки на приборе
        private string _methodicName;           // методика поверки
        private string _stickerNum;             // номер наклейки
        /// <summary>
        /// _productionYear is free text, not a number, so any string the caller gives is stored as
        /// is.
        /// </summary>
        private string _productionYear;         // год выпуска
        private string _metrologistLastname;    // фамилия поверителя
        /// <summary>
        /// Mieta holds bare strings while Mis holds structured entries, so the two lists are filled
        /// separately and may differ in length.
        /// </summary>
        private List<string> _mieta = new List<string>();                                   // эталоны
        private List<ProgramArguments_One_Mi> _mis = new List<ProgramArguments_One_Mi>();   // средства измерений
        private string _temperature;            // температура
        private string _pressure;               // давление
        private string _humidity;               // влажность
        private string _type;                   // тип поверки (первичная/периодическая)

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; the field initializers run
        /// before its empty body.
        /// </summary>
        public ProgramArguments_One()
        {
        }

        public string RegisterNumber
        {
            get { return _registerNumber; }
            set { _registerNumber = value; }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public string SignCipher
        {
            get { return _signCipher; }
            set { _signCipher = value; }
        }

        public string Organization
        {
            get { return _organization; }
            set { _organization = value; }
        }

        public DateTime VerificationDate
        {
            get { return _verificationDate; }
            set { _verificationDate = value; }
        }

        public DateTime ValidDate
        {
            get { return _validDate; }
            set { _validDate = value; }
        }

        public string CertNum
        {
            get { return _certNum; }
            set { _certNum = value; }
        }

        public bool SignInPassport
        {
            get { return _signInPassport; }
            set { _signInPassport = value; }
        }

        public bool SignOnDevice
        {
            get { return _signOnDevice; }
            set { _signOnDevice = value; }
        }

        public string MethodicName
        {
            get { return _methodicName; }
            set { _methodicName = value; }
        }

        public string StickerNum
        {
            get { return _stickerNum; }
            set { _stickerNum = value; }
        }

        public string ProductionYear
        {
            get { return _productionYear; }
            set { _productionYear = value; }
        }

        public string MetrologistLastname
        {
            get { return _metrologistLastname; }
            set { _metrologistLastname = value; }
        }

        /// <summary>
        /// The setter stores whatever list it gets, null included, and does not copy it, so the
        /// caller and this record share one list afterwards.
        /// </summary>
        public List<string> Mieta
        {
            get { return _mieta; }
            set { _mieta = value; }
        }

        /// <summary>
        /// The getter returns the live list, so callers can add instruments directly without
        /// calling the setter.
        /// </summary>
        public List<ProgramArguments_One_Mi> Mis
        {
            get { return _mis; }
            set { _mis = value; }
        }

        public string Temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }

        public string Pressure
        {
            get { return _pressure; }
            set { _pressure = value; }
        }

        public string Humidity
        {
            get { return _humidity; }
            set { _humidity = value; }
        }

        /// <summary>
        /// Type is an unchecked string; nothing limits it to a fixed set of values.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
