/*
 * Declares P/Invoke entry points into user32.dll for window animation, redrawing, show state and
 * message sending, together with the flag and message constants passed to them. Callers combine
 * several AW_ flags with bitwise OR in one call, for example AW_SLIDE | AW_HOR_POSITIVE.
 */
using System;
using System.Runtime.InteropServices;

namespace CommonNamespace
{
    class AnimateWnd
    {
        [DllImport("user32.dll")]
        internal  static extern bool AnimateWindow(IntPtr handle, int msec, int flags);
        /// <summary>
        /// AW_ values are single bits for the flags argument of AnimateWindow: AW_HIDE animates the
        /// window out instead of in.
        /// </summary>
        internal const int AW_HOR_POSITIVE = 0x00000001;
        internal const int AW_HOR_NEGATIVE = 0x00000002;
        internal const int AW_VER_POSITIVE = 0x00000004;
        internal const int AW_VER_NEGATIVE = 0x00000008;
        internal const int AW_CENTER = 0x00000010;
        internal const int AW_HIDE = 0x00010000;
        internal const int AW_ACTIVATE = 0x00020000;
        internal const int AW_SLIDE = 0x00040000;
        internal const int AW_BLEND = 0x00080000;

        [DllImport("user32.dll")]
        internal static extern  bool RedrawWindow(IntPtr handle, uint lprcUpdate, uint hrgnUpdate, uint flags);
        internal const int RDW_INVALIDATE = 0x0001;

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr handle, int nCmdShow);
        internal const int SW_HIDE = 0;
        internal const int SW_SHOWNORMAL = 1;
        internal const int SW_SHOW = 5;
        internal const int SW_SHOWNA = 8;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// WM_SETREDRAW and WS_EX_COMPOSITED are static fields, not constants, so unlike the values
        /// above they can be reassigned at run time.
        /// </summary>
        internal static int WM_SETREDRAW = 0xB;
        internal static int WS_EX_COMPOSITED = 0x02000000;
    }
}
