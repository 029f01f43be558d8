using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// The scrolling echogram. Each ping becomes one pixel column on the right and the history
    /// moves left. Every sample is coloured from the palette's trace colours by gain and threshold
    /// (see BottomScope). The back buffer is used as a ring of columns so a new ping writes a
    /// single column instead of moving the whole image; the paint puts the oldest column at the
    /// left edge.
    ///
    /// Fish icons go into the back buffer with the new column and scroll with it. The colour bar,
    /// the zoom frame and labels, the depth value and the paused message are drawn over the
    /// echogram at paint time; in no-data mode only MessageNoData is.
    /// </summary>
    public class BottomScopeSonar : BottomScope
    {
        #region Constants

        private const int COLOR_BAR_WIDTH       = 8;
        private const int TEXT_MARGIN           = 4;
        private const float DEPTH_FONT_LARGE    = 40f;      // pixels
        private const float DEPTH_FONT_SMALL    = 20f;
        private const float UNITS_FONT_LARGE    = 16f;
        private const float UNITS_FONT_SMALL    = 11f;
        private const float ZOOM_LABEL_FONT     = 12f;

        #endregion

        #region Local data

        // ring column of the newest ping in the back buffer
        private int     _head;
        private bool    _isPaused;
        private string  _messagePaused      = "Paused";

        private bool    _showFishIcons;
        private int     _fishFilter;
        private bool    _isColorBarVisible;
        private int     _offsetZoom;
        private int     _rangeZoom;
        private int     _zoomTopY;
        private int     _zoomBottomY;

        #endregion

        #region Events and delegates

        public delegate void FishAlarmDelegate(object sender, FishAlarmEventArgs e);
        public delegate void SonarResizedDelegate();

        /// <summary>Raised for every fish of a ping that passes FishFilter, icons shown or not.</summary>
        public event FishAlarmDelegate OnFishAlarmEventHandler;

        /// <summary>Raised after a resize has re-created the back buffer; the history needs redrawing.</summary>
        public event SonarResizedDelegate OnSonarResizedEventHandler;

        #endregion

        #region Properties

        /// <summary>Text drawn over the echogram by UpdateScopePaused.</summary>
        public string MessagePaused
        {
            get { return _messagePaused; }
            set
            {
                _messagePaused = value;
                Invalidate();
            }
        }

        public bool ShowFishIcons
        {
            get { return _showFishIcons; }
            set { _showFishIcons = value; }
        }

        /// <summary>Smallest fish size reported and drawn: 0 small, 1 medium, 2 large.</summary>
        public int FishFilter
        {
            get { return _fishFilter; }
            set { _fishFilter = value; }
        }

        /// <summary>Shows a thin bar of the 17 trace colours at the left edge.</summary>
        public bool IsColorBarVisible
        {
            get { return _isColorBarVisible; }
            set
            {
                _isColorBarVisible = value;
                Invalidate();
            }
        }

        /// <summary>Depth in cm at the top of the zoom view.</summary>
        public int OffsetZoom
        {
            get { return _offsetZoom; }
            set { _offsetZoom = value; }
        }

        /// <summary>Range in cm of the zoom view.</summary>
        public int RangeZoom
        {
            get { return _rangeZoom; }
            set { _rangeZoom = value; }
        }

        /// <summary>Top row of the zoom frame.</summary>
        public int ZoomTopY
        {
            get { return _zoomTopY; }
            set
            {
                _zoomTopY = value;
                Invalidate();
            }
        }

        /// <summary>Bottom row of the zoom frame.</summary>
        public int ZoomBottomY
        {
            get { return _zoomBottomY; }
            set
            {
                _zoomBottomY = value;
                Invalidate();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds one ping as the new right-hand column. prData is normally already scaled to the
        /// control height; other lengths are resampled. A placeholder shorter than 2 samples adds
        /// no column. prFishList holds FishSonar entries; those of at least FishFilter size raise
        /// the fish alarm and, with ShowFishIcons, are drawn in the new column.
        /// </summary>
        public void UpdateScope(byte[] prData, ArrayList prFishList, int prAmplitudeMax, int prNoiseFloor,
            int prFrequency, bool prIsMixedFrequency)
        {
            try
            {
                _isPaused = false;
                UpdateAutoGain(prAmplitudeMax, prNoiseFloor, prFrequency, prIsMixedFrequency);

                if (prData == null || prData.Length < MIN_PING_LENGTH)
                {
                    return;
                }

                if (_backBuffer != null)
                {
                    _head = (_head + 1) % _backBuffer.Width;
                    WriteColumn(_head, prData, BuildColourTable());
                }

                HandleFish(prFishList);
                Invalidate();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Redraws one history column; column 0 is the newest, which the next ping's column
        /// (drawn after the redraw) then takes as the rightmost.
        /// </summary>
        public void UpdateBackBuffer(byte[] prData, int prColumn)
        {
            try
            {
                if (_backBuffer == null || prData == null || prData.Length == 0 ||
                    prColumn < 0 || prColumn >= _backBuffer.Width)
                {
                    return;
                }

                int width = _backBuffer.Width;
                WriteColumn((_head + 1 - prColumn + width) % width, prData, BuildColourTable());
                Invalidate();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Shows MessagePaused (and the depth value) over the echogram until the next ping.
        /// </summary>
        public void UpdateScopePaused()
        {
            _isPaused = true;
            Invalidate();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Keeps the old echogram, right-aligned and stretched to the new height, until the owner
        /// redraws the history. The copy is done on the pixels: libgdiplus does not stretch a
        /// DrawImage in one direction only.
        /// </summary>
        protected override void RecreateBackBuffer()
        {
            Bitmap old = _backBuffer;
            int oldHead = _head;
            _backBuffer = null;
            _head = 0;
            try
            {
                if (Width <= 0 || Height <= 0)
                {
                    return;
                }

                int width = Width;
                int height = Height;
                _backBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                _head = width - 1;

                int[] pixels = new int[width * height];
                int background = BackgroundColor().ToArgb();
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = background;
                }

                if (old != null)
                {
                    int oldWidth = old.Width;
                    int oldHeight = old.Height;
                    int[] oldPixels = ReadPixels(old);
                    int shift = width - oldWidth;
                    for (int x = Math.Max(0, shift); x < width; x++)
                    {
                        // screen column x - shift of the old view, oldest at the left
                        int oldColumn = (oldHead + 1 + x - shift) % oldWidth;
                        for (int y = 0; y < height; y++)
                        {
                            int oldY = (int)((long)y * oldHeight / height);
                            pixels[y * width + x] = oldPixels[oldY * oldWidth + oldColumn];
                        }
                    }
                }

                WritePixels(_backBuffer, pixels);
            }
            finally
            {
                if (old != null)
                {
                    old.Dispose();
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            try
            {
                if (OnSonarResizedEventHandler != null)
                {
                    OnSonarResizedEventHandler();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Copies the ring to the screen: the columns after the newest (oldest first) go to the
        /// left, the columns up to the newest to the right.
        /// </summary>
        protected override void PaintBackBuffer(Graphics g)
        {
            int width = _backBuffer.Width;
            int height = _backBuffer.Height;
            int olderCount = width - _head - 1;
            GraphicsState state = g.Save();
            try
            {
                if (olderCount > 0)
                {
                    g.SetClip(new Rectangle(0, 0, olderCount, height));
                    g.DrawImage(_backBuffer, new Rectangle(-(_head + 1), 0, width, height));
                }
                g.SetClip(new Rectangle(olderCount, 0, _head + 1, height));
                g.DrawImage(_backBuffer, new Rectangle(olderCount, 0, width, height));
            }
            finally
            {
                g.Restore(state);
            }
        }

        protected override void PaintOverlays(Graphics g)
        {
            if (IsModeNoData)
            {
                base.PaintOverlays(g);
                return;
            }

            if (_isColorBarVisible)
            {
                DrawColorBar(g);
            }
            if (ShowZoomArea && _zoomBottomY > _zoomTopY)
            {
                using (Pen pen = new Pen(TextColor(), 2f))
                {
                    pen.DashStyle = DashStyle.Dash;
                    g.DrawRectangle(pen, 1, _zoomTopY, Width - 3, _zoomBottomY - _zoomTopY);
                }
            }
            if (ShowRange)
            {
                DrawZoomScale(g);
            }
            if (ShowDepthValue)
            {
                DrawDepthValue(g);
            }

            base.PaintOverlays(g);

            if (_isPaused)
            {
                DrawCentredMessage(g, _messagePaused);
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Writes one ping into ring column prX. The whole bitmap is locked: libgdiplus also
        /// writes column 0 when only a one pixel wide rectangle is locked.
        /// </summary>
        private void WriteColumn(int prX, byte[] prData, int[] prColourTable)
        {
            int height = _backBuffer.Height;
            byte[] samples = ScaleToLength(prData, height);
            BitmapData bits = _backBuffer.LockBits(new Rectangle(0, 0, _backBuffer.Width, height),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                long scan0 = bits.Scan0.ToInt64() + (long)prX * 4;
                for (int y = 0; y < height; y++)
                {
                    Marshal.WriteInt32(new IntPtr(scan0 + (long)y * bits.Stride), prColourTable[samples[y]]);
                }
            }
            finally
            {
                _backBuffer.UnlockBits(bits);
            }
        }

        /// <summary>
        /// Raises the fish alarm for each fish passing the filter and draws its icon in the
        /// newest column when ShowFishIcons.
        /// </summary>
        private void HandleFish(ArrayList prFishList)
        {
            if (prFishList == null)
            {
                return;
            }

            foreach (object entry in prFishList)
            {
                FishSonar fish = entry as FishSonar;
                if (fish == null || fish.Size < _fishFilter)
                {
                    continue;
                }

                if (_showFishIcons && _backBuffer != null)
                {
                    int y = FishRow(fish.Depth);
                    if (y >= 0 && y < _backBuffer.Height)
                    {
                        DrawFishIcon(y, fish.Size);
                    }
                }

                if (OnFishAlarmEventHandler != null)
                {
                    OnFishAlarmEventHandler(this, new FishAlarmEventArgs());
                }
            }
        }

        /// <summary>
        /// Pixel row of a depth in cm, or -1 when the range is not known.
        /// </summary>
        private int FishRow(int prDepth)
        {
            int height = _backBuffer.Height;
            if (IsZoomView)
            {
                if (_rangeZoom <= 0)
                {
                    return -1;
                }
                return (int)((long)(prDepth - _offsetZoom) * height / _rangeZoom);
            }
            if (Range <= 0)
            {
                return -1;
            }
            return (int)((long)prDepth * height / Range);
        }

        /// <summary>
        /// Draws a fish, head to the left, with its tail on the newest column. The icon spans
        /// older columns, so it is drawn twice to cover the wrap of the ring.
        /// </summary>
        private void DrawFishIcon(int prY, int prSize)
        {
            int size = Clamp(prSize, 0, 2);
            int bodyWidth = 8 + size * 4;
            int bodyHeight = 5 + size * 2;
            int tailWidth = bodyHeight - 1;
            int width = _backBuffer.Width;

            // screen column width-1 (the newest) is ring column _head
            int right = _head;
            int left = right - tailWidth - bodyWidth;
            Rectangle body = new Rectangle(left, prY - bodyHeight / 2, bodyWidth, bodyHeight);
            Point[] tail = new Point[]
            {
                new Point(left + bodyWidth - 2, prY),
                new Point(right, prY - bodyHeight / 2),
                new Point(right, prY + bodyHeight / 2)
            };

            using (Graphics g = Graphics.FromImage(_backBuffer))
            using (SolidBrush fill = new SolidBrush(TextColor()))
            using (Pen outline = new Pen(BackgroundColor()))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                for (int pass = 0; pass < 2; pass++)
                {
                    g.FillPolygon(fill, tail);
                    g.FillEllipse(fill, body);
                    g.DrawEllipse(outline, body);
                    if (left >= 0)
                    {
                        break;
                    }
                    // the part left of ring column 0 belongs at the end of the ring
                    g.TranslateTransform(width, 0);
                }
            }
        }

        private void DrawColorBar(Graphics g)
        {
            Color[] colours = TraceColours();
            if (Height <= 0)
            {
                return;
            }
            // strongest colour at the top
            for (int i = 0; i < TRACE_COLOR_COUNT; i++)
            {
                int top = i * Height / TRACE_COLOR_COUNT;
                int bottom = (i + 1) * Height / TRACE_COLOR_COUNT;
                using (SolidBrush brush = new SolidBrush(colours[TRACE_COLOR_COUNT - 1 - i]))
                {
                    g.FillRectangle(brush, 0, top, COLOR_BAR_WIDTH, bottom - top);
                }
            }
        }

        /// <summary>
        /// ScaleZoomMin at the top, ScaleZoomMax at the bottom and ScaleZoomCenter in proportion
        /// between them (the middle when the values do not parse), right-aligned.
        /// </summary>
        private void DrawZoomScale(Graphics g)
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, ZOOM_LABEL_FONT, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                float textHeight = font.GetHeight(g);
                DrawRightAligned(g, ScaleZoomMin, font, TEXT_MARGIN);
                DrawRightAligned(g, ScaleZoomMax, font, Height - textHeight - TEXT_MARGIN);

                float centerY = Height / 2f;
                double min;
                double max;
                double center;
                if (double.TryParse(ScaleZoomMin, NumberStyles.Float, CultureInfo.CurrentCulture, out min) &&
                    double.TryParse(ScaleZoomMax, NumberStyles.Float, CultureInfo.CurrentCulture, out max) &&
                    double.TryParse(ScaleZoomCenter, NumberStyles.Float, CultureInfo.CurrentCulture, out center) &&
                    max != min)
                {
                    double ratio = (center - min) / (max - min);
                    if (ratio >= 0 && ratio <= 1)
                    {
                        centerY = (float)(ratio * Height);
                    }
                }
                float y = Math.Max(TEXT_MARGIN + textHeight, Math.Min(centerY - textHeight / 2f, Height - 2 * textHeight - TEXT_MARGIN));
                DrawRightAligned(g, ScaleZoomCenter, font, y);
            }
        }

        private void DrawRightAligned(Graphics g, string prText, Font prFont, float prY)
        {
            if (string.IsNullOrEmpty(prText))
            {
                return;
            }
            SizeF size = g.MeasureString(prText, prFont);
            DrawShadowText(g, prText, prFont, Width - size.Width - TEXT_MARGIN, prY);
        }

        /// <summary>
        /// DepthValue with DepthUnits beside it in the top left corner.
        /// </summary>
        private void DrawDepthValue(Graphics g)
        {
            if (string.IsNullOrEmpty(DepthValue))
            {
                return;
            }

            float x = TEXT_MARGIN + (_isColorBarVisible ? COLOR_BAR_WIDTH : 0);
            float y = TEXT_MARGIN;
            using (Font valueFont = new Font(FontFamily.GenericSansSerif,
                DepthValueIsLarge ? DEPTH_FONT_LARGE : DEPTH_FONT_SMALL, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Font unitsFont = new Font(FontFamily.GenericSansSerif,
                DepthValueIsLarge ? UNITS_FONT_LARGE : UNITS_FONT_SMALL, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                DrawShadowText(g, DepthValue, valueFont, x, y);
                if (!string.IsNullOrEmpty(DepthUnits))
                {
                    SizeF valueSize = g.MeasureString(DepthValue, valueFont);
                    float unitsY = y + valueFont.GetHeight(g) - unitsFont.GetHeight(g) - 2f;
                    DrawShadowText(g, DepthUnits, unitsFont, x + valueSize.Width, unitsY);
                }
            }
        }

        #endregion

        #region Local classes

        /// <summary>
        /// A fish to draw: depth in cm, size 0 (small) to 2 (large).
        /// </summary>
        public class FishSonar
        {
            public int Depth { get; set; }
            public int Size { get; set; }
        }

        public class FishAlarmEventArgs : System.EventArgs
        {
        }

        #endregion
    }
}
