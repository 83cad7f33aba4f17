using System;

namespace USBHid
{
    public class HIDDeviceData
    {
        public IntPtr hndHidDevice;
        public Boolean bDeviceOpen;
        public UInt32 uGetReportTimeout;
        public UInt32 uSetReportTimeout;
        public UInt16 wInReportBufferLength;
        public UInt16 wOutReportBufferLength;
        public UInt16 inBufferUsed;
        /// <summary>
        /// Fixed at 8192 bytes. inBufferUsed counts how many of them hold data.
        /// </summary>
        public byte[] inBuffer = new byte[8192];
    }    
}
