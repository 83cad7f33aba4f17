/*
 * Draws a string inside a layout rectangle with a stored font, brush and StringFormat, and can add
 * a frame around that rectangle. All drawing objects are kept by reference and passed to Graphics
 * on each Draw. The properties let the text, font, brush, rectangle and format change between
 * draws. The frame pen can only be set through the constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ReportPainter
{
    class ReportPrimitive_Text : IReportPrimitive
    {
        private string m_text;
        private Font m_font;
        private Brush m_brush;
        private RectangleF m_rect;
        private StringFormat m_format;
        private Pen m_framePen;

        public ReportPrimitive_Text(string text, Font font, Brush brush,  RectangleF rect, StringFormat format, Pen framePen)
        {
            m_text = text;
            m_font  = font;
            m_brush = brush;
            m_rect = rect;
            m_format = format;
            m_framePen = framePen;
        }

        public void Draw(Graphics g)
        {
            // The text is laid out inside m_rect according to m_format.
            g.DrawString(m_text, m_font, m_brush, m_rect, m_format);
            // A null frame pen means no frame is drawn. The frame is drawn after the text, so it
            // lies on top of it.
            if (m_framePen != null)
            {
                g.DrawRectangle(m_framePen, m_rect.X, m_rect.Y, m_rect.Width, m_rect.Height);
            }
			
        }
       

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }
        public Font Font
        {
            get { return m_font; }
            set { m_font = value; }
        }
        public Brush Brush
        {
            get { return m_brush; }
            set { m_brush = value; }
        }
        public RectangleF Rect
        {
            get { return m_rect; }
            set { m_rect = value; }
        }
        public StringFormat Format
        {
            get { return m_format; }
            set { m_format = value; }
        }
    }
}
