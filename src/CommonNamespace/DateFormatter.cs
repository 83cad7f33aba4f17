/*
 * Produces zero-padded date and time strings, and reads an assembly file's build time from the
 * link timestamp in its PE file header. GetBuildDateTime follows the standard PE layout: the
 * pointer at offset 0x3C leads to the PE signature, which is skipped, and the bytes after it are
 * mapped onto _IMAGE_FILE_HEADER.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Reflection;

namespace CommonNamespace
{
    class DateFormatter
    {
        public static string Date_DDMMYYYY(DateTime date)
        {
            // D2 only sets a minimum of two digits, so day 5 becomes "05" while a four-digit year
            // keeps all four digits.
            return String.Format("{0}.{1}.{2}", date.Day.ToString("D2"), date.Month.ToString("D2"), date.Year.ToString("D2"));
        }

        public static string Date_HHMMSS(DateTime date)
        {
            return String.Format("{0}:{1}:{2}", date.Hour.ToString("D2"), date.Minute.ToString("D2"), date.Second.ToString("D2"));
        }

        public static string Date_YYYYMMDD(DateTime date)
        {
            return String.Format("{0}.{1}.{2}", date.Year.ToString("D2"), date.Month.ToString("D2"), date.Day.ToString("D2"));
        }
                
        /// <summary>
        /// Sequential layout keeps the fields in the on-disk order of the COFF file header, which
        /// PtrToStructure relies on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_FILE_HEADER
        {
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            public UInt32 TimeDateStamp;    // время сборки
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }

        public static DateTime GetBuildDateTime(Assembly assembly)
        {
            if (!System.IO.File.Exists(assembly.Location))
            {
                // A file that cannot be found yields this fixed fallback value instead of an
                // exception.
                return new DateTime(1900, 1, 1);
            }

            DateTime time;
            // Sized for the larger of the header and one UInt32, so the same buffer serves every
            // read.
            byte[] fileBuffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), sizeof(UInt32))];
            using (System.IO.FileStream fileStream = new System.IO.FileStream(assembly.Location, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                fileStream.Position = 0x3C;
                fileStream.Read(fileBuffer, 0, sizeof(UInt32));
                fileStream.Position = BitConverter.ToUInt32(fileBuffer, 0);
                // This read only moves past the four-byte PE signature; its bytes are overwritten
                // by the header read that follows.
                fileStream.Read(fileBuffer, 0, sizeof(UInt32));
                fileStream.Read(fileBuffer, 0, fileBuffer.Length);
            }
            GCHandle pinnedHeaderHandle = GCHandle.Alloc(fileBuffer, GCHandleType.Pinned);
            try
            {
                _IMAGE_FILE_HEADER fileHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedHeaderHandle.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));
                // TimeDateStamp counts seconds since the Unix epoch in UTC and is converted to
                // local time here.
                time = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(fileHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
            }
            finally
            {
                pinnedHeaderHandle.Free();
            }
                        
            return time;
        }
    }
}
