using System;
using System.Runtime.InteropServices;

namespace USBHid
{
    /// <summary>
    /// Turns a Windows error code into its system message text.
    /// </summary>
    public class MessageFormatter
    {
        private const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        private const uint FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;
        private const uint FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;
        private const uint FORMAT_MESSAGE_FROM_STRING = 0x00000400;
        private const uint LANG_NEUTRAL = 0x00;
        private const uint SUBLANG_NEUTRAL = 0x00;
        private const uint SUBLANG_DEFAULT = 0x01;
        private const uint SUBLANG_SYS_DEFAULT = 0x02;

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern uint FormatMessage
        (
            uint dwFlags,
            IntPtr lpSource,
            uint dwMessageId,
            uint dwLanguageId,
            ref IntPtr lpBuffer,
            uint nSize,
            IntPtr pArguments
        );
        
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        unsafe private static extern IntPtr LocalFree(IntPtr hMem);
        
        /// <summary>
        /// The primary language goes in the low 10 bits and the sublanguage above them. For
        /// example, MAKELANGID(0, 1) = 1 &lt;&lt; 10 = 0x0400.
        /// </summary>
        public static uint MAKELANGID(uint p, uint s)
        {
            return ((s << 10) | p);
        }

        /// <summary>
        /// Returns "" when FormatMessage yields nothing. With ALLOCATE_BUFFER the system allocates
        /// the text and writes its address into b, which must be released with LocalFree.
        /// IGNORE_INSERTS is set because no arguments are passed.
        /// </summary>
        public static string FormatStringMessage( uint error)
        {
            IntPtr b = IntPtr.Zero;

            String sError = "";

            if (  FormatMessage
                   (  FORMAT_MESSAGE_ALLOCATE_BUFFER |
                      FORMAT_MESSAGE_FROM_SYSTEM |
                      FORMAT_MESSAGE_IGNORE_INSERTS,
                      IntPtr.Zero,
                      error,
                      MAKELANGID(LANG_NEUTRAL, SUBLANG_DEFAULT),
                      ref b,
                      0,
                      IntPtr.Zero
                   )
                   > 0
               )
            {
                // The import has no CharSet, so it binds to the ANSI FormatMessageA, which is why
                // the text is read as ANSI.
                sError  = Marshal.PtrToStringAnsi( b);
                
                //  free the  buffer
                b = LocalFree( b);

                // replace any return and line feed w / an empty string
                sError = sError.Replace("\r", "");
                // System messages end with a line break, which is removed here so the text fits on
                // one line.
                sError = sError.Replace("\n", "");
            }

            return sError;
        }
    }
}
