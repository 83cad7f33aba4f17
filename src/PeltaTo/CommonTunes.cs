/*
 * Holds five 16-bit settings and converts them to and from a fixed 10-byte block in a byte buffer,
 * with CopyFrom duplicating them between instances. FromBuffer and ToBuffer walk the fields in the
 * same order (_netAddr, _reportHour, _reportDay, _piterflow, _baudrate), keep a running byte
 * count, log errors through the supplied logger instead of throwing, and return that count.
 */
using System;
using MySql.Data.MySqlClient;
using CommonNamespace;
using System.Runtime.InteropServices;
using CommunicationsNamespace;
namespace PeltaTo
{
    class CommonTunes
    {
        /// <summary>
        /// Each string sits at the same index as the matching tBaudRates member, and SIZE_BAUDRATE
        /// equals 8, the array length.
        /// </summary>
        static public string[] StrBaudRates = { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };
        public enum tBaudRates
        {
            COM_1200, COM_2400, COM_4800, COM_9600, COM_19200, COM_38400, COM_57600, COM_115200, SIZE_BAUDRATE
        };
        public UInt16 _netAddr;

        public UInt16 _reportHour;
        public UInt16 _reportDay;

        public UInt16 _piterflow;
        public UInt16 _baudrate;
        public CommonTunes()
        {
            Clear();
        }
        /// <summary>
        /// Five UInt16 fields of 2 bytes each give the 10-byte block size that both conversions
        /// check against.
        /// </summary>
        public int Size { get { return 2 * 5; } }
        public void Clear()
        {
            _netAddr = 0;
            _reportHour = 0;
            _reportDay = 0;
            _piterflow = 0;
            _baudrate = 0;
        }

        /// <summary>
        /// Returns the bytes consumed, 10 on success; with offset 4 the fields come from bytes 4-5,
        /// 6-7, 8-9, 10-11 and 12-13. If the buffer is too short, BitConverter throws, the message
        /// is logged, and the count read so far is returned, leaving the later fields unchanged.
        /// </summary>
        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                _netAddr = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_netAddr);
                _reportHour = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_reportHour);
                _reportDay = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_reportDay);
                _piterflow = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_piterflow);
                _baudrate = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_baudrate);
                if (c != Size)
                {
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
                }
            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return c;
        }

        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                // c is passed by ref so the helper can advance the running count that is compared
                // with Size below.
                Common.UInt16ToBuffer(_netAddr, buffer, offset + c, ref c);
                Common.UInt16ToBuffer(_reportHour, buffer, offset + c, ref c);
                Common.UInt16ToBuffer(_reportDay, buffer, offset + c, ref c);
                Common.UInt16ToBuffer(_piterflow, buffer, offset + c, ref c);
                Common.UInt16ToBuffer(_baudrate, buffer, offset + c, ref c);
                if (c != Size)
                {
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
                }
            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return c;
        }
        public void CopyFrom(CommonTunes src)
        {
            _netAddr = src._netAddr;
            _reportHour = src._reportHour;
            _reportDay = src._reportDay;
            _piterflow = src._piterflow;
            _baudrate = src._baudrate;
        }
    }
}
