/*
 * Contract for report elements that draw themselves onto a Graphics surface.
 */
using System.Drawing;

namespace ReportPainter
{
    internal interface IReportPrimitive
    {
        void Draw(Graphics g);
    }
}
