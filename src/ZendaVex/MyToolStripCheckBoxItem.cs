/*
 * Hosts a MyToolStripCheckBox in a tool strip, creating it in the constructor and exposing it
 * typed through Ctrl.
 */
using System.Windows.Forms;

namespace ZendaVex
{
    class MyToolStripCheckBoxItem : ToolStripControlHost
    {
        private MyToolStripCheckBox ctrl;
        public MyToolStripCheckBoxItem()
            : base(new MyToolStripCheckBox())
        {
            this.ctrl = this.Control as MyToolStripCheckBox;
        }

        public MyToolStripCheckBox Ctrl { get { return this.ctrl; } }
    }

}
