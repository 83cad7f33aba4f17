/*
 * Turns optimized double buffering on or off for any control by invoking Control's protected
 * SetStyle method through reflection.
 */
using System.Reflection;
using System.Windows.Forms;

namespace CommonNamespace
{
    public static class ControlExtensions
    {
        public static void DoubleBuffering(this Control control, bool enable)
        {
            var method = typeof(Control).GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(control, new object[] { ControlStyles.OptimizedDoubleBuffer, enable });
        }
    }
}
