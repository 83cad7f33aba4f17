/*
 * Draws a rectangle outline from stored coordinates and a stored pen whenever Draw is called. The
 * rectangle can be built from four floats or from a RectangleF. The position, size and pen can be
 * changed through properties between draws. The pen is held by reference and is not disposed by
 * this class.
 */
using System.Drawing;
using System.Windows.Forms;


namespace ReportPainter
{
    class ReportPrimitive_Rect : IReportPrimitive
    {
        private float m_x;
        private float m_y;
        private float m_width;
        private float m_height;
        private Pen m_pen;

        public ReportPrimitive_Rect(Pen pen, float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
            m_pen = pen;
        }

        /// <summary>
        /// Copies the RectangleF fields, so later changes to r do not affect this primitive.
        /// </summary>
        public ReportPrimitive_Rect(Pen pen, RectangleF r)
        {
            m_x = r.X;
            m_y = r.Y;
            m_width = r.Width;
            m_height = r.Height;
            m_pen = pen;
        }
        
        public void Draw(Graphics g)
        {
            // Only the outline is drawn, and nothing is filled.
            g.DrawRectangle(m_pen, m_x, m_y, m_width, m_height);
        }
       
        public float X
        {
            get { return m_x; }
            set { m_x = value; }
        }
        public float Y
        {
            get { return m_y; }
            set { m_y = value; }
        }
        public float Width
        {
            get { return m_width; }
            set { m_width = value; }
        }
        public float Height
        {
            get { return m_height; }
            set { m_height = value; }
        }
        public Pen Pen
        {
            get { return m_pen; }
            set { m_pen = value; }
        }
    }
}
