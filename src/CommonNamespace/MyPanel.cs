/*
 * Panel that cuts flicker with double buffering and a composited window style, and lets callers
 * turn off painting while they make many changes, then repaint once.
 */
using System;
using System.Windows.Forms;
namespace CommonNamespace
{
    public class MyPanel : Panel
    {
        #region Flicker-Free Control
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.CacheText, true);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= AnimateWnd.WS_EX_COMPOSITED;
                return cp;
            }
        }
        #endregion Flicker-Free Control

           public void BeginUpdate()
           {            
               // A WM_SETREDRAW wParam of zero stops redrawing until EndUpdate sends one.
               AnimateWnd.SendMessage(this.Handle, AnimateWnd.WM_SETREDRAW, IntPtr.Zero,IntPtr.Zero);
           }
           public void EndUpdate()
           {
               AnimateWnd.SendMessage(this.Handle, AnimateWnd.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
               // The invalidate includes child controls, so the parent, this panel and its
               // siblings repaint with the changes made while redrawing was off.
               Parent.Invalidate(true);
           }
    }


}
