/*
 * Turns one image into a single-page PDF whose page matches the image's size in points, draws the
 * image at the top-left corner and saves the result to the given path. The image goes through an
 * in-memory PNG copy so PdfSharp can load it as an XImage. Errors are shown in a message box only
 * when a form is passed; otherwise they are swallowed. The finally block disposes the document,
 * the image and the graphics in either case.
 */
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Windows.Forms;
using System.Drawing;

namespace CommonNamespace
{
    /// <summary>
    /// Класс для cоздания документа в формате pdf из изображения 
    /// </summary>
    class MyPdfConverter
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public MyPdfConverter()
        {
        }

        /// <summary>
        /// Рутина, создающая документ в pdf формате из изображения
        /// </summary>
        /// <param name="form">Ссылка на форму</param>
        /// <param name="image">Изображение</param>
        /// <param name="destinaton">Полный путь к файлу</param>
        public void Routine(Form form, Image image, string destinaton)
        {
            PdfDocument document = null;
            XImage xImage = null;
            XGraphics xgraphics = null;
            try
            {
                // PNG is lossless, so the pixels reach the PDF without recompression artifacts.
                System.IO.MemoryStream imageStream = new System.IO.MemoryStream();
                image.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                xImage = XImage.FromStream(imageStream);
                double width = xImage.PointWidth;
                double height = xImage.PointHeight;
                PdfPage page = new PdfPage();
                document = new PdfDocument();
                document.Pages.Add(page);
                xgraphics = XGraphics.FromPdfPage(document.Pages[0]);
                // Orientation is chosen from the aspect ratio first; the explicit width and height
                // that follow then fix the page to the image size.
                if (width > height)
                    page.Orientation = PageOrientation.Landscape;
                else
                    page.Orientation = PageOrientation.Portrait;
                page.Width = XUnit.FromPoint(width);
                page.Height = XUnit.FromPoint(height);
                xgraphics.DrawImage(xImage, 0, 0);
                document.Save(destinaton);
                document.Close();
            }
            catch (System.Exception exc)
            {
                if (form != null)
                    MessageBox.Show("Ошибка выполнения при сохранении pdf документов (5): " + exc.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                document?.Dispose();
                xImage?.Dispose();
                xgraphics?.Dispose();
            }
        }
    }
}
