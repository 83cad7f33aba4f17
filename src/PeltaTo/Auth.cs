/*
 * Holds an authorization record of a 16-bit access level, a 16-byte array and a 32-bit time stamp,
 * and moves it to and from byte buffers in that order. FromBuffer and ToBuffer return the bytes
 * handled and report failures through the logger instead of throwing. Clear zeroes every field.
 * CopyFrom copies values into the existing array.
 */
using System;
using CommonNamespace;
using CommunicationsNamespace;
using System.Runtime.InteropServices;

namespace PeltaTo
{
    class Auth
    {
        public UInt16 _AccessLevel;
        public byte[] _Array;
        public UInt32 _TimeStamp;

        public Auth()
        {
            _Array = new byte[16];
            Clear();
        }

        public int Size
        {
            // Fixed wire length: 2 bytes of access level, 16 of array and 4 of time stamp give 22.
            get { return 22; }
        }

        public void Clear()
        {
            for (int i = 0; i < _Array.Length; i++)
                _Array[i] = 0;
            _AccessLevel = 0;
            _TimeStamp = 0;
        }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int result = 0;
            try
            {
                _AccessLevel = BitConverter.ToUInt16(buffer, offset + result);
                // Marshal.SizeOf on the field value gives 2 for UInt16 here and 4 for UInt32
                // below.
                result += Marshal.SizeOf(_AccessLevel);
                Array.Copy(buffer, offset + result, _Array, 0, _Array.Length);
                result += _Array.Length;
                _TimeStamp = BitConverter.ToUInt32(buffer, offset + result);
                result += Marshal.SizeOf(_TimeStamp);

                // A mismatch is only logged. If an exception stops reading part way, earlier
                // fields keep their new values and result counts only the bytes read before the
                // failure.
                if (result != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");

            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return result;
        }

        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int result = 0;
            try
            {
                // The Common helper advances result through its ref argument, so no separate
                // addition follows, unlike the array copy.
                Common.UInt16ToBuffer(_AccessLevel, buffer, offset + result, ref result);
                Array.Copy(_Array, 0, buffer, offset + result, _Array.Length);
                result += _Array.Length;
                Common.UInt32ToBuffer(_TimeStamp, buffer, offset + result, ref result);

                if (result != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");

            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return result;
        }

        /// <summary>
        /// src must be non-null with an array of at least 16 bytes; _Array keeps its identity, only
        /// its contents change.
        /// </summary>
        public void CopyFrom(Auth src)
        {
            _AccessLevel = src._AccessLevel;
            Array.Copy(src._Array, 0, _Array, 0, _Array.Length);
            _TimeStamp = src._TimeStamp;
        }        
    }
}
