using System;
using CommunicationsNamespace;
using CommonNamespace;

namespace PeltaTo
{
    /// <summary>
    /// Device clock on the wire: day, month, year - 2000, hour, minute, second, one byte each, in
    /// the field order of Chrono.
    /// </summary>
    class RTC : Chrono
    {
        /// <summary>
        /// Six single-byte fields give 6 bytes.
        /// </summary>
        public int Size { get { return 6; } }

        /// <summary>
        /// Same mapping as Date.DATE_DateTime_to_Chrono, so only years 2000 to 2255 fit.
        /// </summary>
        public void FromDateTime(DateTime src)
        {
            Date.DATE_DateTime_to_Chrono(this, src);
        }

        /// <summary>
        /// Exceptions are logged, not thrown. On a short buffer it returns the bytes read before
        /// the failure, and those fields keep their new values.
        /// </summary>
        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                da_day = buffer[offset + c]; c += 1;
                da_mon = buffer[offset + c]; c += 1;
                da_year = buffer[offset + c]; c += 1;
                ti_hour = buffer[offset + c]; c += 1;
                ti_min = buffer[offset + c]; c += 1;
                ti_sec = buffer[offset + c]; c += 1;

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
        /// Must write fields in the same order FromBuffer reads them.
        /// </summary>
        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                buffer[offset + c] = da_day; c += 1;
                buffer[offset + c] = da_mon; c += 1;
                buffer[offset + c] = da_year; c += 1;
                buffer[offset + c] = ti_hour; c += 1;
                buffer[offset + c] = ti_min; c += 1;
                buffer[offset + c] = ti_sec; c += 1;

                if (c != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }
            return c;
        }
    }
}
