/*
 * Prints a report by rendering its pages to images through a ReportGenerator and drawing one image
 * per printed page. BeginPrint resets the page pointer and notifies the generator. The first
 * PrintPage call then generates all images from the ReportData list and builds the list of page
 * indexes to print. Each later PrintPage call draws the next page and advances the pointer.
 * EndPrint hands the generator to callPrintFinishedDelegate. ReportGenerator must be set before
 * printing, because OnBeginPrint calls it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace ReportViewer
{
    class ReportOnPrinter : PrintDocument
    {
        //Делегат, для вызова после нажатия Печати
        public delegate void PrintFinishedDelegate(ReportGenerator gen);

        /// <summary>
        /// Указатель на текущую страницу документа
        /// </summary>
        private int m_pagepointer;
        /// <summary>
        /// Holds zero-based image indexes in print order. It is rebuilt at the start of every print
        /// job.
        /// </summary>
        private List<int> m_pages = new List<int>();
        private int m_maxPages = 1;

        /// <summary>
        /// Данные
        /// </summary>
        private List<ReportData> _reportDataArray;

        /// <summary>
        /// Объект, который рисует протокол
        /// </summary>
        private ReportGenerator _gen;

        private Graphics _displayGraphics;

        /// <summary>
        /// Optional callback, invoked from EndPrint.
        /// </summary>
        public PrintFinishedDelegate callPrintFinishedDelegate;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="docname"></param>
        /// <param name="displayGraphics"></param>
        public ReportOnPrinter(string docname, Graphics displayGraphics)
        {
            DocumentName = docname;
            _displayGraphics = displayGraphics;
            //обработчики событий для печати
            BeginPrint += new PrintEventHandler(OnBeginPrint);
            PrintPage += new PrintPageEventHandler(OnPrintPage);
            EndPrint += new PrintEventHandler(OnEndPrint);
        }

        /// <summary>
        /// Формировщик отчета
        /// </summary>
        public ReportGenerator ReportGenerator
        {
            get
            {
                return _gen;
            }
            set
            {
                _gen = value;
            }
        }
        /// <summary>
        /// Данные для протокола
        /// </summary>
        public List<ReportData> ReportData
        {
            get
            {
                return _reportDataArray;
            }
            set
            {
                _reportDataArray = value;
            }
        }

        private void OnBeginPrint(object sender, PrintEventArgs e)
        {
            // Resetting the pointer to 0 makes the next OnPrintPage regenerate the images and
            // rebuild the page list, so each Print call starts fresh.
            m_pagepointer = 0;
            _gen.OnStartPrinting();
        }

        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                int page;
                if (m_pagepointer == 0)
                {
                    PrintDocument doc = sender as PrintDocument;
                    m_pages.Clear();
                    m_maxPages = 0;
                    //рисуем в изображения
                    if (_gen != null)
                    {
                        float ratio;
                        // Uses 1 when there are no separate display graphics or they are the
                        // printer's own, and 2 otherwise. The value is passed to GenerateImages
                        // unchanged.
                        if ((_displayGraphics == null) || (_displayGraphics == e.Graphics))
                        {
                            ratio = 1;
                        }
                        else
                        {
                            ratio = 2;
                        }
                        // Renders with the display graphics when they are available, and otherwise
                        // with the printer graphics.
                        _gen.GenerateImages(ratio, (_displayGraphics != null) ? _displayGraphics : e.Graphics, _reportDataArray);
                        
                        PrintRange pr = doc.PrinterSettings.PrintRange;
                        if (pr == PrintRange.SomePages)
                        {
                            // FromPage and ToPage are 1-based and may be given in either order.
                            // For example, From 4 and To 2 yield indexes 1, 2, 3 and m_maxPages 3.
                            int f = Math.Min(doc.PrinterSettings.FromPage, doc.PrinterSettings.ToPage);
                            int l = Math.Max(doc.PrinterSettings.FromPage, doc.PrinterSettings.ToPage);
                            for (int i = f; i <= l; i++)
                            {
                                m_pages.Add(i - 1);
                                m_maxPages++;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < _gen.Images.Count; i++)
                            {
                                m_pages.Add(i);
                                m_maxPages++;
                            }
                        }
                    }

                }
                // Covers both an empty page list and a pointer already past the end, and ends the
                // job without drawing.
                if ((m_maxPages < 1) || (m_pagepointer >= m_pages.Count))
                {
                    e.HasMorePages = false;
                    return;
                }
                page = m_pages[m_pagepointer];
                PrintOnPage(e, page);
                // With 3 pages, pointer values 0 and 1 set HasMorePages to true and pointer 2 sets
                // it to false.
                e.HasMorePages = ((m_pagepointer >= m_maxPages - 1) ? false : true);
                m_pagepointer++;
            }
            catch (Exception ex)
            {
                // An exception is shown in a message box instead of being rethrown. If it happens
                // before HasMorePages is set, the event's default value of false ends the job.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        void OnEndPrint(object sender, PrintEventArgs e)
        {
            if (callPrintFinishedDelegate != null)
            {
                callPrintFinishedDelegate(_gen);
            }
        }

        /// <summary>
        /// When the report data or the generator is null, nothing is drawn, but the page is still
        /// emitted and counted.
        /// </summary>
        private void PrintOnPage(PrintPageEventArgs e, int page)
        {
            if ((_reportDataArray != null)&&(_gen != null))
            {
                Graphics gr = e.Graphics;
                Image img = _gen.Images[page];
				RectangleF rect = e.PageBounds;
                // Stretches the page image over the full physical page bounds rather than the
                // margin area.
                gr.DrawImage(img, rect);
                _gen.OnPrintingPage(page);
            }
        }
    }
}
