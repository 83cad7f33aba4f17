using System;
using System.Runtime.InteropServices;

namespace USBHid
{
    //  file requirements
    public  class FileApi
    {
        //  used for file errors         
        internal const uint ERROR_FILE_NOT_FOUND = 2;
        internal const uint ERROR_INVALID_NAME= 123;
        internal const uint ERROR_ACCESS_DENIED    = 5;
        /// <summary>
        /// On an overlapped handle, ReadFile and WriteFile return false with this code when the
        /// transfer has started but not finished. It is not a failure.
        /// </summary>
        internal const uint ERROR_IO_PENDING = 997;
        internal const uint ERROR_IO_INCOMPLETE = 996;
        internal const uint ERROR_OPERATION_ABORTED = 995;
        internal const uint ERROR_SHARING_VIOLATION = 32;

        internal const uint STATUS_WAIT_0    = 0x00000000;
        /// <summary>
        /// WaitForSingleObject results are compared with these values. Each pair has the same value
        /// under two names.
        /// </summary>
        internal const uint WAIT_OBJECT_0    = 0x00000000;
        internal const uint STATUS_TIMEOUT   = 0x00000102;
        internal const uint WAIT_TIMEOUT = 0x00000102;

        //  kernel32.dll constants
        internal const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// A handle opened with this flag needs an OVERLAPPED, with its own event, for every
        /// ReadFile and WriteFile.
        /// </summary>
        internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        internal const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        internal const uint OPEN_EXISTING = 3;

        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;

        internal const uint FILE_SHARE_READ = 0x00000001;
        internal const uint FILE_SHARE_WRITE = 0x00000002;

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE (-1) on failure, not zero.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile
            (
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile
            );
                
        [DllImport("kernel32.dll")]
        internal static extern Boolean CloseHandle
            (
            IntPtr hObject
            );

        /// <summary>
        /// A manual-reset event stays signalled until ResetEvent is called, so it must be reset
        /// before each new transfer.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr CreateEvent
            (
            IntPtr lpEventAttributes,
            Boolean bManualReset,
            Boolean bInitialState,
            String lpName
            );

        /// <summary>
        /// For a HID handle the buffer length must be the output report length, with the report ID
        /// in the first byte.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean WriteFile
            (
            IntPtr fFile,
            byte[] lpBuffer,
            Int32 nNumberOfBytesToWrite,
            ref Int32 lpNumberOfBytesWritten,
            IntPtr lpOverlapped
            );    
        
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean ReadFile
            (
            IntPtr hFile,
            byte[] lpBuffer,
            Int32 nNumberOfBytesToRead,
            ref Int32 nNumberOfBytesRead,
            IntPtr lpOverlapped
            );

        /// <summary>
        /// Returns WAIT_OBJECT_0 when signalled or WAIT_TIMEOUT when dwMilliseconds runs out.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern UInt32 WaitForSingleObject
            (
            IntPtr hFile,
            UInt32 dwMilliseconds
            );

        [DllImport("kernel32.dll")]
        internal static extern bool ResetEvent
            (
            IntPtr hEvent
            );

        [DllImport("kernel32.dll")]
        internal static extern bool SetEvent
            (
            IntPtr hEvent
            );

        /// <summary>
        /// Cancels only I/O issued by the calling thread on this handle.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool CancelIo
            (
            IntPtr hFile
            );
    }
}
