/*
 * Holds the settings for one Modbus exchange in a mutable parameter object, and keeps a table of
 * extended error codes paired with their text. ModbusProtocolParams is reset by Clear, which the
 * constructor also calls, so a cleared instance matches a new one. ModbusExtendErrors stores codes
 * and strings in two lists that Add fills together, so one index names the same entry in both.
 */
using System;
using System.Collections.Generic;

namespace ProtocolNamespace
{
    class ModbusProtocolParams
    {
        public byte netAddr;
        public byte func;

        public UInt16 AddrR;
        public UInt16 RegsR;
        public UInt16 AddrW;
        public UInt16 RegsW;

        public byte[] src;
        public Int32 srcoffset;

        public byte[] dest;
        public Int32 destoffset;

        public Buffers bufPar;

        public TransmitProtocol tp;
        public TransmitNamespace.ConnectionParams.ProtoType protoType;

        public Int32 repeatTimeout;
        public Int32 repeatCnt;

        public UInt16 Fileno;
        public UInt16 Recno;

        internal ModbusProtocolParams()
        {
            Clear();
        }

        internal void Clear()
        {
            netAddr = 0;
            func = 0;

            AddrR = 0;
            RegsR = 0;
            AddrW = 0;
            RegsW = 0;

            src = null;
            srcoffset = 0;

            dest = null;
            destoffset = 0;

            bufPar = null;

            tp = null;
            // After Clear, the protocol type defaults to Modbus RTU.
            protoType = TransmitNamespace.ConnectionParams.ProtoType._modbusrtu;

            repeatTimeout = 0;
            repeatCnt = 0;

            Fileno = 0;
            Recno = 0;
        }
    }

    class ModbusExtendErrors
    {
        /// <summary>
        /// Parallel to _str: Add appends to both lists at once, so their counts stay equal and
        /// Count can read either one.
        /// </summary>
        private List<byte> _code = new List<byte>();
        private List<String> _str = new List<String>();

        public ModbusExtendErrors()
        {
        }

        public Int32 Count
        {
            get { return _code.Count; }
        }

        public byte GetCode(Int32 index)
        {
            if ((index >= 0) && (index < _code.Count))
            {
                return _code[index];
            }
            // An out-of-range index returns 0xff instead of throwing, so callers cannot tell it
            // apart from a stored 0xff code.
            return 0xff;
        }
        public String GetStr(Int32 index)
        {
            if ((index >= 0) && (index < _str.Count))
            {
                return _str[index];
            }
            // An out-of-range index yields an empty string rather than an exception.
            return "";
        }

        public void Add(byte code, String str)
        {
            _code.Add(code);
            _str.Add(str);
        }
    }
}
