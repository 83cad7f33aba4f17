/*
 * Renders each verification record as one A4-sized bitmap, and keeps each record with its images
 * for a later print pass. GenerateImages calls DrawPage once per ReportData_Poverka. DrawPage
 * creates the drawing tools, works out which channel groups failed, then stacks the header, the
 * results table, the conclusion and, when PrintCalibr is set, the calibration table. Each section
 * method takes the current Y, appends text primitives to a shared list and returns the height it
 * used, which the caller adds to Y. The primitives are drawn only once every section is laid out,
 * and the tools are disposed after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ReportPainter;
using PeltaTo;
using CommonNamespace;
using IkarusPacketClasses;
using ReportViewer;
using System.Windows.Forms;

namespace ZendaVex
{
    /// <summary>
    /// Builds the page images that the viewer gets through the inherited Images list, and records
    /// which records' pages are printed in a run. The choice between the standard layout and the
    /// Rostest layout is fixed at construction by the report type.
    /// </summary>
    class ReportGenerator_Poverka : ReportGenerator
    {
        /// <summary>
        /// The fonts, pens, brushes and formats below are created by CreateInstruments at the start
        /// of every DrawPage and disposed in its finally block. They are valid only while one page
        /// is being built. Sizes are in world units, which equal millimetres at mul 1.
        /// </summary>
        private Font m_headerFont;
        private Font m_headerFontRostest;
        private Font m_headerFontRostest_TableHeader;
        private Font m_headerFontRostest_TableValue;
        private Pen m_tablePen;
        private Pen m_dottedPen;
        private Font m_textFont;
        private Font m_textFontBold;
        /// <summary>
        /// Italic strikeout font, always paired with m_textBrushRed, marks a measured value whose
        /// result is neither success nor none.
        /// </summary>
        private Font m_textFontStrike;
        private Font m_resultsFont;
        private Brush m_textBrush;
        private Brush m_textBrushRed;
        private StringFormat m_centerFormat;
        private StringFormat m_leftFormat;
        private StringFormat m_centertopFormat;
        private StringFormat m_rightFormat;

        /// <summary>
        /// When true, DrawPage appends the calibration coefficient table 5 units below the
        /// conclusion.
        /// </summary>
        private bool _printCalibr;
        /// <summary>
        /// Only standart_report selects the standard header and conclusion; any other value,
        /// size_report included, takes the Rostest path.
        /// </summary>
        private ReportType _reportType;
        /// <summary>
        /// Owner text printed in the Rostest protocol block; an empty string prints an underscore
        /// run instead.
        /// </summary>
        private String _strOwner;
        /// <summary>
        /// Passed on to DrawPage, but PrintReportHeader_Rostest_Part1 overwrites its own copy, so
        /// the form number on the page depends only on whether the device has output current.
        /// </summary>
        private String _formNumber;
        /// <summary>
        /// Source of the Rostest equipment table; null, or an empty or null list for the device
        /// kind, leaves that table out.
        /// </summary>
        private PoverkaUnits _poverkaUnits;

        /// <summary>
        /// One entry per rendered record, in record order. Every GenerateImages call rebuilds it,
        /// and OnPrintingPage indexes it by page number.
        /// </summary>
        List<ReportGenerator_Poverka_Data> _pdfDataAllPages = new List<ReportGenerator_Poverka_Data>();

        /// <summary>
        /// Entries for the pages printed in the current run, in the order OnPrintingPage receives
        /// them; OnStartPrinting empties it.
        /// </summary>
        List<ReportGenerator_Poverka_Data> _pdfData = new List<ReportGenerator_Poverka_Data>();

        /// <summary>
        /// Returns the list itself rather than a copy, so a caller holding it sees it cleared and
        /// refilled by the next print run.
        /// </summary>
        internal List<ReportGenerator_Poverka_Data> PdfData
        {
            get
            {
                return _pdfData;
            }
        }

        /// <summary>
        /// Pairs one record with the images rendered from it. GenerateImages adds one image per
        /// page, and that image is added even when DrawPage returned null, unlike the null-checked
        /// base Images list.
        /// </summary>
        internal class ReportGenerator_Poverka_Data
        {
            private ReportData_Poverka _poverkaData;
            public ReportData_Poverka PoverkaData
            {
                get
                {
                    return _poverkaData;
                }
                set
                {
                    _poverkaData = value;
                }
            }

            List<Image> _images = new List<Image>();
            public List<Image> Images
            {
                get
                {
                    return _images;
                }
                set
                {
                    _images = value;
                }
            }
        }

        /// <summary>
        /// Stores the owner, form number, equipment lists and layout type. DrawPage uses them for
        /// every record until a new generator is built.
        /// </summary>
        public ReportGenerator_Poverka(String strOwner, String formNumber, PoverkaUnits poverkaUnits, ReportType reportType)
        {
            _strOwner = strOwner;
            _formNumber = formNumber;
            _poverkaUnits = poverkaUnits;
            _reportType = reportType;
        }

        /// <summary>
        /// Only standart_report is tested by name. Both other values produce the Rostest header and
        /// conclusion.
        /// </summary>
        public enum ReportType
        {
            standart_report = 0,
            rostest_report = 1,
            size_report = 2,
        }

        /// <summary>
        /// Read by DrawPage for each page, so changing it affects only the images produced by the
        /// next GenerateImages.
        /// </summary>
        public bool PrintCalibr
        {
            set
            {
                _printCalibr = value;
            }
            get
            {
                return _printCalibr;
            }
        }

        /// <summary>
        /// Starts a print run by dropping the previous run's entries. It must come before the
        /// OnPrintingPage calls so that PdfData lists only this run's pages.
        /// </summary>
        public override void OnStartPrinting()
        {
            _pdfData.Clear();
        }

        /// <summary>
        /// Copies the record entry for the printed page into PdfData. Page n maps to
        /// _pdfDataAllPages[n], which matches the nth image as long as every record produced a
        /// non-null image. A page number with no entry adds nothing.
        /// </summary>
        public override void OnPrintingPage(int page)
        {
            try
            {
                _pdfData.Add(_pdfDataAllPages[page]);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Every size is proportional to mul. For example, the header font is 4.5 world units at
        /// mul 1 and 9 at mul 2, and the table pen is 0.25 and 0.5. Because the fonts use
        /// GraphicsUnit.World, they follow the millimetre transform that DrawPage sets, so text
        /// scales with the layout and not with the device DPI.
        /// </summary>
        private void CreateInstruments(float mul)
        {
            try
            {
                // Pen width in world units: a quarter of a millimetre at mul 1.
                float penW = 0.25f * mul;
                m_headerFont = new Font(FontFamily.GenericSansSerif, 4.5f * mul, FontStyle.Bold, GraphicsUnit.World);
                m_headerFontRostest = new Font(FontFamily.GenericSansSerif, 3.0f * mul, FontStyle.Bold, GraphicsUnit.World);
                m_headerFontRostest_TableHeader = new Font(FontFamily.GenericSansSerif, 3.5f * mul, FontStyle.Bold, GraphicsUnit.World);
                m_headerFontRostest_TableValue = new Font(FontFamily.GenericSansSerif, 3.0f * mul, FontStyle.Regular, GraphicsUnit.World);
                m_tablePen = new System.Drawing.Pen(System.Drawing.Color.Black, penW);
                m_dottedPen = new System.Drawing.Pen(System.Drawing.Color.Black, penW);
                m_dottedPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                // The regular, bold and strikeout text fonts share the 3.2 size, so their measured
                // line heights match and table rows line up regardless of the style a cell uses.
                m_textFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 3.2f * mul, FontStyle.Regular, GraphicsUnit.World);
                m_textFontBold = new System.Drawing.Font(FontFamily.GenericSansSerif, 3.2f * mul, FontStyle.Bold, GraphicsUnit.World);
                m_textFontStrike = new System.Drawing.Font(FontFamily.GenericSansSerif, 3.2f * mul, FontStyle.Italic | FontStyle.Strikeout, GraphicsUnit.World);
                m_textBrush = new SolidBrush(Color.Black);
                m_textBrushRed = new SolidBrush(Color.Red);
                m_resultsFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 3.2f * mul, FontStyle.Bold, GraphicsUnit.World);
                // The centre, left and right formats all centre text vertically within the cell
                // height; only m_centertopFormat aligns text to the top edge.
                m_centerFormat = new StringFormat();
                m_centerFormat.LineAlignment = StringAlignment.Center;
                m_centerFormat.Alignment = StringAlignment.Center;

                m_centertopFormat = new StringFormat();
                m_centertopFormat.LineAlignment = StringAlignment.Near;
                m_centertopFormat.Alignment = StringAlignment.Center;

                m_leftFormat = new StringFormat();
                m_leftFormat.LineAlignment = StringAlignment.Center;
                m_leftFormat.Alignment = StringAlignment.Near;

                m_rightFormat = new StringFormat();
                m_rightFormat.LineAlignment = StringAlignment.Center;
                m_rightFormat.Alignment = StringAlignment.Far; ;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Disposes every drawing tool and skips any that is null, for example after
        /// CreateInstruments stopped part way. The fields keep referring to the disposed objects
        /// afterwards, so nothing may draw with them until CreateInstruments runs again.
        /// </summary>
        private void DeleteInstruments()
        {
            try
            {
                foreach (IDisposable res in
                    new IDisposable[]{
                m_headerFont,
                m_headerFontRostest,
                m_headerFontRostest_TableHeader,
                m_headerFontRostest_TableValue,
                m_tablePen,
                m_dottedPen,
                m_textFont,
                m_textFontBold,
                m_textFontStrike,
                m_resultsFont,
                m_textBrush,
                m_textBrushRed,
                m_centerFormat,
                m_leftFormat,
                m_centertopFormat,
                m_rightFormat})
                {
                    if (res != null)
                        res.Dispose();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Rebuilds Images and _pdfDataAllPages from scratch. The old images are disposed first
        /// because the list owns them. zoom is passed to DrawPage as mul, so zoom 2 doubles every
        /// dimension in units and in pixels.
        /// </summary>
        public override void GenerateImages(float zoom, Graphics g, List<ReportData> reportDataArray)
        {
            for (int i = 0; i < Images.Count; i++)
            {
                Images[i].Dispose();
            }
            Images.Clear();

            _pdfDataAllPages.Clear();

            GC.Collect();

            // The runtime type must be exactly List<ReportData>; a derived list type renders
            // nothing. Every element must be a ReportData_Poverka or null, otherwise the cast
            // throws. Null elements, and any call with a null g, add no entry.
            if (reportDataArray != null && reportDataArray.GetType() == typeof(List<ReportData>))
            {
                for (int i = 0; i < reportDataArray.Count; i++)
                {
                    // Pages per record. With 1, each record yields a single page drawn with page
                    // index 0.
                    int cnt = 1;
                    ReportData_Poverka rd = (ReportData_Poverka)reportDataArray[i];
                    if (g != null && rd != null)
                    {
                        ReportGenerator_Poverka_Data pdfd = null;

                        pdfd = new ReportGenerator_Poverka_Data();
                        pdfd.PoverkaData = rd;

                        for (int k = 0; k < cnt; k++)
                        {
                            Image img;
                            // Only non-null images reach Images, so one record that fails to
                            // render shifts the images of the following records relative to
                            // _pdfDataAllPages.
                            if ((img = DrawPage(k, g, rd, zoom, _strOwner, _formNumber, _poverkaUnits)) != null)
                            {
                                Images.Add(img);
                            }

                            if (pdfd != null)
                            {
                                pdfd.Images.Add(img);
                            }
                        }

                        // The entry is added after its pages are rendered, so _pdfDataAllPages[n]
                        // belongs to the nth non-null record.
                        _pdfDataAllPages.Add(pdfd);
                    }
                }
            }

            // If nothing was rendered, a blank white page is supplied so the viewer always
            // receives at least one image; without a graphics context there is none to size it.
            if (Images.Count == 0 && g != null)
            {
                Image img;
                if ((img = GenerateEmpty(0, g, zoom)) != null)
                {
                    Images.Add(img);
                }
            }
        }

        /// <summary>
        /// Returns a white A4-proportioned bitmap of 210 by 297 units times mul, converted to
        /// pixels at the DPI of g.
        /// </summary>
        private Image GenerateEmpty(int page, Graphics g, float mul)
        {
            float _w = 210 * mul;
            float _h = 297 * mul;
            // Pixels per millimetre: 96 DPI gives about 3.78.
            float dpiX = g.DpiX / 25.4f;
            float dpiY = g.DpiY / 25.4f;
            Bitmap destBitmap = null;
            Graphics destGraphics = null;
            try
            {
                // Adding 0.5 before truncation rounds to the nearest pixel. At mul 1 and 96 DPI,
                // 210 × 3.78 ≈ 793.7 becomes 794, and 297 × 3.78 ≈ 1122.5 becomes 1123. The
                // Bitmap(width, height, Graphics) constructor takes its resolution from g, so the
                // bitmap's own DPI matches the one used to size it.
                destBitmap = new Bitmap((int)(_w * dpiX + 0.5f), (int)(_h * dpiY + 0.5f), g);
                destGraphics = Graphics.FromImage(destBitmap);
                destGraphics.FillRectangle(
                    Brushes.White,
                    0,
                    0,
                    destBitmap.Width,
                    destBitmap.Height);
                destGraphics.Dispose();

            }
            catch (Exception e)
            {
            }
            return destBitmap;

        }

        /// <summary>
        /// Custom numeric format for the P readings in the results table: at least one integer
        /// digit and up to seven decimals, with trailing zeros dropped, so 1.25 prints as 1.25 and
        /// 3.0 as 3.
        /// </summary>
        public const string _PFormatter = "0.#######";
        /// <summary>
        /// Format for output-current readings: up to three decimals, so 12.34567 prints as 12.346
        /// and 4.5 as 4.5.
        /// </summary>
        public const string _IOUTFormatter = "0.###";

        /// <summary>
        /// Renders one record onto a new A4 bitmap and returns it. The layout order is fixed:
        /// header, a 3.5 mul gap, the results table, a 2.5 gap, the conclusion, and then the
        /// optional calibration table. The passed Graphics only supplies the DPI for the bitmap;
        /// all text is measured and drawn on the bitmap's own Graphics.
        /// </summary>
        private Image DrawPage(int page, Graphics g, ReportData_Poverka reportData, float mul, String strOwner, String formNumber, PoverkaUnits poverkaUnits)
        {
            // Comma-separated list of failed channel groups. An empty string means everything
            // passed, and every section compares it with "" to choose between pass and fail
            // wording.
            String strbadchanels = "";

            float Width = 210 * mul;
            float Height = 297 * mul;

            float YOffset;

            // Fixed at false, so every section prints measured values. With true, the sections
            // print spaces in place of values, dates, serials and verdicts.
            bool isblank = false;

            CreateInstruments(mul);

            ResultAnalizer results = reportData.Results;

            float dpiX = g.DpiX / 25.4f;
            float dpiY = g.DpiY / 25.4f;

            // Index j of these arrays is the measurement column (0 or 1) across all channels, not
            // a channel number.
            bool[] IsErrorP = new bool[2];
            bool[] IsErrorV = new bool[2];

            bool IsErrorIOut = false;

            Boolean _DoesItHave_IOut = DeviceVersion.DoesItHave_IOut(reportData.Results.Version) == 1;

            Pen debugFramePen = null;
            Bitmap destBitmap = null;
            Graphics destGraphics = null;

            List<IReportPrimitive> paintObjects = new List<IReportPrimitive>();

            // A 190 by 280 content area centred on the page. At mul 1 it starts 10 units from the
            // left and 8.5 from the top.
            RectangleF reportRect = new RectangleF(0, 0, 190 * mul, 280 * mul);
            reportRect.Offset((Width - reportRect.Width) / 2, (Height - reportRect.Height) / 2);

            try
            {
                // Same pixel sizing as GenerateImages' blank page: 794 by 1123 at mul 1 and 96
                // DPI.
                destBitmap = new Bitmap((int)(Width * dpiX + 0.5f), (int)(Height * dpiY + 0.5f), g);
                destGraphics = Graphics.FromImage(destBitmap);
                destGraphics.FillRectangle(
                    Brushes.White,
                    0,
                    0,
                    destBitmap.Width,
                    destBitmap.Height);


                // From here on, all coordinates and font sizes are millimetres. mul scales the
                // layout and the bitmap's DPI turns it into pixels, through a world transform with
                // World-unit fonts: libgdiplus places and measures text in pixels under a PageUnit.
                destGraphics.ScaleTransform(destGraphics.DpiX / 25.4f, destGraphics.DpiY / 25.4f);
                destGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // Indices below Currents.Length are current channels, checked in PResults. The
                // rest are impulse channels, checked in VResults at i minus Currents.Length. A
                // failure in column j of any channel sets the flag for that column; for example, a
                // failure in the third current channel's second column sets IsErrorP[1], which
                // later reads as P2.
                for (Int32 i = 0; i < results.Currents.Length + results.Impulses.Length; i++)
                    for (Int32 j = 0; j < 2; j++)
                    {
                        if (i < results.Currents.Length)
                        {
                            if (results.PResults[i, j] == ResultAnalizer.tResult.failed)
                            {
                                IsErrorP[j] = true;
                            }
                        }
                        else
                        {
                            if (results.VResults[i - results.Currents.Length, j] == ResultAnalizer.tResult.failed)
                            {
                                IsErrorV[j] = true;
                            }
                        }
                    }

                // Any single failed output-current entry marks the whole output-current group as
                // failed.
                for (Int32 i = 0; i < results.IOutResults.Length; i++)
                {
                    if (results.IOutResults[i] == ResultAnalizer.tResult.failed)
                    {
                        IsErrorIOut = true;
                    }
                }

                // The list is built in the fixed order P1, P2, V1, V2 and then the output-current
                // marker, joined by ", ". If the second P column and one output-current row
                // failed, the result is "P2, Iвых.".
                for (Int32 i = 0; i < IsErrorP.Length; i++)
                {
                    if (IsErrorP[i])
                    {
                        if (strbadchanels != "") strbadchanels += ", ";
                        strbadchanels += String.Format("P{0}", i + 1);
                    }
                }

                for (Int32 i = 0; i < IsErrorV.Length; i++)
                {
                    if (IsErrorV[i])
                    {
                        if (strbadchanels != "") strbadchanels += ", ";
                        strbadchanels += String.Format("V{0}", i + 1);
                    }
                }

                if (IsErrorIOut)
                {
                    if (strbadchanels != "") strbadchanels += ", ";
                    strbadchanels += "Iвых.";
                }


                // Each section returns the height it used, so YOffset always points just below the
                // previous section.
                YOffset = reportRect.Y;

                if (_reportType == ReportType.standart_report)
                {
                    // The 3.5 mul gap after either header keeps the results table clear of the
                    // header text at every zoom.
                    YOffset += PrintReportHeader_Standart(strbadchanels, reportData, YOffset, g, reportRect, paintObjects, mul, destGraphics, debugFramePen);
                    YOffset += 3.5f * mul;
                }
                else
                {
                    YOffset += PrintReportHeader_Rostest(strbadchanels, reportData, YOffset, g, reportRect, paintObjects, mul, destGraphics, debugFramePen, strOwner, formNumber, poverkaUnits, isblank);
                    YOffset += 3.5f * mul;
                }

                // The results table is shared by both layouts; only the header and conclusion
                // differ by report type.
                YOffset += PrintReport_MainBody(strbadchanels, reportData, YOffset, g, reportRect, paintObjects, mul, destGraphics, debugFramePen, isblank);
                // A fixed gap of 2.5 units, not multiplied by mul, between the table and the
                // conclusion.
                YOffset += 2.5f;


                if (_reportType == ReportType.standart_report)
                {
                    YOffset += PrintConclusion_Standart(strbadchanels, reportData, YOffset, g, reportRect, paintObjects, mul, destGraphics, debugFramePen);
                }
                else
                {
                    YOffset += PrintConclusion_Rostest(strbadchanels, reportData, YOffset, g, reportRect, paintObjects, mul, destGraphics, debugFramePen, isblank);
                }

                // The calibration table has its own catch, so a failure inside it still lets the
                // sections already queued be drawn.
                if (PrintCalibr)
                {
                    try
                    {
                        YOffset += 5;
                        DrawCalibrTable(reportData, YOffset, destGraphics, reportRect, paintObjects, mul, destGraphics, debugFramePen);
                    }
                    catch (Exception ex)
                    {

                    }
                }

                // Drawing happens only after every section is queued, and before the finally block
                // disposes the fonts, pens and brushes that the primitives reference; drawing
                // after DeleteInstruments would use disposed objects.
                for (Int32 i = 0; i < paintObjects.Count; i++)
                {
                    paintObjects[i].Draw(destGraphics);
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Releases the page's Graphics and drawing tools whatever happened. The bitmap is
                // returned, and GenerateImages adds it to Images, which then owns it.
                if (destGraphics != null)
                    destGraphics.Dispose();
                DeleteInstruments();
                GC.Collect();
            }

            return destBitmap;
        }

        /// <summary>
        /// Appends the calibration table: a title with the calibration checksum, the input-current
        /// table and, for devices with output current, the output-current table. The label column
        /// is 20 mul wide, and min and max each take half of the rest, 85 units at mul 1. The
        /// header currents come from element 0 of the min and max arrays, and each row shows raw
        /// ADC values. DrawPage does not use the returned height.
        /// </summary>
        private float DrawCalibrTable(ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen)
        {
            float m_VOffset = 0.2f * mul;
            String s_str = "";
            ReportPrimitive_Text p_text = null;
            float col1Width = 20 * mul;

            Kalibr calibrInfo = reportData.Results.Calibr;

            RectangleF paintRect;
            paintRect = RectangleF.Empty;

            float x = reportRect.X;
            float y = yOffset;

            // X4 prints the checksum as at least four upper-case hex digits, so 0x3F becomes 003F.
            s_str = String.Format("КАЛИБРОВОЧНЫЕ КОЭФФИЦИЕНТЫ (КСК {0})", reportData.Results.Version._CrcKalibr.ToString("X4"));
            SizeF textSize = memDc.MeasureString(s_str, m_headerFont);
            paintRect = new RectangleF(x, y, reportRect.Width, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, m_headerFont, m_textBrush, paintRect, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            s_str = "Входные токи:";
            textSize = memDc.MeasureString(s_str, m_textFont);
            paintRect = new RectangleF(x, y, reportRect.Width, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // Header row of the input table: a number column and then the two reference currents,
            // each cell framed by the table pen.
            paintRect.X = x;
            paintRect.Y = y;
            paintRect.Width = col1Width;
            paintRect.Height = textSize.Height + m_VOffset;
            s_str = "№";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            paintRect.Offset(paintRect.Width, 0);
            paintRect.Width = (reportRect.Width - col1Width) / 2;
            s_str = String.Format("Ток {0} мА", FloatFormatter.Set(calibrInfo.m_iinpmin[0]));
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            paintRect.Offset(paintRect.Width, 0);
            s_str = String.Format("Ток {0} мА", FloatFormatter.Set(calibrInfo.m_iinpmax[0]));
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // One row per element of m_adcinpmin, labelled I1, I2 and so on. m_adcinpmax must have
            // at least as many elements, because it is read at the same index.
            for (Int32 j = 0; j < calibrInfo.m_adcinpmin.Length; j++)
            {
                // The offset is superseded by the explicit X and Y set just after it, so row
                // placement follows y.
                paintRect.Offset(0, paintRect.Height);
                paintRect.X = x;
                paintRect.Y = y;
                paintRect.Width = col1Width;
                paintRect.Height = textSize.Height + m_VOffset;
                s_str = String.Format("I{0}", j + 1);
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);
                paintRect.Offset(paintRect.Width, 0);
                paintRect.Width = (reportRect.Width - col1Width) / 2;
                s_str = String.Format("{0}", calibrInfo.m_adcinpmin[j]);
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);
                paintRect.Offset(paintRect.Width, 0);
                s_str = String.Format("{0}", calibrInfo.m_adcinpmax[j]);
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);
                y += paintRect.Height;
            }

            // Any non-zero result from DoesItHave_IOut adds the output-current part, which uses
            // the same column widths as the input table.
            if (DeviceVersion.DoesItHave_IOut(reportData.Results.Version) != 0)
            {
                y += 2.5f;

                paintRect.X = x;
                paintRect.Y = y;
                s_str = "Выходной ток:";
                textSize = memDc.MeasureString(s_str, m_textFont);
                // A new full-width rectangle replaces the X and Y assigned just above, so the
                // caption spans the whole content width.
                paintRect = new RectangleF(x, y, reportRect.Width, textSize.Height + m_VOffset);
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
                paintObjects.Add(p_text);
                y += paintRect.Height;

                paintRect.X = x;
                paintRect.Y = y;
                paintRect.Width = col1Width;
                paintRect.Height = textSize.Height + m_VOffset;
                s_str = "№";
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);
                paintRect.Offset(paintRect.Width, 0);
                paintRect.Width = (reportRect.Width - col1Width) / 2;
                s_str = String.Format("Ток {0} мА", FloatFormatter.Set(calibrInfo.m_ioutmin[0]));
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);
                paintRect.Offset(paintRect.Width, 0);
                s_str = String.Format("Ток {0} мА", FloatFormatter.Set(calibrInfo.m_ioutmax[0]));
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);

                // One row per element of m_adcoutmin, all labelled with the same output-current
                // caption. Each row is placed by moving paintRect one row down from the previous
                // cell, not from y.
                for (Int32 j = 0; j < calibrInfo.m_adcoutmin.Length; j++)
                {
                    paintRect.Offset(0, paintRect.Height);
                    paintRect.X = reportRect.X;
                    paintRect.Width = col1Width;
                    s_str = "Iвых";
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    paintRect.Offset(paintRect.Width, 0);
                    paintRect.Width = (reportRect.Width - col1Width) / 2;
                    s_str = String.Format("{0}", calibrInfo.m_adcoutmin[j]);
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    paintRect.Offset(paintRect.Width, 0);
                    s_str = String.Format("{0}", calibrInfo.m_adcoutmax[j]);
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    y += paintRect.Height;
                }
            }

            return y - yOffset;
        }

        //Печать глобального хедера отчета
        private float PrintReportHeader_Standart(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen)
        {
            float Y = yOffset;

            Y += PrintReportHeader_Standart_Part1(strbadchanels, reportData, Y, g, reportRect, paintObjects, mul, memDc, debugFramePen);

            Y += 3.5f * mul;

            Y += PrintReportHeader_Standart_Part2(strbadchanels, reportData, Y, g, reportRect, paintObjects, mul, memDc, debugFramePen);

            return Y - yOffset;
        }

        /// <summary>
        /// Three centred lines in the header font: the protocol number from RecId, the device name
        /// and serial, then the hardware and software versions with both checksums. Line height is
        /// measured once from a sample string, so each line gets one line's height plus 0.2 mul.
        /// </summary>
        private float PrintReportHeader_Standart_Part1(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen)
        {
            String s_str;

            float x, y;
            RectangleF paintRect;

            ReportPrimitive_Text p_text = null;

            float m_VOffset = 0.2f * mul;
            x = reportRect.X;
            y = yOffset;

            //Корректим размеры
            SizeF textSize = memDc.MeasureString("TEST", m_headerFont);
            Single emSize = textSize.Height + m_VOffset;
            paintRect = new RectangleF(x, y, reportRect.Width, emSize);

            s_str = String.Format("ПРОТОКОЛ №{0}", reportData.Results.RecId);
            p_text = new ReportPrimitive_Text(s_str, m_headerFont, m_textBrush, paintRect, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // paintRect and y move together: each line shifts the rectangle down by its own height
            // and adds the same height to y, which becomes the returned total.
            paintRect.Offset(0, paintRect.Height);
            s_str = String.Format("ПОВЕРКИ {0} №{1}", IkarusClass.MakeStr_DeviceName(reportData.Results.Version), IkarusClass.MakeStr_Serial(reportData.Results.Version));
            p_text = new ReportPrimitive_Text(s_str, m_headerFont, m_textBrush, paintRect, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            paintRect.Offset(0, paintRect.Height);
            s_str = String.Format("{0} {1} КСПО {2} КСК {3}",
                  IkarusClass.MakeStr_HardwareVersion(reportData.Results.Version),
                  IkarusClass.MakeStr_SoftwareVersion(reportData.Results.Version),
                  IkarusClass.MakeStr_SoftwareMeanCheckSumm(reportData.Results.Version),
                  IkarusClass.MakeStr_KalibrCheckSumm(reportData.Results.Version));
            p_text = new ReportPrimitive_Text(s_str, m_headerFont, m_textBrush, paintRect, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            return y - yOffset;
        }


        /// <summary>
        /// Results summary in two columns, with item text on the left and the verdict right-aligned
        /// in the last 50 mul. External inspection and trial always read as passing; only the
        /// metrological item and the final line depend on strbadchanels. Starts 2.5 units below
        /// yOffset, and the returned height includes that gap.
        /// </summary>
        private float PrintReportHeader_Standart_Part2(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen)
        {
            String s_str;

            float x, y;
            RectangleF paintRect;
            RectangleF paintRect2;

            ReportPrimitive_Text p_text = null;


            float m_rightColWidth = 50.0f * mul;
            float m_VOffset = 0.2f * mul;

            x = reportRect.X;
            y = yOffset;
            y += 2.5f;

            //Корректим размеры
            SizeF textSize = memDc.MeasureString("TEST", m_textFont);
            Single emSize = textSize.Height + m_VOffset;
            paintRect = new RectangleF(x, y, reportRect.Width, emSize);
            paintRect.Width -= m_rightColWidth;

            s_str = "1 Результаты поверки";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;
            // The title row's right cell is an empty placeholder. It fixes paintRect2 in the right
            // column, so each verdict below only needs a one-row offset.
            paintRect2 = new RectangleF(paintRect.X + paintRect.Width, paintRect.Y, m_rightColWidth, paintRect.Height);
            p_text = new ReportPrimitive_Text("", m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);

            paintRect.Offset(0, paintRect.Height);
            s_str = "1.1 Внешний осмотр";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2.Offset(0, paintRect.Height);
            s_str = "соответствует";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            paintRect.Offset(0, paintRect.Height);
            s_str = "1.2 Опробование";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2.Offset(0, paintRect.Height);
            s_str = "соответствует";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            s_str = "1.3 Определение метрологических характеристик";
            paintRect.Offset(0, paintRect.Height);
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2.Offset(0, paintRect.Height);
            // Pass wording only when no channel group failed; any entry in strbadchanels switches
            // to the failing wording.
            s_str = strbadchanels == "" ? "соответствует" : "не соответствует";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // The label is exactly as wide as its measured text, and the failed list starts right
            // after it and takes the rest of the row; "нет" is printed when nothing failed.
            s_str = "Параметры, не соответствующие установленным требованиям:";
            textSize = memDc.MeasureString(s_str, m_textFont);
            paintRect.Offset(0, paintRect.Height);
            paintRect = new RectangleF(paintRect.X, paintRect.Y, textSize.Width, paintRect.Height);
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2 = new RectangleF(paintRect.X + paintRect.Width, paintRect.Y, reportRect.Width - paintRect.Width, paintRect.Height);
            s_str = strbadchanels == "" ? "нет" : strbadchanels;
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;


            return y - yOffset;
        }


        /// <summary>
        /// Stacks the form and protocol block, the conditions table, the equipment table and the
        /// numbered results summary, each starting where the previous one ended. The equipment
        /// table may return 0 and disappear.
        /// </summary>
        private float PrintReportHeader_Rostest(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen, String strOwner, String formNumber, PoverkaUnits poverkaUnits, Boolean isblank)
        {
            float Y = yOffset;

            Y += PrintReportHeader_Rostest_Part1(strbadchanels, reportData, Y, g, reportRect, paintObjects, mul, memDc, debugFramePen, strOwner, formNumber, isblank);

            Y += PrintReportHeader_Rostest_Part2(strbadchanels, reportData, Y, g, reportRect, paintObjects, mul, memDc, debugFramePen, isblank);

            Y += PrintReportHeader_Rostest_Part3(strbadchanels, reportData, Y, g, reportRect, paintObjects, mul, memDc, debugFramePen, poverkaUnits);

            Y += PrintReportHeader_Rostest_Last(strbadchanels, reportData, Y, g, reportRect, paintObjects, mul, memDc, debugFramePen, isblank);

            return Y - yOffset;
        }

        /// <summary>
        /// Numbered results summary, laid out like the standard summary but with a software
        /// identification row and a calibration checksum row. Starts 2.5 units below yOffset.
        /// </summary>
        float PrintReportHeader_Rostest_Last(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen, Boolean isblank)
        {
            String s_str;

            float x, y;
            RectangleF paintRect;
            RectangleF paintRect2;

            ReportPrimitive_Text p_text = null;


            float m_rightColWidth = 50.0f * mul;
            float m_VOffset = 0.2f * mul;

            x = reportRect.X;
            y = yOffset;
            y += 2.5f;

            //Корректим размеры
            SizeF textSize = memDc.MeasureString("TEST", m_textFont);
            Single emSize = textSize.Height + m_VOffset;
            paintRect = new RectangleF(x, y, reportRect.Width, emSize);
            paintRect.Width -= m_rightColWidth;

            s_str = "Результаты поверки";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;
            paintRect2 = new RectangleF(paintRect.X + paintRect.Width, paintRect.Y, m_rightColWidth, paintRect.Height);
            p_text = new ReportPrimitive_Text("", m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);

            paintRect.Offset(0, paintRect.Height);
            s_str = "1 Внешний осмотр";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2.Offset(0, paintRect.Height);
            s_str = "соответствует";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            paintRect.Offset(0, paintRect.Height);
            s_str = "2 Опробование";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2.Offset(0, paintRect.Height);
            s_str = "соответствует";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;


            paintRect.Offset(0, paintRect.Height);
            s_str = "3 Идентификация программного обеспечения";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2.Offset(0, paintRect.Height);
            // The right cell holds the software version followed by its checksum; a long value is
            // clipped or wrapped by the 50 mul cell, not widened.
            s_str = String.Format("{0} КСПО {1}",
                IkarusClass.MakeStr_SoftwareVersion(reportData.Results.Version),
                IkarusClass.MakeStr_SoftwareMeanCheckSumm(reportData.Results.Version)
                );
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;


            s_str = "4 Определение метрологических характеристик";
            paintRect.Offset(0, paintRect.Height);
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2.Offset(0, paintRect.Height);
            s_str = strbadchanels == "" ? "соответствует" : "не соответствует";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // The checksum label takes its measured width, and the value cell takes the remaining
            // width with right alignment. The value is four hex digits, or a single space with
            // isblank.
            s_str = "Контрольная сумма калибровок";
            textSize = memDc.MeasureString(s_str, m_textFont);
            paintRect.Offset(0, paintRect.Height);
            paintRect = new RectangleF(paintRect.X, paintRect.Y, textSize.Width, paintRect.Height);
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2 = new RectangleF(paintRect.X + paintRect.Width, paintRect.Y, reportRect.Width - paintRect.Width, paintRect.Height);


            s_str = String.Format("{0}", !isblank ? reportData.Results.Version._CrcKalibr.ToString("X4") : " ");
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;


            return y - yOffset;

        }



        /// <summary>
        /// Two text blocks whose heights come from measuring the whole multi-line string, so each
        /// explicit line break adds one line of height. The first block is right-aligned and the
        /// second centred. Returns the height of both blocks.
        /// </summary>
        float PrintReportHeader_Rostest_Part1(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen, String strOwner, String formNumber, Boolean isblank)
        {
            String s_str;

            float x, y;
            RectangleF paintRect;
            ReportPrimitive_Text p_text = null;
            SizeF textSize;
            Font realHeaderFont = m_headerFontRostest;

            bool _DoesItHave_IOut = DeviceVersion.DoesItHave_IOut(reportData.Results.Version) != 0;

            // The incoming formNumber is replaced: one literal is chosen when the device has
            // output current and another when it does not, so the underscore fallback below is
            // never reached.
            formNumber = "";
            if (_DoesItHave_IOut)
            {
                formNumber = "435-3-78";
            }
            else
            {
                formNumber = "435-3-79";
            }

            float m_VOffset = 0.2f * mul;
            x = reportRect.X;
            y = yOffset;

            s_str = String.Format("Форма №{0}\r\nМП 2550-0145-2014 \"Преобразователи измерительные АДИ. Методика поверки\"\r\nГЦИ СИ ФГУП \"ВНИИМ им. Д.И. Менделеева\", 2014 г.", !formNumber.Equals("") ? formNumber : "__________");
            textSize = memDc.MeasureString(s_str, realHeaderFont);
            paintRect = new RectangleF(x, y, reportRect.Width, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont, m_textBrush, paintRect, m_rightFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // The date and serial become spaces with isblank, and an empty owner becomes an
            // underscore run. The protocol number and the year field are always printed as
            // underscore runs.
            s_str = String.Format("ПРОТОКОЛ №________________ от {0}\r\nповерки преобразователя измерительного {1} зав. № {2}\r\nизготовитель ООО \"ПРИБОРМАШ\" год выпуска ________\r\nпринадлежащего {3}"
                , !isblank ? DateFormatter.Date_DDMMYYYY(reportData.Results.PoverkaDate) : "               ",
                IkarusClass.MakeStr_DeviceName(reportData.Results.Version),
                !isblank ? IkarusClass.MakeStr_Serial(reportData.Results.Version) : "          ", strOwner != "" ? strOwner : "___________________");
            textSize = memDc.MeasureString(s_str, realHeaderFont);
            paintRect = new RectangleF(x, y, reportRect.Width, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont, m_textBrush, paintRect, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;


            return y - yOffset;
        }

        /// <summary>
        /// Conditions table. The first column is 90 mm times mul; the other two share the rest,
        /// 50 mm each at mul 1. Required ranges are literals. Measured values print
        /// with up to two decimals, e.g. 21.456 as "21.46", and with isblank they become single
        /// spaces.
        /// </summary>
        float PrintReportHeader_Rostest_Part2(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen, Boolean isblank)
        {
            String s_str;

            float x, y;
            RectangleF paintRect;
            ReportPrimitive_Text p_text = null;
            SizeF textSize;
            Font realHeaderFont_value = m_headerFontRostest_TableValue;
            Font realHeaderFont_header = m_headerFontRostest_TableHeader;

            float m_VOffset = 0.2f * mul;

            Single m_col_values1 = 90.0f * mul;
            float m_col_values3_2 = (reportRect.Width - m_col_values1) / 2;
            float m_col_values3_3 = m_col_values3_2;

            // Only the measured column depends on the record; the required ranges are fixed
            // strings built from literals.
            float t = reportData.Results.ConditionsTemperature;
            float h = reportData.Results.ConditionsHumidity;
            float p = reportData.Results.ConditionsPressure;

            String s_temper = String.Format("{0}...{1}", FloatFormatter.Set(18.0f, "0"), FloatFormatter.Set(28.0f, "0"));
            String s_temper_r = FloatFormatter.Set(t, "0.##");

            String s_humid = String.Format("не более {0}", FloatFormatter.Set(80.0f, "0"));
            String s_humid_r = FloatFormatter.Set(h, "0.##");

            String s_pressure = String.Format("{0}...{1}", FloatFormatter.Set(84.0f, "0"), FloatFormatter.Set(106.0f, "0"));
            String s_pressure_r = FloatFormatter.Set(p, "0.##");

            if (isblank)
            {
                s_temper_r = " ";
                s_humid_r = " ";
                s_pressure_r = " ";
            }


            x = reportRect.X;
            y = yOffset;

            y += 2.5f;

            s_str = "Условия поверки";
            textSize = memDc.MeasureString(s_str, realHeaderFont_header);
            paintRect = new RectangleF(x, y, reportRect.Width, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_header, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // y advances by the height of the last cell in each row. All cells in a row use the
            // same font and hold single-line text, so their heights agree.
            s_str = "Наименование параметра";
            textSize = memDc.MeasureString(s_str, realHeaderFont_header);
            paintRect = new RectangleF(x, y, m_col_values1, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_header, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = "Требования НД";
            textSize = memDc.MeasureString(s_str, realHeaderFont_header);
            paintRect = new RectangleF(x + m_col_values1, y, m_col_values3_2, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_header, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = "Измеренные значения";
            textSize = memDc.MeasureString(s_str, realHeaderFont_header);
            paintRect = new RectangleF(x + m_col_values1 + m_col_values3_2, y, m_col_values3_3, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_header, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            s_str = "Температура окружающего воздуха, ⁰С";
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x, y, m_col_values1, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_leftFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = s_temper;
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x + m_col_values1, y, m_col_values3_2, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = s_temper_r;
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x + m_col_values1 + m_col_values3_2, y, m_col_values3_3, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;


            s_str = "Относительная влажность воздуха, %";
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x, y, m_col_values1, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_leftFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = s_humid;
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x + m_col_values1, y, m_col_values3_2, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = s_humid_r;
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x + m_col_values1 + m_col_values3_2, y, m_col_values3_3, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;


            s_str = "Атмосферное давление, кПа";
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x, y, m_col_values1, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_leftFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = s_pressure;
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x + m_col_values1, y, m_col_values3_2, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = s_pressure_r;
            textSize = memDc.MeasureString(s_str, realHeaderFont_value);
            paintRect = new RectangleF(x + m_col_values1 + m_col_values3_2, y, m_col_values3_3, textSize.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            return y - yOffset;

        }



        /// <summary>
        /// Equipment table in two equal columns, each half of the content width (95 units at mul
        /// 1). Returns 0 and draws nothing, not even the 2.5 gap, when poverkaUnits is null or the
        /// selected list is null or empty.
        /// </summary>
        float PrintReportHeader_Rostest_Part3(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen, PoverkaUnits poverkaUnits)
        {
            String s_str;

            float x, y;
            RectangleF paintRect;
            ReportPrimitive_Text p_text = null;
            SizeF isize1, isize2;

            Font realHeaderFont_value = m_headerFontRostest_TableValue;
            Font realHeaderFont_header = m_headerFontRostest_TableHeader;

            float m_VOffset = 0.2f * mul;

            float m_col_values3_2 = reportRect.Width / 2;
            float m_col_values3_3 = m_col_values3_2;

            List<ReportGenerator_Poverka_Devices> devs = new List<ReportGenerator_Poverka_Devices>();

            Boolean _DoesItHave_IOut = DeviceVersion.DoesItHave_IOut(reportData.Results.Version) != 0;

            if (poverkaUnits != null)
            {
                // Devices with output current use List2 and all others use List1, so each device
                // kind gets its own equipment list.
                List<PoverkaUnits_One> units_one = _DoesItHave_IOut ? poverkaUnits.List2 : poverkaUnits.List1;
                if (units_one != null)
                {
                    for (int li = 0; li < units_one.Count; li++)
                    {
                        devs.Add(new ReportGenerator_Poverka_Devices(units_one[li].StrName, units_one[li].StrValue));
                    }
                }
            }
            if (devs.Count == 0)
            {
                return 0;
            }

            x = reportRect.X;
            y = yOffset;

            y += 2.5f;

            
            s_str = "Средства поверки";
            isize1 = memDc.MeasureString(s_str, realHeaderFont_header);
            paintRect = new RectangleF(x, y, reportRect.Width, isize1.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_header, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            s_str = "Наименование, тип, заводской номер";
            isize1 = memDc.MeasureString(s_str, realHeaderFont_header);
            paintRect = new RectangleF(x, y, m_col_values3_2, isize1.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_header, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            s_str = "Метрологические характеристики";
            isize1 = memDc.MeasureString(s_str, realHeaderFont_header);
            paintRect = new RectangleF(x + m_col_values3_2, y, m_col_values3_3, isize1.Height + m_VOffset);
            p_text = new ReportPrimitive_Text(s_str, realHeaderFont_header, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            for (int li = 0; li < devs.Count; li++)
            {
                ReportGenerator_Poverka_Devices rd = devs[li];
                isize1 = memDc.MeasureString(rd.Name, realHeaderFont_value);
                isize2 = memDc.MeasureString(rd.Value, realHeaderFont_value);

                s_str = rd.Name;
                // Both cells of a row get the taller of the two measured heights, so name and
                // value stay aligned. MeasureString gets no width limit here, so only explicit
                // line breaks make a row taller.
                paintRect = new RectangleF(x, y, m_col_values3_2, Math.Max(isize1.Height, isize2.Height) + m_VOffset);
                p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_leftFormat, m_tablePen);
                paintObjects.Add(p_text);

                s_str = rd.Value;
                paintRect = new RectangleF(x + m_col_values3_2, y, m_col_values3_2, Math.Max(isize1.Height, isize2.Height) + m_VOffset);
                p_text = new ReportPrimitive_Text(s_str, realHeaderFont_value, m_textBrush, paintRect, m_leftFormat, m_tablePen);
                paintObjects.Add(p_text);

                y += paintRect.Height;
            }

            return y - yOffset;

        }

        /// <summary>
        /// Results table. Column widths at mul 1 are: designation 80, split into number 10,
        /// quantity 40 and units 30; allowed range 45; measured values taking the rest, 65. Each
        /// current or impulse channel takes two rows, one per measurement column. When the device
        /// supports output current, one row per output-current entry follows.
        /// </summary>
        private float PrintReport_MainBody(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen, bool isblank)
        {
            String s_str;
            int i, j;
            float _Y = yOffset;
            float m_col1Width = 80.0f * mul;
            float m_col2Width = 45.0f * mul;
            float m_col3Width;
            float m_col4Width = 10.0f * mul;
            float m_col5Width = 40.0f * mul;
            float m_col61Width = m_col1Width - m_col4Width - m_col5Width;

            ReportPrimitive_Text p_text;
            RectangleF paintRect;
            Single rowHeight;
            Single rowHeight1;
            Single rowHeight2;
            float m_VOffset = 0.2f * mul;

            // rowHeight fits one bold line, rowHeight1 the two-line units caption, and rowHeight2
            // one regular line. Each channel block is 2 × rowHeight2 tall.
            SizeF textSize = memDc.MeasureString("Обозначение", m_textFontBold);
            rowHeight = textSize.Height + m_VOffset;

            textSize = memDc.MeasureString("Единицы\r\nизмерения", m_textFontBold);
            rowHeight1 = textSize.Height + m_VOffset;

            textSize = memDc.MeasureString("1", m_textFont);
            rowHeight2 = textSize.Height + m_VOffset;
            
            ResultAnalizer results = reportData.Results;
            Boolean _DoesItHave_IOut = DeviceVersion.DoesItHave_IOut(reportData.Results.Version) != 0;

            m_col3Width = reportRect.Width - m_col1Width - m_col2Width;
            paintRect = new RectangleF(reportRect.X, _Y, m_col1Width, rowHeight);
            s_str = "Обозначение";
            p_text = new ReportPrimitive_Text(s_str, m_textFontBold, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);

            // The range and value captions span both header rows (rowHeight + rowHeight1), while
            // the designation caption covers only the first row and sits above the number,
            // quantity and units captions.
            paintRect = new RectangleF(reportRect.X + m_col1Width, _Y, m_col2Width, rowHeight + rowHeight1);
            s_str = "Диапазон\r\nдопускаемых\r\nпоказаний";
            p_text = new ReportPrimitive_Text(s_str, m_textFontBold, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);

            paintRect = new RectangleF(reportRect.X + m_col1Width + m_col2Width, _Y, m_col3Width, rowHeight + rowHeight1);
            s_str = "Значения";
            p_text = new ReportPrimitive_Text(s_str, m_textFontBold, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            paintRect = new RectangleF(reportRect.X, _Y + rowHeight, m_col4Width, rowHeight1);
            s_str = "№";
            p_text = new ReportPrimitive_Text(s_str, m_textFontBold, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);

            paintRect = new RectangleF(reportRect.X + m_col4Width, _Y + rowHeight, m_col5Width, rowHeight1);
            s_str = "Величина";
            p_text = new ReportPrimitive_Text(s_str, m_textFontBold, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);

            paintRect = new RectangleF(reportRect.X + m_col4Width + m_col5Width, _Y + rowHeight, m_col61Width, rowHeight1);
            s_str = "Единицы\r\nизмерения";
            p_text = new ReportPrimitive_Text(s_str, m_textFontBold, m_textBrush, paintRect, m_centerFormat, m_tablePen);
            paintObjects.Add(p_text);
            _Y += rowHeight + rowHeight1;

            // Channels below Currents.Length are current channels with P labels and МПа units; the
            // rest are impulse channels with V labels and м3 units, read at i minus
            // Currents.Length.
            for (i = 0; i < results.Currents.Length + results.Impulses.Length; i++)
            {
                // The channel number cell spans both rows of the block.
                paintRect = new RectangleF(reportRect.X, _Y, m_col4Width, rowHeight2 * 2);
                s_str = String.Format("{0}", i + 1);
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);
                for (j = 0; j < 2; j++)
                {
                    paintRect = new RectangleF(reportRect.X + m_col4Width, _Y + rowHeight2 * j, m_col5Width, rowHeight2);
                    if (i < results.Currents.Length)
                    {
                        s_str = String.Format("P{0}", j + 1);
                    }
                    else
                    {
                        s_str = String.Format("V{0}", j + 1);
                    }
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    paintRect = new RectangleF(reportRect.X + m_col4Width + m_col5Width, _Y, m_col61Width, rowHeight2 * 2);
                    if (i < results.Currents.Length)
                    {
                        s_str = "МПа";
                    }
                    else
                    {
                        s_str = "м3";
                    }
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                }
                // The allowed range is the nominal value followed by " ± " and the tolerance. A
                // tolerance of exactly 0 prints the nominal value alone.
                paintRect = new RectangleF(reportRect.X + m_col1Width, _Y, m_col2Width, rowHeight2 * 2);
                if (i < results.Currents.Length)
                {
                    s_str = String.Format("{0}{1}", FloatFormatter.Set(results.PVal[i]), results.PDel[i] != 0 ? " ± " + FloatFormatter.Set(results.PDel[i]) : "");
                }
                else
                {
                    s_str = String.Format("{0}{1}", FloatFormatter.Set(results.VVal[i - results.Currents.Length]), results.VDel[i - results.Currents.Length] != 0 ? " ± " + FloatFormatter.Set(results.VDel[i - results.Currents.Length]) : "");
                }
                p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                paintObjects.Add(p_text);

                // Each measured value gets its own row. A result of none leaves the cell empty,
                // success prints the value in regular black, and any other result prints it struck
                // out in red.
                for (j = 0; j < 2; j++)
                {
                    Font workFont = null;
                    Brush workBrush = null;
                    paintRect = new RectangleF(reportRect.X + m_col1Width + m_col2Width, _Y + rowHeight2 * j, m_col3Width, rowHeight2);
                    if (i < results.Currents.Length)
                    {
                        if (results.PResults[i, j] != ResultAnalizer.tResult.none)
                        {
                            // P values use _PFormatter, while V values below use FloatFormatter's
                            // default format.
                            s_str = String.Format("{0}", !isblank ? FloatFormatter.Set(results.P[i, j], _PFormatter) : " ");
                            if (results.PResults[i, j] == ResultAnalizer.tResult.success)
                            {
                                workFont = m_textFont;
                                workBrush = m_textBrush;
                            }
                            else
                            {
                                workFont = m_textFontStrike;
                                workBrush = m_textBrushRed;
                            }
                        }
                        else
                        {
                            s_str = "";
                            workFont = m_textFont;
                            workBrush = m_textBrush;
                        }
                    }
                    else if (results.VResults[i - results.Currents.Length, j] != ResultAnalizer.tResult.none)
                    {
                        s_str = String.Format("{0}", !isblank ? FloatFormatter.Set(results.V[i - results.Currents.Length, j]) : " ");
                        if (results.VResults[i - results.Currents.Length, j] == ResultAnalizer.tResult.success)
                        {
                            workFont = m_textFont;
                            workBrush = m_textBrush;
                        }
                        else
                        {
                            workFont = m_textFontStrike;
                            workBrush = m_textBrushRed;
                        }
                    }
                    else
                    {
                        s_str = "";
                        workFont = m_textFont;
                        workBrush = m_textBrush;
                    }
                    p_text = new ReportPrimitive_Text(s_str, workFont, workBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                }
                _Y += rowHeight2 * 2;
            }

            // Output-current rows are numbered after the channel blocks; with 4 current and 2
            // impulse channels, the first is row 7. The loop runs over Discharges.Length but reads
            // IOutVal, IOutDel, IOutResults and IOut at the same index, so those arrays must be at
            // least that long.
            if (_DoesItHave_IOut)
            {
                for (i = 0; i < results.Discharges.Length; i++)
                {
                    paintRect = new RectangleF(reportRect.X, _Y, m_col4Width, rowHeight2);
                    s_str = String.Format("{0}", results.Currents.Length + results.Impulses.Length + i + 1);
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    paintRect = new RectangleF(reportRect.X + m_col4Width, _Y, m_col5Width, rowHeight2);
                    s_str = "Iвых.";
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    paintRect = new RectangleF(reportRect.X + m_col4Width + m_col5Width, _Y, m_col61Width, rowHeight2);
                    s_str = "мА";
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    paintRect = new RectangleF(reportRect.X + m_col1Width, _Y, m_col2Width, rowHeight2);
                    // Same range rule as the channels: a zero tolerance prints the nominal value
                    // alone.
                    s_str = String.Format("{0}{1}", FloatFormatter.Set(results.IOutVal[i]), results.IOutDel[i] != 0 ? " ± " + FloatFormatter.Set(results.IOutDel[i]) : "");
                    p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    Font workFont = null;
                    Brush workBrush = null;
                    paintRect = new RectangleF(reportRect.X + m_col1Width + m_col2Width, _Y, m_col3Width, rowHeight2);
                    if (results.IOutResults[i] != ResultAnalizer.tResult.none)
                    {
                        s_str = String.Format("{0}", !isblank ? FloatFormatter.Set(results.IOut[i], _IOUTFormatter) : " ");
                        if (results.IOutResults[i] == ResultAnalizer.tResult.success)
                        {
                            workFont = m_textFont;
                            workBrush = m_textBrush;
                        }
                        else
                        {
                            workFont = m_textFontStrike;
                            workBrush = m_textBrushRed;
                        }
                    }
                    else
                    {
                        s_str = "";
                        workFont = m_textFont;
                        workBrush = m_textBrush;
                    }
                    p_text = new ReportPrimitive_Text(s_str, workFont, workBrush, paintRect, m_centerFormat, m_tablePen);
                    paintObjects.Add(p_text);
                    _Y += rowHeight2;
                }
            }

            return _Y - yOffset;
        }

        /// <summary>
        /// Verdict line, certificate line and inspector line. Each line with blanks is drawn as one
        /// full string with underscore runs, then overlay boxes are placed over the runs using
        /// measured prefix widths. A run starts at the width of the text before it and is as wide
        /// as the difference to the width that includes it. For example, if s1 measures 70 and s2
        /// measures 90, the box starts 70 units in and is 20 wide.
        /// </summary>
        private float PrintConclusion_Standart(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen)
        {
            String s_str;

            RectangleF paintRect;
            ReportPrimitive_Text p_text;
            float m_VOffset = 0.2f * mul;

            float _Y = yOffset;
            float rowHeight;

            SizeF textSize = memDc.MeasureString("TEST", m_textFont);

            rowHeight = textSize.Height + m_VOffset;

            paintRect = new RectangleF(reportRect.X, _Y, reportRect.Width, rowHeight);
            // The verdict is positive only when strbadchanels is empty.
            s_str = String.Format("Заключение: {0}", strbadchanels == "" ? "годен" : "не годен");
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            _Y += paintRect.Height;


            String s1 = "По результатам поверки выдано свидетельство №";
            String s2 = s1 + "___________";
            String s2_1 = s2 + "от";
            String s3 = s2_1 + "___________";

            SizeF size1 = memDc.MeasureString(s1, m_textFont);
            SizeF size2 = memDc.MeasureString(s2, m_textFont);
            SizeF size2_1 = memDc.MeasureString(s2_1, m_textFont);
            SizeF size3 = memDc.MeasureString(s3, m_textFont);

            paintRect.Offset(0, paintRect.Height);
            s_str = s3;
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);

            RectangleF paintRect2;

            // Both certificate overlays hold empty strings, so the underscore runs stay visible.
            paintRect2 = new RectangleF(paintRect.X + size1.Width, paintRect.Y, size2.Width - size1.Width, paintRect.Height);
            s_str = "";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);

            paintRect2 = new RectangleF(paintRect.X + size2_1.Width, paintRect.Y, size3.Width - size2_1.Width, paintRect.Height);
            s_str = "";
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);

            _Y += paintRect.Height;


            // Inspector line: the name is centred over the first run and the verification date
            // over the last. The middle run, between the two slashes, gets no overlay.
            s1 = "Поверитель:";
            s2 = s1 + "_________________/";
            s2_1 = s2 + "_________________/";
            s3 = s2_1 + "_________________";
            
            size1 = memDc.MeasureString(s1, m_textFont);
            size2 = memDc.MeasureString(s2, m_textFont);
            size2_1 = memDc.MeasureString(s2_1, m_textFont);
            size3 = memDc.MeasureString(s3, m_textFont);

            paintRect.Offset(0, paintRect.Height);
            s_str = s3;
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);

            paintRect2 = new RectangleF(paintRect.X + size1.Width, paintRect.Y, size2.Width - size1.Width, paintRect.Height);
            s_str = reportData.Results.PoveritelFamily;
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);

            paintRect2 = new RectangleF(paintRect.X + size2_1.Width, paintRect.Y, size3.Width - size2_1.Width, paintRect.Height);
            s_str = DateFormatter.Date_DDMMYYYY(reportData.Results.PoverkaDate);
            p_text = new ReportPrimitive_Text(s_str, m_textFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);

            _Y += paintRect.Height;

            return _Y - yOffset;
        }

        /// <summary>
        /// Row height here is the font size plus 0.2 mul, which is 3.4 units at mul 1, not a
        /// measured height. The rows are the verdict in capitals, the certificate row, the
        /// unfitness notice row, the reason and the inspector's name. The certificate and notice
        /// rows fill their slots in opposite ways depending on strbadchanels.
        /// </summary>
        private float PrintConclusion_Rostest(String strbadchanels, ReportData_Poverka reportData, float yOffset, Graphics g, RectangleF reportRect, List<IReportPrimitive> paintObjects, float mul,
            Graphics memDc, Pen debugFramePen, bool isblank)
        {
            String s_str;
            RectangleF paintRect;
            ReportPrimitive_Text p_text;
            float m_VOffset = 0.2f * mul;

            float x = reportRect.X;
            float y = yOffset;


            Font headerFont = m_textFont;

            paintRect = new RectangleF(x, y, reportRect.Width, headerFont.Size + m_VOffset);
            s_str = String.Format("Заключение по результатам поверки: {0}", !isblank ? strbadchanels == "" ? "ГОДЕН" : "НЕ ГОДЕН" : " ");
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;



            paintRect = new RectangleF(x, y, reportRect.Width, headerFont.Size + m_VOffset);
            s_str = String.Format("На основании результатов поверки выдано свидетельство о поверке");
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            String s1 = "№";
            String s2 = s1 + "_________________";
            String s2_1 = s2 + "от";
            String s3 = s2_1 + "_________________";
            SizeF size1 = memDc.MeasureString(s1, headerFont);
            SizeF size2 = memDc.MeasureString(s2, headerFont);
            SizeF size2_1 = memDc.MeasureString(s2_1, headerFont);
            SizeF size3 = memDc.MeasureString(s3, headerFont);

            paintRect = new RectangleF(x, y, reportRect.Width, headerFont.Size + m_VOffset);
            s_str = s3;
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);

            RectangleF paintRect2;

            paintRect2 = new RectangleF(paintRect.X + size1.Width, paintRect.Y, size2.Width - size1.Width, paintRect.Height);
            // The certificate number slot always shows this fixed text. The date slot shows the
            // verification date when everything passed, and "нет" when any group failed.
            s_str = "клеймо в паспорт";
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2 = new RectangleF(paintRect.X + size2_1.Width, paintRect.Y, size3.Width - size2_1.Width, paintRect.Height);
            s_str = !isblank ? strbadchanels == "" ? DateFormatter.Date_DDMMYYYY(reportData.Results.PoverkaDate) : "нет" : " ";
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);

            y += paintRect.Height;

            s1 = "или извещение о непригодности №";
            s2 = s1 + "_________________";
            s2_1 = s2 + "от";
            s3 = s2_1 + "_________________";
            size1 = memDc.MeasureString(s1, headerFont);
            size2 = memDc.MeasureString(s2, headerFont);
            size2_1 = memDc.MeasureString(s2_1, headerFont);
            size3 = memDc.MeasureString(s3, headerFont);

            paintRect = new RectangleF(x, y, reportRect.Width, headerFont.Size + m_VOffset);
            s_str = s3;
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);

            paintRect2 = new RectangleF(paintRect.X + size1.Width, paintRect.Y, size2.Width - size1.Width, paintRect.Height);
            // Mirror of the certificate row. On failure, the number slot is left empty and the
            // date is filled in; on a pass, both slots show "нет".
            s_str = !isblank ? strbadchanels != "" ? "" : "нет" : " "; 
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            paintRect2 = new RectangleF(paintRect.X + size2_1.Width, paintRect.Y, size3.Width - size2_1.Width, paintRect.Height);
            s_str = !isblank ? strbadchanels != "" ? DateFormatter.Date_DDMMYYYY(reportData.Results.PoverkaDate) : "нет" : " ";
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);

            y += paintRect.Height;

            paintRect = new RectangleF(x, y, reportRect.Width, headerFont.Size + m_VOffset);
            // Lists the failed groups as the reason, or "нет" when none failed.
            s_str = String.Format("Причина непригодности: {0}", !isblank ? strbadchanels != "" ? strbadchanels : "нет" : " ");
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            // Only the name run gets an overlay; the shorter run after the space stays unfilled.
            s1 = "Поверитель ";
            s2 = s1 + "__________________________";
            s2_1 = s2 + " ";
            s3 = s2_1 + "____________";

            size1 = memDc.MeasureString(s1, headerFont);
            size2 = memDc.MeasureString(s2, headerFont);
            size2_1 = memDc.MeasureString(s2_1, headerFont);
            size3 = memDc.MeasureString(s3, headerFont);

            paintRect = new RectangleF(x, y, reportRect.Width, headerFont.Size + m_VOffset);
            s_str = s3;
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect, m_leftFormat, debugFramePen);
            paintObjects.Add(p_text);

            paintRect2 = new RectangleF(paintRect.X + size1.Width, paintRect.Y, size2.Width - size1.Width, paintRect.Height);
            s_str = reportData.Results.PoveritelFamily;
            p_text = new ReportPrimitive_Text(s_str, headerFont, m_textBrush, paintRect2, m_centerFormat, debugFramePen);
            paintObjects.Add(p_text);
            y += paintRect.Height;

            return y - yOffset;
        }
    }
}
