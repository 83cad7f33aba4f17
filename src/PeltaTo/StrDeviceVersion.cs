/*
 * Holds a fixed 20-byte version text and moves it to and from byte buffers. FromBuffer XORs each
 * read byte with 0x55 to store plain text, ToBuffer XORs only the written copy so the field stays
 * plain, and GetStrVersion reads the plain bytes as ASCII up to the first zero.
 */
using System;
using System.Text;
using CommonNamespace;
using CommunicationsNamespace;

namespace PeltaTo
{
    class StrDeviceVersion
    {
        public byte[] _StrDate;
        private int _StrDateSize = 20;
        private byte _XOR = 0x55;

        public StrDeviceVersion()
        {
            // The array starts all zero, so GetStrVersion returns an empty string until data is
            // loaded.
            _StrDate = new byte[_StrDateSize];
            Clear();
        }

        public int Size
        {
            get { return _StrDateSize; }
        }

        public void Clear()
        {
            for (int i = 0; i < _StrDate.Length; i++)
                _StrDate[i] = 0;
        }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int i;
            int count = 0;
            try
            {
                // If fewer than 20 bytes follow offset, Array.Copy throws before count grows, so
                // the catch logs it and 0 is returned.
                Array.Copy(buffer, offset + count, _StrDate, 0, _StrDateSize);
                count += _StrDateSize;
                for (i = 0; i < _StrDateSize; i++)
                    _StrDate[i] ^= _XOR;
                if (count != Size)
                    logger.AddMessage(ClassError.exception_error, 0, this.GetType().ToString() + " unexpected length");
            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return count;
        }

        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int i;
            int count = 0;
            try
            {
                // A too-short buffer makes Array.Copy throw, so 0 is returned.
                Array.Copy(_StrDate, 0, buffer, offset + count, _StrDateSize);
                for (i = 0; i < _StrDateSize; i++)
                    buffer[offset + count + i] ^= _XOR;
                count += _StrDateSize;
                if (count != Size)
                    logger.AddMessage(ClassError.exception_error, 0, this.GetType().ToString() + " unexpected length");
            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return count;
        }

        public void CopyFrom(StrDeviceVersion src)
        {
            Array.Copy(src._StrDate, 0, _StrDate, 0, _StrDateSize);
        }

        public string GetStrVersion()
        {
            int i;
            // With no zero byte the whole 20 bytes are used; bytes 'V','1',0 give cnt 2 and "V1".
            int cnt = _StrDateSize;
            for (i = 0; i < _StrDateSize; i++)
                if (_StrDate[i] == 0)
                {
                    cnt = i;
                    break;
                }
            return Encoding.ASCII.GetString(_StrDate, 0, cnt) ?? "";
        }
    }
}
