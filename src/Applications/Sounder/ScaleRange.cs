using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// The range ruler beside the echogram. The top is RangeShift and the bottom RangeShift + Range
    /// (cm); the labels are in the display unit and run from RangeShiftCurrentUnits to
    /// RangeShiftCurrentUnits + RangeCurrentUnits, e.g. Range 2000 with RangeCurrentUnits 20 gives
    /// 0, 5, 10, 15, 20. The label step is 1, 2 or 5 times a power of ten, the smallest that gives
    /// at most 10 labels and leaves room for the text. Long lines mark the labels, short lines
    /// split each step into 5 (or 2) parts.
    ///
    /// With IsModeExplicit off the label values are worked out from the cm values divided by
    /// RangeDivisor instead. NumberOfLines caps the number of lines drawn. Colours and font come
    /// from SounderPalette when one is set, otherwise from BackColor, ForeColor and Font.
    /// </summary>
    public class ScaleRange : UserControl
    {
        #region Constants

        private const int MAX_INTERVALS     = 9;    // at most 10 labels
        private const int MIN_SHORT_SPACING = 4;    // pixels between short lines
        private const int TEXT_MARGIN       = 2;

        #endregion

        #region Local data

        private int             _range              = 1000;
        private int             _rangeCurrentUnits;
        private int             _rangeShift;
        private int             _rangeShiftCurrentUnits;
        private bool            _isShiftUnitsExplicit;
        private int             _numberOfLines      = 100;
        private int             _rangeDivisor       = 1;
        private bool            _isModeExplicit     = true;
        private SounderPalette  _palette;

        #endregion

        public ScaleRange()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint |
                     ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw, true);
        }

        #region Properties

        /// <summary>Displayed range in cm.</summary>
        public int Range
        {
            get { return _range; }
            set
            {
                _range = value;
                Invalidate();
            }
        }

        /// <summary>Displayed range in the display unit (metres, feet, ...).</summary>
        public int RangeCurrentUnits
        {
            get { return _rangeCurrentUnits; }
            set
            {
                _rangeCurrentUnits = value;
                Invalidate();
            }
        }

        /// <summary>Depth in cm at the top of the ruler.</summary>
        public int RangeShift
        {
            get { return _rangeShift; }
            set
            {
                _rangeShift = value;
                _isShiftUnitsExplicit = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Depth at the top of the ruler in the display unit. Until it is set after the last
        /// RangeShift change it is worked out from RangeShift with the RangeCurrentUnits / Range
        /// ratio.
        /// </summary>
        public int RangeShiftCurrentUnits
        {
            get
            {
                if (_isShiftUnitsExplicit || _rangeShift == 0 || _range <= 0)
                {
                    return _rangeShiftCurrentUnits;
                }
                return (int)Math.Round((double)_rangeShift * RangeUnits() / _range);
            }
            set
            {
                _rangeShiftCurrentUnits = value;
                _isShiftUnitsExplicit = true;
                Invalidate();
            }
        }

        /// <summary>Most lines (long and short together) drawn.</summary>
        public int NumberOfLines
        {
            get { return _numberOfLines; }
            set
            {
                _numberOfLines = value;
                Invalidate();
            }
        }

        /// <summary>Divides the cm values into label values when IsModeExplicit is off.</summary>
        public int RangeDivisor
        {
            get { return _rangeDivisor; }
            set
            {
                _rangeDivisor = value;
                Invalidate();
            }
        }

        /// <summary>Labels come from RangeCurrentUnits and RangeShiftCurrentUnits.</summary>
        public bool IsModeExplicit
        {
            get { return _isModeExplicit; }
            set
            {
                _isModeExplicit = value;
                Invalidate();
            }
        }

        public SounderPalette SounderPalette
        {
            get { return _palette; }
            set
            {
                _palette = value;
                Invalidate();
            }
        }

        #endregion

        #region Drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            try
            {
                Color background = (_palette != null) ? _palette.RangeBackground : BackColor;
                Color foreground = (_palette != null) ? _palette.RangeForeground : ForeColor;
                Color lineLong = (_palette != null) ? _palette.RangeLineLong : ForeColor;
                Color lineShort = (_palette != null) ? _palette.RangeLineShort : ForeColor;
                Font font = (_palette != null && _palette.RangeFont != null) ? _palette.RangeFont : Font;

                g.Clear(background.A == 0 ? BackColor : background);
                if (Width <= 0 || Height <= 0)
                {
                    return;
                }

                double start;
                double span;
                LabelSpan(out start, out span);
                if (span <= 0)
                {
                    return;
                }

                float textHeight = font.GetHeight(g);
                double step = LabelStep(span, textHeight);
                int parts = ShortLineParts(span, step);

                using (Pen longPen = new Pen(lineLong))
                using (Pen shortPen = new Pen(lineShort))
                using (SolidBrush textBrush = new SolidBrush(foreground))
                {
                    int longLength = Math.Max(4, Width / 3);
                    int shortLength = Math.Max(2, Width / 6);
                    double shortStep = step / parts;
                    long first = (long)Math.Ceiling(start / shortStep - 1e-9);
                    long last = (long)Math.Floor((start + span) / shortStep + 1e-9);
                    int lines = 0;

                    for (long i = first; i <= last && lines < Math.Max(1, _numberOfLines); i++, lines++)
                    {
                        double value = i * shortStep;
                        int y = (int)Math.Round((value - start) / span * (Height - 1));
                        if (i % parts == 0)
                        {
                            g.DrawLine(longPen, 0, y, longLength, y);
                            DrawLabel(g, FormatLabel(value, step), font, textBrush, y, textHeight);
                        }
                        else
                        {
                            g.DrawLine(shortPen, 0, y, shortLength, y);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the ruler never takes the paint down; it shows what it drew so far
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// RangeCurrentUnits, or metres from Range when it has not been set.
        /// </summary>
        private int RangeUnits()
        {
            return (_rangeCurrentUnits > 0) ? _rangeCurrentUnits : _range / 100;
        }

        /// <summary>
        /// Label value at the top and the label span of the ruler.
        /// </summary>
        private void LabelSpan(out double prStart, out double prSpan)
        {
            if (_isModeExplicit)
            {
                prStart = RangeShiftCurrentUnits;
                prSpan = RangeUnits();
            }
            else
            {
                double divisor = (_rangeDivisor > 0) ? _rangeDivisor : 1;
                prStart = _rangeShift / divisor;
                prSpan = _range / divisor;
            }
        }

        /// <summary>
        /// Smallest 1, 2, 5 x 10^n step giving at most 10 labels with room for the text.
        /// </summary>
        private double LabelStep(double prSpan, float prTextHeight)
        {
            double minSpacing = prTextHeight * 1.5;
            double step = Math.Pow(10, Math.Floor(Math.Log10(prSpan / MAX_INTERVALS)));
            if (_isModeExplicit && step < 1)
            {
                step = 1;       // whole display units
            }
            int[] multipliers = new int[] { 1, 2, 5 };
            for (int guard = 0; guard < 40; guard++)
            {
                foreach (int m in multipliers)
                {
                    double candidate = step * m;
                    double pixels = candidate / prSpan * Height;
                    if (prSpan / candidate <= MAX_INTERVALS + 1e-9 && pixels >= minSpacing)
                    {
                        return candidate;
                    }
                }
                step *= 10;
            }
            return prSpan;
        }

        /// <summary>
        /// Short lines per label step: 5 or 2 when they stay at least 4 pixels apart, else 1 (none).
        /// </summary>
        private int ShortLineParts(double prSpan, double prStep)
        {
            double stepPixels = prStep / prSpan * Height;
            if (stepPixels / 5 >= MIN_SHORT_SPACING)
            {
                return 5;
            }
            if (stepPixels / 2 >= MIN_SHORT_SPACING)
            {
                return 2;
            }
            return 1;
        }

        private static string FormatLabel(double prValue, double prStep)
        {
            if (prStep >= 1)
            {
                return Math.Round(prValue).ToString(CultureInfo.CurrentCulture);
            }
            int decimals = (int)Math.Ceiling(-Math.Log10(prStep) - 1e-9);
            return prValue.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Label right-aligned and centred on its line, kept inside the control at the ends.
        /// </summary>
        private void DrawLabel(Graphics g, string prText, Font prFont, Brush prBrush, int prY, float prTextHeight)
        {
            SizeF size = g.MeasureString(prText, prFont);
            float y = prY - prTextHeight / 2f;
            y = Math.Max(0f, Math.Min(y, Height - prTextHeight));
            float x = Math.Max(0f, Width - size.Width - TEXT_MARGIN);
            g.DrawString(prText, prFont, prBrush, x, y);
        }

        #endregion
    }
}
