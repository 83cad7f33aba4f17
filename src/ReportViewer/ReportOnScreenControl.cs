/*
 * A scrollable Windows Forms control that shows the images of a ReportGenerator as pages stacked
 * vertically and centred on a grey background, each drawn with a drop shadow and a black frame.
 * Setting ReportGenerator, ReportData or Zoom asks the generator to render images at the current
 * zoom, then CalcSizes reads _gen.Images and fits each page to the zoom mode. Setting ZoomMode or
 * resizing only reruns CalcSizes. CalcSizes fills index-aligned image and size lists and the total
 * content size, which drives AutoScrollMinSize. OnPaint then draws those lists. All state is
 * guarded by _sync.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CommonNamespace;

#endregion

namespace ReportViewer
{
	internal class ReportOnScreenControl : System.Windows.Forms.UserControl
	{
        #region 

		// Required designer variable.
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds designer-created components; it is null when the designer added
			// none.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ReportOnScreenControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "ReportOnScreenControl";
			this.SizeChanged += new System.EventHandler(this.ReportOnScreenControl_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

        #endregion
        /// <summary>
        /// VMARGIN is the vertical gap above and below each page. CalcSizes also uses it as the
        /// horizontal margin in PageWidth mode and for the content width.
        /// </summary>
        private const int VMARGIN = 10;
        private const int HMARGIN = 10;

        private ReportGenerator _gen;
        /// <summary>
        /// Passed to the generator on every regeneration; it may be null.
        /// </summary>
        private List<ReportData> _reportDataArray;
        /// <summary>
        /// _images and _sizes share indexes: _sizes[i] is the display size for _images[i]. OnPaint
        /// relies on this.
        /// </summary>
        private List<Image> _images;
        private List<Size> _sizes;
        /// <summary>
        /// Total content size: the widest page plus 2*VMARGIN, by the sum of page heights each plus
        /// 2*VMARGIN.
        /// </summary>
        private Size _size;

        private float _zoom = 1;
        private tZoomMode _zoomMode = tZoomMode.Custom;

        /// <summary>
        /// C# lock is reentrant on the same thread, so setters that lock and then call UpdateImages
        /// or CalcSizes, which lock again, do not deadlock.
        /// </summary>
        private object _sync = new object();

        public ReportOnScreenControl()
        {
            InitializeComponent();

            // With user painting, painting only in WM_PAINT and double buffering, each frame is
            // drawn once off-screen. ResizeRedraw repaints the whole control on resize.
            ControlStyles flags = ControlStyles.UserPaint |
            ControlStyles.ResizeRedraw |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer;

            SetStyle(flags, true);
            UpdateStyles();

            // With AutoScroll on, setting AutoScrollMinSize in CalcSizes and OnPaint is what makes
            // the scrollbars appear.
            AutoScroll = true;


            _images = new List<Image>();
            _sizes = new List<Size>();
            _size = new Size();
        }

        public ReportGenerator ReportGenerator
        {
            get
            {
                ReportGenerator reportGenerator;
                lock (_sync)
                {
                    reportGenerator = _gen;
                }
                return reportGenerator;
            }
            set
            {
                lock (_sync)
                {
                    _gen = value;
                    // UpdateImages runs before CalcSizes because CalcSizes reads _gen.Images to
                    // build the lists that are then painted.
                    UpdateImages(_zoom);
                    CalcSizes();
                    Invalidate();
                }
            }
        }

        public List<ReportData> ReportData
        {
            get
            {
                List<ReportData> reportData;
                lock (_sync)
                {
                    // Returns the same list object that is stored, not a copy.
                    reportData = _reportDataArray;
                }
                return reportData;
            }
            set
            {
                lock (_sync)
                {
                    _reportDataArray = value;
                    UpdateImages(_zoom);
                    CalcSizes();
                    Invalidate();
                }
            }
        }

        public enum tZoomMode { ActualSize, PageHight, PageWidth, Custom };
        public tZoomMode ZoomMode
        {
            get
            {
                tZoomMode zoomMode;
                lock (_sync)
                {
                    zoomMode = _zoomMode;
                }
                return zoomMode;
            }
            set
            {
                lock (_sync)
                {
                    _zoomMode = value;
                    // Changing mode only recomputes display sizes from the existing images;
                    // nothing is regenerated.
                    CalcSizes();
                    Invalidate();
                }
            }
        }

        public float Zoom
        {
            get
            {
                float zoom;
                lock (_sync)
                {
                    zoom = _zoom;
                }
                return zoom;
            }
            set
            {
                lock (_sync)
                {
                    // Values below 0.1 become 0.1, so 0 or a negative zoom gives 0.1. NaN also
                    // fails the comparison and becomes 0.1.
                    _zoom = (value >= 0.1f) ? value : 0.1f;
                    UpdateImages(_zoom);
                    CalcSizes();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Left empty because OnPaint fills the whole back rectangle itself, so erasing the
        /// background first would only add flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int i;

            int delta;
            int cury;

            Brush brush = null;
            Graphics g = e.Graphics;
            Rectangle back = Rectangle.Empty;
            Rectangle rect = Rectangle.Empty;
            Rectangle frame = Rectangle.Empty;

            Pen pen = null;

            Size size = Size.Empty;
            // Copied before taking the lock; it is compared with AutoScrollMinSize after drawing.
            Size lastSize = this._size;

            int hCenter = 0;
            int HMargin = 5;

            lock (_sync)
            {
                try
                {
                    // Covers the larger of the content and the client area, so the grey reaches
                    // every visible pixel even when the pages are smaller than the window.
                    back = new Rectangle(0, 0, Math.Max(_size.Width, this.ClientRectangle.Width), Math.Max(_size.Height, this.ClientRectangle.Height));
                    pen = new Pen(Color.DarkGray, 4);
                    brush = Brushes.LightGray;

                    hCenter = back.Width / 2;

                    cury = 0;

                    //first translate the graphics object to the current scroll pos
                    e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
                    // AutoScrollPosition is negative when scrolled, so this translation lets all
                    // drawing below use content coordinates.
                    e.Graphics.FillRectangle(brush, back);

                    for (i = 0; i < _sizes.Count; i++)
                    {
                        size = _sizes[i];
                        // Centres the page. With a back width of 800 and a page width of 600,
                        // delta is 400 - 300 = 100.
                        delta = hCenter - size.Width / 2;
                        rect = new Rectangle(delta, cury + VMARGIN, size.Width, size.Height);

                        // Offset by 5 and then inflated by -5, the shadow rectangle sits 10 pixels
                        // right and down and is 10 pixels narrower and shorter. The two calls
                        // after the shadow undo this, so the image goes back in its full rect.
                        rect.Offset(HMargin, HMargin);
                        rect.Inflate(-1 * HMargin, -1 * HMargin);

                        Common.RectangleDropShadow(e.Graphics, rect, Color.DarkGray, HMargin * 2, 255);
                        rect.Inflate(HMargin, HMargin);
                        rect.Offset(-1 * HMargin, -1 * HMargin);

                        g.DrawImage(_images[i], rect);
                        frame = rect;
                        // DrawRectangle covers width+1 by height+1 pixels. Inflating by 1 and then
                        // trimming one from each dimension puts the frame one pixel outside the
                        // image on every side.
                        frame.Inflate(1, 1);
                        --frame.Width;
                        --frame.Height;

                        g.DrawRectangle(Pens.Black, frame);
                        // Must advance by the same height + 2*VMARGIN that CalcSizes adds to
                        // _size.Height, or the pages would not match the scroll range.
                        cury += size.Height + 2 * VMARGIN;
                    }

                    if (pen != null)
                        pen.Dispose();

                    // Keeps the scroll range in step with the content size.
                    if (this.AutoScrollMinSize != lastSize)
                        this.AutoScrollMinSize = lastSize;
                }
                catch (Exception)
                {

                }
                finally
                {
                    ;
                }
            }
        }

        private void UpdateImages(float zoom)
        {
            // Only the generator draws the images; a null generator leaves its previous images and
            // lists untouched.
            if (_gen != null)
            {
                lock (_sync)
                {
                    // The control's Graphics is handed to the generator for the duration of the
                    // call and disposed right after.
                    using (Graphics graphics = CreateGraphics())
                    {
                        _gen.GenerateImages(zoom, graphics, _reportDataArray);
                    }
                }
            }
        }

        private void CalcSizes()
        {
            int i;
            int count = 0;

            int right, bottom;

            Size size;

            List<Image> images = null;
            Image image = null;

            Rectangle rect = Rectangle.Empty;
            Rectangle clientRectangle = this.ClientRectangle;

            lock (_sync)
            {
                try
                {
                    // The lists are rebuilt from scratch each time. With no generator they stay
                    // empty and _size stays zero.
                    _images.Clear();
                    _sizes.Clear();
                    _size = new Size();

                    if (_gen == null)
                    {
                        return;
                    }

                    images = _gen.Images;

                    for (i = 0; i < images.Count; i++)
                    {
                        image = images[i];
                        if (image != null)
                        {
                            size = GetImageSizeInPixels(image);
                            // Null and zero-sized images are skipped in both lists together, so
                            // the indexes stay aligned.
                            if (size.Height != 0 && size.Width != 0)
                            {
                                switch (_zoomMode)
                                {
                                    case tZoomMode.ActualSize:
                                        break;

                                    case tZoomMode.PageHight:
                                        // Fits the page height to the client height and keeps the
                                        // aspect ratio, rounding by +0.5. An 850x1100 image with a
                                        // client height of 620 gives bottom 600 and right
                                        // int(600*0.7727+0.5) = 464.
                                        bottom = clientRectangle.Height - 2 * VMARGIN;
                                        right = (int)(bottom * ((float)size.Width / (float)size.Height) + 0.5f);
                                        size = new Size(right, bottom);
                                        break;

                                    case tZoomMode.PageWidth:
                                        // Fits the page width to the client width minus 2*VMARGIN.
                                        // An 850x1100 image with a client width of 520 gives right
                                        // 500 and bottom int(500/0.7727+0.5) = 647.
                                        right = clientRectangle.Width - 2 * VMARGIN;
                                        bottom = (int)(right / ((float)size.Width / (float)size.Height) + 0.5f);
                                        size = new Size(right, bottom);
                                        break;

                                    case tZoomMode.Custom:
                                        // Custom, like ActualSize, keeps the image's pixel size;
                                        // the zoom factor takes effect only through the images the
                                        // generator renders.
                                        bottom = size.Height;
                                        right = size.Width;
                                        size = new Size(right, bottom);
                                        break;

                                    default:
                                        break;
                                }

                                _images.Add(image);
                                _sizes.Add(size);

                                // Two pages of 464x600 give a _size of 484x1240.
                                _size.Width = Math.Max(_size.Width, size.Width + 2 * VMARGIN);
                                _size.Height += size.Height + 2 * VMARGIN;
                                count++;
                            }
                        }
                    }
                    if (this.AutoScrollMinSize != _size)
                        this.AutoScrollMinSize = _size;
                }
                catch (Exception)
                {

                }
                finally
                {
                    ;
                }
            }
        }

        Size GetImageSizeInPixels(Image img)
        {
            Size size;

            // Image.Width and Image.Height are pixel dimensions, independent of the image's
            // resolution.
            size = new Size(img.Width, img.Height);

            return size;
        }

        private void ReportOnScreenControl_SizeChanged(object sender, EventArgs e)
        {
            // Page fitting depends on ClientRectangle, so a resize recomputes the sizes and
            // repaints.
            lock (_sync)
            {
                CalcSizes();
                Invalidate();
            }
        }
    }
}
