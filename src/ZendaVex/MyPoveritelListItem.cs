/*
 * Wraps a MyPoveritelList control so that it can be placed in a ToolStrip, and exposes it typed
 * through Ctrl.
 */
using System.Windows.Forms;

namespace ZendaVex
{
    class MyPoveritelListItem : ToolStripControlHost
    {
        private MyPoveritelList ctrl;
        public MyPoveritelListItem()
            : base(new MyPoveritelList())
        {
            ctrl = (MyPoveritelList)Control;
        }
        
        public MyPoveritelList Ctrl
        {
            get { return ctrl; }
        }
    }
}
