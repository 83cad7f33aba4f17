/*
 * Holds a 32-bit serial number and two 16-bit values, and converts them to and from an 8-byte
 * block inside a larger byte buffer. FromBuffer and ToBuffer handle the fields in the same order:
 * serial, then _IOut, then _Archive. Both report errors through the given logger instead of
 * throwing, and both return how many bytes they got through.
 */
using System;

using System.Runtime.InteropServices;

using CommonNamespace;
using CommunicationsNamespace;

namespace PeltaTo
{
    class Manufacture
    {
        #region fields
        public UInt32 _SerialNum;
        public UInt16 _IOut;
        public UInt16 _Archive;
        #endregion

        #region public methods
        public Manufacture()
        {
            this.Clear();
        }
        #endregion

        #region methods
        /// <summary>
        /// Fixed at 8 bytes: 4 for the UInt32 plus 2 for each UInt16. Both conversions compare
        /// their running offset against it.
        /// </summary>
        public int Size
        {
            get { return 8; }
        }
        public void Clear()
        {
            this._SerialNum = 0;
            this._IOut = 0;
            this._Archive = 0;
        }

        public int FromBuffer(Byte[] buffer, int offset, ILogger logger)
        {
            // at counts bytes consumed past offset. If a read throws, at keeps the bytes read
            // before the failure: 6 when the serial and _IOut fit but _Archive does not, with
            // those two fields already overwritten.
            Int32 at = 0;

            try
            {
                // BitConverter reads in the machine's byte order, so the buffer layout follows the
                // host's endianness.
                this._SerialNum = BitConverter.ToUInt32(buffer, offset + at);
                at += Marshal.SizeOf(this._SerialNum); // 4

                this._IOut = BitConverter.ToUInt16(buffer, offset + at);
                at += Marshal.SizeOf(this._IOut); // 2

                this._Archive = BitConverter.ToUInt16(buffer, offset + at);
                at += Marshal.SizeOf(this._Archive); // 2

                if (at != this.Size)
                    logger.AddMessage(ClassError.exception_error, 0, this.GetType().ToString() + " unexpected length");
            }
            catch (Exception error)
            {
                logger.AddMessage(ClassError.exception_error, 0, error.Message);
            }

            return at;
        }
        
        public int ToBuffer(Byte[] buffer, int offset, ILogger logger)
        {
            Int32 at = 0;
            try
            {
                // at is added to offset and also passed by reference. Each helper must advance it
                // by the width it wrote, or the next field lands in the wrong place and the Size
                // check fails.
                Common.UInt32ToBuffer(this._SerialNum, buffer, offset + at, ref at);
                Common.UInt16ToBuffer(this._IOut, buffer, offset + at, ref at);
                Common.UInt16ToBuffer(this._Archive, buffer, offset + at, ref at);

                if (at != this.Size)
                    logger.AddMessage(ClassError.exception_error, 0, this.GetType().ToString() + " unexpected length");
            }
            catch (Exception error)
            {
                logger.AddMessage(ClassError.exception_error, 0, error.Message);
            }

            return at;
        }

        /// <summary>
        /// Copies all three fields. src must not be null, because this copy has no try around it.
        /// </summary>
        public void CopyFrom(Manufacture src)
        {
            this._SerialNum = src._SerialNum;
            this._IOut = src._IOut;
            this._Archive = src._Archive;
        }
        #endregion
    }
}
