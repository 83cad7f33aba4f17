/*
 * Holds one discrete-input setting (type, level, weight and anti-bounce value) and converts it to
 * and from a fixed 10-byte layout: two ushorts, a float, then a ushort. FromBuffer and ToBuffer
 * walk the fields in the same order. Both log errors instead of throwing, and return the number of
 * bytes handled.
 */
using System;
using System.Runtime.InteropServices;
using CommunicationsNamespace;
using CommonNamespace;

namespace PeltaTo
{
    class DIInput
    {
        /// <summary>
        /// Stores a tDIType value as a raw number, and nothing here checks its range.
        /// </summary>
        public ushort _type;
        public ushort _level;
        public float _weight;
        public ushort _tantibounce;

        public enum tDIType
        {
            notused_ditype = 0,
            impulse_count_ditype,
            discrete_inp_ditype,
            size_ditype
        }

        /// <summary>
        /// Indexed by tDIType, with one entry per value below size_ditype.
        /// </summary>
        public static string[] StrDIType = new string[] { "не исп.", "счет имп.", "дискр.вход" };


        public enum tLevelType
        {
            nz_leveltype = 0,
            nr_leveltype,
            size_leveltype
        }

        /// <summary>
        /// Indexed by tLevelType, with one entry per value below size_leveltype.
        /// </summary>
        public static string[] StrLevelType = new string[] { "НЗ", "НР" };


        public const int DIINPUTCNT = 2;
        public DIInput()
        {
            Clear();
        }
        /// <summary>
        /// 2 + 2 + 4 + 2 = 10 bytes, matching the field order used by FromBuffer and ToBuffer.
        /// </summary>
        public int Size { get { return 10; } }
        public void Clear()
        {
            _type = 0;
            _level = 0;
            _weight = 0;
            _tantibounce = 0;
        }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            // c counts the bytes read so far, so each field is read at offset + c.
            int c = 0;
            try
            {
                _type = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_type);
                _level = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_level);
                _weight = BitConverter.ToSingle(buffer, offset + c);
                c += Marshal.SizeOf(_weight);
                _tantibounce = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_tantibounce);

                // Logs a message if the summed field sizes ever differ from Size.
                if (c != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch(Exception ex)
            {
                // A short buffer lands here. The partial count is returned, and fields read before
                // the failure keep their new values while the rest keep their old ones.
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }

            return c;
        }

        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                // Each helper gets c by ref, and the Size check below relies on it advancing c by
                // the bytes written.
                Common.UInt16ToBuffer(_type, buffer, offset + c, ref c);
                Common.UInt16ToBuffer(_level, buffer, offset + c, ref c);
                Common.FloatToBuffer(_weight, buffer, offset + c, ref c);
                Common.UInt16ToBuffer(_tantibounce, buffer, offset + c, ref c);

                if (c != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch(Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }
            return c;
        }
        /// <summary>
        /// Copies each field one by one and does not check src for null.
        /// </summary>
        public void CopyFrom(DIInput src)
        {
            _type = src._type;
            _level = src._level;
            _weight = src._weight;
            _tantibounce = src._tantibounce;
        }


    }
}
