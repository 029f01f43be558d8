using System;
using System.Drawing;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// The A-scope: the current ping as an amplitude trace down the depth axis. Row y shows the
    /// samples that fall on it (y = sample index scaled to Height) as a bar from the left edge,
    /// level / 255 of the width long, in the trace colour of that level. Samples below the
    /// threshold show nothing. In the advanced display two vertical lines are added: LineThreshold
    /// where the threshold sample lands and LineMaxGain where the ping's amplitude maximum lands
    /// after gain.
    /// </summary>
    public class BottomScopeA : BottomScope
    {
        #region Local data

        private bool    _isAdvancedDisplay;
        private byte[]  _lastData;
        private int     _lastAmplitudeMax;

        #endregion

        #region Properties

        /// <summary>Shows the gain and threshold lines.</summary>
        public bool IsAdvancedDisplay
        {
            get { return _isAdvancedDisplay; }
            set
            {
                _isAdvancedDisplay = value;
                Invalidate();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Draws prData (one ping) as the new trace. A placeholder shorter than 2 samples keeps the
        /// previous trace. Runs the auto gain when it is on.
        /// </summary>
        public void UpdateScope(byte[] prData, int prAmplitudeMax, int prNoiseFloor, int prFrequency, bool prIsMixedFrequency)
        {
            try
            {
                UpdateAutoGain(prAmplitudeMax, prNoiseFloor, prFrequency, prIsMixedFrequency);

                if (prData == null || prData.Length < MIN_PING_LENGTH)
                {
                    return;
                }

                _lastData = (byte[])prData.Clone();
                _lastAmplitudeMax = prAmplitudeMax;
                RenderTrace();
                Invalidate();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        #endregion

        #region Overrides

        protected override void OnDisplaySettingChanged()
        {
            try
            {
                RenderTrace();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
            Invalidate();
        }

        protected override void RecreateBackBuffer()
        {
            base.RecreateBackBuffer();
            RenderTrace();
        }

        protected override void PaintOverlays(Graphics g)
        {
            if (_isAdvancedDisplay && !IsModeNoData && Width > 0)
            {
                DrawLevelLine(g, _palette.LineThreshold, GetLevel(Threshold * THRESHOLD_FACTOR));
                DrawLevelLine(g, _palette.LineMaxGain, GetLevel(_lastAmplitudeMax));
            }
            base.PaintOverlays(g);
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Draws the last ping into the back buffer.
        /// </summary>
        private void RenderTrace()
        {
            if (_backBuffer == null)
            {
                return;
            }

            int width = _backBuffer.Width;
            int height = _backBuffer.Height;
            int background = BackgroundColor().ToArgb();
            int[] pixels = new int[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = background;
            }

            if (_lastData != null)
            {
                int[] colourTable = BuildColourTable();
                byte[] samples = ScaleToLength(_lastData, height);
                for (int y = 0; y < height; y++)
                {
                    int level = GetLevel(samples[y]);
                    if (level <= 0)
                    {
                        continue;
                    }
                    int length = Math.Max(1, level * width / LEVEL_MAX);
                    int colour = colourTable[samples[y]];
                    int rowStart = y * width;
                    for (int x = 0; x < length; x++)
                    {
                        pixels[rowStart + x] = colour;
                    }
                }
            }

            WritePixels(_backBuffer, pixels);
        }

        /// <summary>
        /// Vertical line at the x of a display level; nothing for a level below 0.
        /// </summary>
        private void DrawLevelLine(Graphics g, Color prColour, int prLevel)
        {
            if (prLevel < 0)
            {
                return;
            }
            int x = prLevel * (Width - 1) / LEVEL_MAX;
            using (Pen pen = new Pen(prColour))
            {
                g.DrawLine(pen, x, 0, x, Height);
            }
        }

        #endregion
    }
}
