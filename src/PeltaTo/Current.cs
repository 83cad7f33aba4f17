/*
 * Holds a fixed 76-byte snapshot of current readings: a clock value, float and double
 * measurements, two single bytes and five 32-bit counters. FromBuffer and ToBuffer walk the same
 * field order, adding each field's width to a running offset, and both log rather than throw when
 * the total differs from Size or an exception occurs. The constructor creates the clock and the
 * two-element arrays before calling Clear, because Clear resets them in place. Array lengths are
 * part of the layout, since both loops run over them.
 */
using System;
using CommonNamespace;
using CommunicationsNamespace;
using System.Runtime.InteropServices;
namespace PeltaTo
{
    class Current
    {

        /// <summary>
        /// size_hrderr comes after the thirteen named entries, so its value, 13, is their count.
        /// </summary>
        public enum tHRDErr
        {
            kalibr_enable_hrderr,

            access_enable_hrderr,
            adc_hrderr,
            flash_hrderr,
            p1min_hrderr,
            p1max_hrderr,
            p2min_hrderr,
            p2max_hrderr,

            nolin_hrderr,
            change_tunes_hrderr,
            no_pwr_hrderr,
            key_hrderr,
            calibr_hrderr,
            size_hrderr,
        }
        public Current()
        {
            _chrono = new RTC();
            _vintegral = new double[2];
            _pressure = new float[2];
            Clear();
        }
        public void Clear()
        {
            _chrono.Clear();
            _dischargelin = 0;

            for (int i = 0; i < _vintegral.Length; i++)
                _vintegral[i] = 0;

            for (int i = 0; i < _pressure.Length; i++)
                _pressure[i] = 0;

            _dins = 0;
            _dout = 0;
            _iout = 0;
            _errors = 0;
            _timecorr = 0;
            _vintegralpluslin = 0;
            _vintegralminuslin = 0;
            _narabotka = 0;
            _nopower = 0;
            _pcserial = 0;
        }

        /// <summary>
        /// Besides the clock, the fields take 4 + 8 + 8 + 16 + 8 + 1 + 1 + 4 + 20 = 70 bytes, so 76
        /// holds only if RTC takes 6.
        /// </summary>
        public int Size { get { return 76; } }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int result = 0;
            try
            {

                // RTC reports its own length, which moves the offset for every following field.
                result += _chrono.FromBuffer(buffer, offset + result, logger);
                _dischargelin = BitConverter.ToSingle(buffer, offset + result);
                result += Marshal.SizeOf(_dischargelin);
                _vintegralpluslin = BitConverter.ToDouble(buffer, offset + result);
                result += Marshal.SizeOf(_vintegralpluslin);
                _vintegralminuslin = BitConverter.ToDouble(buffer, offset + result);
                result += Marshal.SizeOf(_vintegralminuslin);
                // _vintegral has two doubles and _pressure two floats, so these loops cover 16 and
                // 8 bytes.
                int i = 0;
                for (i = 0; i < _vintegral.Length; i++)
                {
                    _vintegral[i] = BitConverter.ToDouble(buffer, offset + result);
                    result += Marshal.SizeOf(_vintegral[i]);
                }
                for (i = 0; i < _pressure.Length; i++)
                {
                    _pressure[i] = BitConverter.ToSingle(buffer, offset + result);
                    result += Marshal.SizeOf(_pressure[i]);
                }
                // Single bytes are copied as they are, with no conversion.
                _dins = buffer[offset + result]; result += 1;
                _dout = buffer[offset + result]; result += 1;
                _iout = BitConverter.ToSingle(buffer, offset + result);
                result += Marshal.SizeOf(_iout);
                _errors = BitConverter.ToUInt32(buffer, offset + result);
                result += Marshal.SizeOf(_errors);
                // _timecorr precedes _narabotka in the buffer; both methods must keep this order.
                _timecorr = BitConverter.ToUInt32(buffer, offset + result);
                result += Marshal.SizeOf(_timecorr);
                _narabotka = BitConverter.ToUInt32(buffer, offset + result);
                result += Marshal.SizeOf(_narabotka);
                _nopower = BitConverter.ToUInt32(buffer, offset + result);
                result += Marshal.SizeOf(_nopower);
                _pcserial = BitConverter.ToUInt32(buffer, offset + result);
                result += Marshal.SizeOf(_pcserial);
                
                // On a mismatch, or an exception from a buffer that is too short, fields read so
                // far keep their values and result counts only the bytes handled.
                if (result != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// The caller's buffer must hold offset plus 76 bytes; any change to field order here must
        /// be mirrored in FromBuffer.
        /// </summary>
        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int result = 0;
            try
            {
                result += _chrono.ToBuffer(buffer, offset + result, logger);

                // The Common helpers advance result through their ref argument, so offset + result
                // always points past the last written field.
                Common.FloatToBuffer(_dischargelin, buffer, offset + result, ref result);
                Common.DoubleToBuffer(_vintegralpluslin, buffer, offset + result, ref result);
                Common.DoubleToBuffer(_vintegralminuslin, buffer, offset + result, ref result);
                int i = 0;
                for (i = 0; i < _vintegral.Length; i++)
                    Common.DoubleToBuffer(_vintegral[i], buffer, offset + result, ref result);
                for (i = 0; i < _pressure.Length; i++)
                    Common.FloatToBuffer(_pressure[i], buffer, offset + result, ref result);                
                // The two byte fields are written directly and result is moved by hand, matching
                // the reads in FromBuffer.
                buffer[offset + result] = _dins; result += 1;
                buffer[offset + result] = _dout; result += 1;
                Common.FloatToBuffer(_iout, buffer, offset + result, ref result);
                Common.UInt32ToBuffer(_errors, buffer, offset + result, ref result);
                Common.UInt32ToBuffer(_timecorr, buffer, offset + result, ref result);                
                Common.UInt32ToBuffer(_narabotka, buffer, offset + result, ref result);
                Common.UInt32ToBuffer(_nopower, buffer, offset + result, ref result);
                Common.UInt32ToBuffer(_pcserial, buffer, offset + result, ref result);

                if (result != Size)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }

            return result;
        }

        public RTC _chrono;
        public float _dischargelin;
        public double _vintegralpluslin;
        public double _vintegralminuslin;
        public double[] _vintegral;
        public float[] _pressure;
        public Byte _dins;
        public Byte _dout;
        public float _iout;
        public UInt32 _errors;
        public UInt32 _timecorr;
        public UInt32 _narabotka;
        public UInt32 _nopower;
        public UInt32 _pcserial;
    }
}
