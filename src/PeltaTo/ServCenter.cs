/*
 * Holds one 32-bit unsigned value and moves it to and from a byte buffer at a given offset.
 * Failures and length mismatches are reported through the logger rather than thrown. Both
 * conversions return the number of bytes processed.
 */
using System;
using System.Runtime.InteropServices;
using CommonNamespace;

namespace PeltaTo
{
    class ServCenter
    {
        public uint _SerialNumVar;
        public ServCenter()
        {
            Clear();
        }
        /// <summary>
        /// Fixed wire size in bytes. Both conversions compare their byte count against it.
        /// </summary>
        public int Size
        {
            get
            {
                return 4;
            }
        }

        public void Clear()
        {
            _SerialNumVar = 0;
        }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int i = 0;
            try
            {
                // BitConverter reads in the machine's byte order. If fewer than four bytes follow
                // offset, it throws, the catch logs the error, and the method returns 0.
                _SerialNumVar = BitConverter.ToUInt32(buffer, offset + i);
                i += Marshal.SizeOf(_SerialNumVar);
                if (i != Size)
                {
                    logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
                }
            }
            catch (Exception e)
            {
                logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, e.Message);
            }
            return i;
        }

        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int i = 0;
            try
            {
                // i is passed by ref so the helper can advance it by the bytes written. The result
                // is then checked against Size.
                Common.UInt32ToBuffer(_SerialNumVar, buffer, offset + i, ref i);
                if (i != Size)
                {
                    logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
                }
            }
            catch (Exception e)
            {
                logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, e.Message);
            }
            return i;
        }

        /// <summary>
        /// Copies only the value field. src must not be null.
        /// </summary>
        public void CopyFrom(ServCenter src)
        {
            _SerialNumVar = src._SerialNumVar;
        }
    }
}
