/*
 * Draws a line segment between two stored points with a stored pen each time Draw is called. The
 * properties let the caller move the endpoints or swap the pen before the next Draw. The pen is
 * held by reference and never disposed here.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ReportPainter
{
    class ReportPrimitive_Line: IReportPrimitive
    {
        private PointF m_pt1;
        private PointF m_pt2;
        private Pen m_pen;

        public ReportPrimitive_Line(Pen pen, PointF pt1, PointF pt2)
        {
            m_pt1 = pt1;
            m_pt2 = pt2;
            m_pen = pen;
        }
        public void Draw(Graphics g)
        {
            g.DrawLine(m_pen, m_pt1, m_pt2);
        }

        public PointF Pt1
        {
            get { return m_pt1; }
            set { m_pt1 = value; }
        }
        public PointF Pt2
        {
            get { return m_pt2; }
            set { m_pt2 = value; }
        }
        public Pen Pen
        {
            get { return m_pen; }
            set { m_pen = value; }
        }
    }
}
