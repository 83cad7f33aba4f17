/*
 * Holds the lower and upper bounds of a current output and copies them between the fields and a
 * raw byte buffer at a given offset. Reading and writing go float by float in the same order and
 * return the byte count reached, which the caller can add to its offset; errors are logged rather
 * than thrown.
 */
using System;
using System.Runtime.InteropServices;
using CommunicationsNamespace;
using CommonNamespace;

namespace PeltaTo
{
    /// <summary>
    /// Current output settings; the field order is the wire order used by FromBuffer and
    /// ToBuffer.
    /// </summary>
    class IOutput
    {
        public float _gmin;
        public float _gmax;

        public IOutput()
        {
            Clear();
        }
        /// <summary>
        /// 4 (gmin) + 4 (gmax) = 8 bytes.
        /// </summary>
        public int Size { get { return 8; } }
        public void Clear()
        {
            _gmin = 0;
            _gmax = 0;
        }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                // With 6 bytes left after offset, _gmin is read, the second ToSingle throws, the
                // message is logged and 4 is returned with _gmax unchanged.
                _gmin = BitConverter.ToSingle(buffer, offset + c);
                c += Marshal.SizeOf(_gmin);
                _gmax = BitConverter.ToSingle(buffer, offset + c);
                c += Marshal.SizeOf(_gmax);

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
                Common.FloatToBuffer(_gmin, buffer, offset + c, ref c);
                Common.FloatToBuffer(_gmax, buffer, offset + c, ref c);

                if (c != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }
            return c;
        }
        /// <summary>
        /// Copies both bounds by value, so later edits to src do not reach this object.
        /// </summary>
        public void CopyFrom(IOutput src)
        {
            _gmin = src._gmin;
            _gmax = src._gmax;
        }
    }
}
