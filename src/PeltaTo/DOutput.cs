using System;
using System.Runtime.InteropServices;
using CommunicationsNamespace;
using CommonNamespace;

namespace PeltaTo
{
    /// <summary>
    /// Discrete output (relay) settings; the field order is the wire order used by FromBuffer and
    /// ToBuffer. Firmware before 02.01 has no discrete output, so the block is absent there.
    /// </summary>
    class DOutput
    {
        public ushort Mode;
        public float UstavkaMin;
        public float UstavkaMax;

        /// <summary>
        /// One label per Mode value, in value order.
        /// </summary>
        public static string[] StrMode = new string[] { "не исп.", "ручной", "уставки" };

        public DOutput()
        {
            Clear();
        }
        /// <summary>
        /// Nothing on the wire before firmware 02.01.
        /// </summary>
        public int Size_less0201 { get { return 0; } }
        /// <summary>
        /// 2 (mode) + 4 (min) + 4 (max) = 10 bytes; at register 89 of Tunes the setpoints fall on
        /// registers 90 and 92.
        /// </summary>
        public int Size_more0201 { get { return 10; } }
        public void Clear()
        {
            Mode = 0;
            UstavkaMin = 0;
            UstavkaMax = 0;
        }

        /// <summary>
        /// Reads nothing and returns 0 for software below 02.01. Exceptions are logged, not
        /// thrown; the result then covers only the fields read before the failure.
        /// </summary>
        public int FromBuffer(byte[] buffer, int offset, ILogger logger, UInt16 software)
        {
            int c = 0;
            if (software < DeviceVersion.VERSION_0x0201)
                return c;
            try
            {
                Mode = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(Mode);
                UstavkaMin = BitConverter.ToSingle(buffer, offset + c);
                c += Marshal.SizeOf(UstavkaMin);
                UstavkaMax = BitConverter.ToSingle(buffer, offset + c);
                c += Marshal.SizeOf(UstavkaMax);

                if (c != Size_more0201)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }

            return c;
        }

        /// <summary>
        /// Must write fields in the same order FromBuffer reads them; writes nothing for software
        /// below 02.01.
        /// </summary>
        public int ToBuffer(byte[] buffer, int offset, ILogger logger, UInt16 software)
        {
            int c = 0;
            if (software < DeviceVersion.VERSION_0x0201)
                return c;
            try
            {
                Common.UInt16ToBuffer(Mode, buffer, offset + c, ref c);
                Common.FloatToBuffer(UstavkaMin, buffer, offset + c, ref c);
                Common.FloatToBuffer(UstavkaMax, buffer, offset + c, ref c);

                if (c != Size_more0201)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }
            return c;
        }
        public void CopyFrom(DOutput src)
        {
            Mode = src.Mode;
            UstavkaMin = src.UstavkaMin;
            UstavkaMax = src.UstavkaMax;
        }
    }
}
