/*
 * Holds the settings for one device connection with their defaults: serial port parameters, a
 * modem phone number, and a TCP address and port. It also keeps the channel type and mode, and
 * display names for the channel kinds and protocols.
 */
using CommonNamespace;
using System.IO.Ports;

namespace TransmitNamespace
{
    class ConnectionParams
    {
        public const string Direct = "Непосредственное";
        public const string Modem = "Модемное";
        public const string IPNetworkTCP = "IP network (TCP)";

        public string _comname = "COM1";
        /// <summary>
        /// The defaults give 9600 baud, 8 data bits, one stop bit, no parity and no handshake.
        /// </summary>
        public int _combaudRate = 9600;
        public int _comdataBits = 8;
        public StopBits _comstopbits = StopBits.One;
        public Parity _comparity = Parity.None;
        public Handshake _comhandshake = Handshake.None;

        public string _phonenumber = "0123456789";

        public string _ipaddress = "0.0.0.0";
        public int _ipport = 5001;
        
        public bool _autoBaudRate = false;

        public ChanelType _type = ChanelType._directcom;
        public Mode _mode = Mode._auto;

        /// <summary>
        /// These names follow the same order as the ProtoType values 0 to 4.
        /// </summary>
        public const string ProtocolFree = "FREE";
        public const string ProtocolModbusRtu = "Modbus RTU";
        public const string ProtocolModbusAscii = "Modbus ASCII";
        public const string ProtocolModbusTcp = "Modbus TCP";
        public const string ProtocolPpp = "Modbus PPP";

        public enum ChanelType
        {
            _directcom = 0, //отдельное СОМ-соединение
            _modemcom = 1,   //модемное СОМ-соединение
            _ipnet = 2,     //соединение по локальной сети (протокол TCP)
            /// <summary>
            /// Here and in the enums below, _size equals the count of members before it.
            /// </summary>
            _size = 3
        }

        public enum Mode
        {
            _auto = 0,
            _manual = 1,
            _size = 2
        }

        public enum ProtoType
        {
            _free = 0,
            _modbusrtu = 1,
            _modbusascii = 2,
            _modbustcp = 3,
            _ppp = 4,
            _size = 5,
        }



    }//ConnectionParams
}//namespace TransmitNamespace
