using System;
using System.Runtime.InteropServices;

namespace USBHid
{
    public class DeviceDetector
    {
        /// <summary>
        /// With DEVICE_NOTIFY_WINDOW_HANDLE the first argument is the window that receives
        /// WM_DEVICECHANGE. Returns IntPtr.Zero on failure, otherwise a handle for
        /// UnregisterDeviceNotification.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification
            (
            IntPtr IntPtr,
            IntPtr NotificationFilter,
            Int32 Flags
            );

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern UInt32 UnregisterDeviceNotification
            (
            IntPtr hHandle
            );

        //  constants
        public const Int32 DBT_DEVTYP_DEVICEINTERFACE = 0x05;
        public const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0x00;

        /// <summary>
        /// dbcc_size must be set to Marshal.SizeOf of this struct. dbcc_name is the start of a
        /// variable-length name, and the res fields extend the space reserved for it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public uint dbcc_size;
            public uint dbcc_devicetype;
            public uint dbcc_reserved;
            public Guid dbcc_classguid; 
            public char dbcc_name;
            public char res1;
            public char res2;
            public char res3;
        } 
    }
}
