using System;
using System.Windows.Forms;

namespace PeltaTo
{
    /// <summary>
    /// Calibration points for two 4–20 mA inputs and one 4–20 mA output. The field order below is
    /// the byte order that FromBuffer and ToBuffer use.
    /// </summary>
    class Kalibr
    {
        public float[] m_adcinpmin = new float[2];//значения АЦП для каждого канала 4мА
        public float[] m_adcinpmax = new float[2];//значения АЦП каждого для каждого канала 20мА
        public float[] m_iinpmin = new float[2];//значения тока для каждого канала 4мА
        public float[] m_iinpmax = new float[2];//значения тока для каждого канала 20мА
        public float[] m_adcoutmin = new float[1];//значения ЦАП 4мА
        public float[] m_adcoutmax = new float[1];//значения ЦАП 20мА
        public float[] m_ioutmin = new float[1];//значения тока 4мА
        public float[] m_ioutmax = new float[1];//значения тока 20мА
        public Kalibr()
        {
            Clear();
        }
        public void Clear()
        {
            for (int i = 0; i < m_adcinpmin.Length; ++i)
                m_adcinpmin[i] = 0;
            for (int i = 0; i < m_adcinpmax.Length; ++i)
                m_adcinpmax[i] = 0;
            for (int i = 0; i < m_iinpmin.Length; ++i)
                m_iinpmin[i] = 0;
            for (int i = 0; i < m_iinpmax.Length; ++i)
                m_iinpmax[i] = 0;
            for (int i = 0; i < m_adcoutmin.Length; ++i)
                m_adcoutmin[i] = 0;
            for (int i = 0; i < m_adcoutmax.Length; ++i)
                m_adcoutmax[i] = 0;
            for (int i = 0; i < m_ioutmin.Length; ++i)
                m_ioutmin[i] = 0;
            for (int i = 0; i < m_ioutmax.Length; ++i)
                m_ioutmax[i] = 0;
        }
        /// <summary>
        /// Expected byte length of the serialized data: (2+2+2+2+1+1+1+1) floats × 4 bytes = 48.
        /// Each array must hold at least one element, or reading [0] throws.
        /// </summary>
        public int Size { get { return m_adcinpmin.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_adcinpmin[0])) + m_adcinpmax.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_adcinpmax[0])) + m_iinpmin.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_iinpmin[0])) + m_iinpmax.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_iinpmax[0])) + m_adcoutmin.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_adcoutmin[0])) + m_adcoutmax.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_adcoutmax[0])) + m_ioutmin.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_ioutmin[0])) + m_ioutmax.Length * (System.Runtime.InteropServices.Marshal.SizeOf(m_ioutmax[0])); } }

        /// <summary>
        /// Reads floats in field order, starting at offset, and returns the number of bytes
        /// consumed. BitConverter uses machine byte order, which is little-endian on x86 Windows.
        /// </summary>
        public int FromBuffer(byte[] buffer, int offset, CommonNamespace.ILogger logger)
        {
            int i;
            int size = 0;
            try
            {
                for (i = 0; i < m_adcinpmin.Length; ++i)
                {
                    // The read order must match the write order in ToBuffer, or values land in the
                    // wrong fields.
                    m_adcinpmin[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_adcinpmin[i]);
                }
                for (i = 0; i < m_adcinpmax.Length; ++i)
                {
                    m_adcinpmax[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_adcinpmax[i]);
                }
                for (i = 0; i < m_iinpmin.Length; ++i)
                {
                    m_iinpmin[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_iinpmin[i]);
                }
                for (i = 0; i < m_iinpmax.Length; ++i)
                {
                    m_iinpmax[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_iinpmax[i]);
                }
                for (i = 0; i < m_adcoutmin.Length; ++i)
                {
                    m_adcoutmin[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_adcoutmin[i]);
                }
                for (i = 0; i < m_adcoutmax.Length; ++i)
                {
                    m_adcoutmax[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_adcoutmax[i]);
                }
                for (i = 0; i < m_ioutmin.Length; ++i)
                {
                    m_ioutmin[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_ioutmin[i]);
                }
                for (i = 0; i < m_ioutmax.Length; ++i)
                {
                    m_ioutmax[i] = BitConverter.ToSingle(buffer, offset + size);
                    size += System.Runtime.InteropServices.Marshal.SizeOf(m_ioutmax[i]);
                }
                // A length mismatch is only logged. Nothing is thrown and the fields keep what was
                // read.
                if (size != Size)
                {
                    logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, this.GetType().ToString() + " unexpected length");
                }
            }
            catch(Exception ex)
            {
                // On a short buffer, fields read before the failure are already overwritten and
                // the rest keep their old values.
                logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, ex.Message);
            }
            // Returns the bytes actually processed, even after a failure, so a caller can compare
            // it with Size.
            return size;
        }
        /// <summary>
        /// Writes the same 48-byte layout that FromBuffer reads. The loops rely on FloatToBuffer
        /// advancing size through ref, since the next position is offset + size.
        /// </summary>
        public int ToBuffer(byte[] buffer, int offset, CommonNamespace.ILogger logger)
        {
            int i;
            int size = 0;
            try
            {
                for (i = 0; i < m_adcinpmin.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_adcinpmin[i], buffer, (offset + size), ref size);
                }
                for (i = 0; i < m_adcinpmax.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_adcinpmax[i], buffer, (offset + size), ref size);
                }
                for (i = 0; i < m_iinpmin.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_iinpmin[i], buffer, (offset + size), ref size);
                }
                for (i = 0; i < m_iinpmax.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_iinpmax[i], buffer, (offset + size), ref size);
                }
                for (i = 0; i < m_adcoutmin.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_adcoutmin[i], buffer, (offset + size), ref size);
                }
                for (i = 0; i < m_adcoutmax.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_adcoutmax[i], buffer, (offset + size), ref size);
                }
                for (i = 0; i < m_ioutmin.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_ioutmin[i], buffer, (offset + size), ref size);
                }
                for (i = 0; i < m_ioutmax.Length; ++i)
                {
                    CommonNamespace.Common.FloatToBuffer(m_ioutmax[i], buffer, (offset + size), ref size);
                }
                // As in FromBuffer, a mismatch is only logged.
                if (size != Size)
                {
                    logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, this.GetType().ToString() + " unexpected length");
                }

            }
            catch (Exception ex)
            {
                logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, ex.Message);
            }
            return size;
        }
        /// <summary>
        /// Copies values into this instance's own arrays, so the two objects share no arrays
        /// afterwards. src must not be null. The lengths always match because every Kalibr has the
        /// same fixed array sizes.
        /// </summary>
        public void CopyFrom(Kalibr src)
        {
            int i;
            for (i = 0; i < m_adcinpmin.Length; ++i)
                m_adcinpmin[i]=src.m_adcinpmin[i];
            for (i = 0; i < m_adcinpmax.Length; ++i)
                m_adcinpmax[i] = src.m_adcinpmax[i];
            for (i = 0; i < m_iinpmin.Length; ++i)
                m_iinpmin[i] = src.m_iinpmin[i];
            for (i = 0; i < m_iinpmax.Length; ++i)
                m_iinpmax[i] = src.m_iinpmax[i];
            for (i = 0; i < m_adcoutmin.Length; ++i)
                m_adcoutmin[i] = src.m_adcoutmin[i];
            for (i = 0; i < m_adcoutmax.Length; ++i)
                m_adcoutmax[i] = src.m_adcoutmax[i];
            for (i = 0; i < m_ioutmin.Length; ++i)
                m_ioutmin[i] = src.m_ioutmin[i];
            for (i = 0; i < m_ioutmax.Length; ++i)
                m_ioutmax[i] = src.m_ioutmax[i];
        }
    }
}
