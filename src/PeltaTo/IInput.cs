/*
 * Holds one input's type code and upper limit and moves them to and from a raw byte buffer at a
 * given offset. FromBuffer and ToBuffer walk the fields in the same order, advance a local count
 * and return it, so a caller can add the result to its offset to reach the next block. Both log
 * failures instead of throwing and check the count against Size.
 */
using System;
using System.Runtime.InteropServices;
using CommunicationsNamespace;
using CommonNamespace;

namespace PeltaTo
{
    /// <summary>
    /// One current (sensor) input's settings; the field order is the wire order used by
    /// FromBuffer and ToBuffer.
    /// </summary>
    class IInput
    {
        public ushort _type;
        public float _pmax;

        public IInput()
        {
            Clear();
        }
        /// <summary>
        /// 2 (type) + 4 (pmax) = 6 bytes. Two of them fill registers 79..84 of Tunes, which puts
        /// the DOutput setpoints at registers 90 and 92.
        /// </summary>
        public int Size { get { return 6; } }
        public void Clear()
        {
            _type = 0;
            _pmax = 0;
        }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                // BitConverter reads in the machine's byte order; with only 4 bytes left after
                // offset, _type is read, ToSingle throws, and 2 is returned with _pmax unchanged.
                _type = BitConverter.ToUInt16(buffer, offset + c);
                c += Marshal.SizeOf(_type);
                _pmax = BitConverter.ToSingle(buffer, offset + c);
                c += Marshal.SizeOf(_pmax);

                if (c != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }

            return c;
        }

        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                // Both helpers take c by ref, and the length check below relies on them adding
                // each field's width to it.
                Common.UInt16ToBuffer(_type, buffer, offset + c, ref c);
                Common.FloatToBuffer(_pmax, buffer, offset + c, ref c);

                if (c != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }
            return c;
        }
        public void CopyFrom(IInput src)
        {
            _type = src._type;
            _pmax = src._pmax;
        }
    }
}
