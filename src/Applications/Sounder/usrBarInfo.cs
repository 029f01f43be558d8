using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// The info bar above the scopes. One row in ForeColor on BackColor with the control Font:
    /// frequency at the left, then display mode, cursor depth, the fish alarm (when not empty) and
    /// TestString (when not empty). The first four start at the quarters of the space left of
    /// UnitsX, or right after the previous text when that is longer; TestString follows the last.
    /// Units is drawn at x = UnitsX.
    /// </summary>
    public class usrBarInfo : UserControl
    {
        #region Constants

        private const int TEXT_MARGIN   = 4;
        private const int TEXT_GAP      = 12;
        private const int SLOT_COUNT    = 4;

        #endregion

        #region Local data

        private string  _frequency      = "";
        private string  _displayMode    = "";
        private string  _cursorDepth    = "";
        private string  _fishAlarm      = "";
        private string  _units          = "";
        private string  _testString     = "";
        private int     _unitsX;

        #endregion

        public usrBarInfo()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint |
                     ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw, true);
        }

        #region Properties

        public string Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                Invalidate();
            }
        }

        public string DisplayMode
        {
            get { return _displayMode; }
            set
            {
                _displayMode = value;
                Invalidate();
            }
        }

        /// <summary>Depth under the mouse.</summary>
        public string CursorDepth
        {
            get { return _cursorDepth; }
            set
            {
                _cursorDepth = value;
                Invalidate();
            }
        }

        /// <summary>Fish alarm text; empty shows nothing.</summary>
        public string FishAlarm
        {
            get { return _fishAlarm; }
            set
            {
                _fishAlarm = value;
                Invalidate();
            }
        }

        /// <summary>Depth unit name, drawn at UnitsX above the range ruler.</summary>
        public string Units
        {
            get { return _units; }
            set
            {
                _units = value;
                Invalidate();
            }
        }

        /// <summary>Extra diagnostic text; empty shows nothing.</summary>
        public string TestString
        {
            get { return _testString; }
            set
            {
                _testString = value;
                Invalidate();
            }
        }

        /// <summary>Left edge of the Units text.</summary>
        public int UnitsX
        {
            get { return _unitsX; }
            set
            {
                _unitsX = value;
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
                g.Clear(BackColor);
                if (Width <= 0 || Height <= 0)
                {
                    return;
                }

                float textHeight = Font.GetHeight(g);
                float y = Math.Max(0f, (Height - textHeight) / 2f);
                int textRight = (_unitsX > 0 && _unitsX < Width) ? _unitsX : Width;
                float slotWidth = (textRight - TEXT_MARGIN) / (float)SLOT_COUNT;

                using (SolidBrush brush = new SolidBrush(ForeColor))
                {
                    // the first four keep their slot even when an earlier text is empty
                    string[] texts = new string[] { _frequency, _displayMode, _cursorDepth, _fishAlarm, _testString };
                    float x = TEXT_MARGIN;
                    for (int slot = 0; slot < texts.Length; slot++)
                    {
                        string text = texts[slot];
                        if (string.IsNullOrEmpty(text))
                        {
                            continue;
                        }
                        if (slot < SLOT_COUNT)
                        {
                            x = Math.Max(x, TEXT_MARGIN + slot * slotWidth);
                        }
                        g.DrawString(text, Font, brush, x, y);
                        x += g.MeasureString(text, Font).Width + TEXT_GAP;
                    }

                    if (!string.IsNullOrEmpty(_units))
                    {
                        g.DrawString(_units, Font, brush, _unitsX, y);
                    }
                }
            }
            catch (Exception)
            {
                // the info bar never takes the paint down
            }
        }

        #endregion
    }
}
