using System;
using System.Drawing;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// The colours and fonts of the sounder display. A new palette holds the built-in defaults: a
    /// black trace background, a 17 step ramp from dark blue (TraceColor1, the weakest echo) to red
    /// (TraceColor17, the strongest) and a 12 point sans serif font. ColorsDataXML fills it from
    /// the stored palettes and writes it back.
    /// </summary>
    public class SounderPalette
    {
        private const float DEFAULT_FONT_SIZE = 12f;

        public SounderPalette()
        {
            Depth               = Color.White;
            DepthBorder         = Color.Black;
            DepthMoving         = Color.Orange;
            InfoBackground      = Color.DodgerBlue;
            InfoFont            = new Font(FontFamily.GenericSansSerif, DEFAULT_FONT_SIZE);
            InfoForeground      = Color.White;
            LineMaxGain         = Color.Red;
            LineThreshold       = Color.Lime;
            RangeBackground     = Color.Blue;
            RangeFont           = new Font(FontFamily.GenericSansSerif, DEFAULT_FONT_SIZE);
            RangeForeground     = Color.White;
            RangeLineLong       = Color.White;
            RangeLineShort      = Color.LightGray;
            SplitterScopes      = Color.DimGray;
            SplitterScopesLeft  = Color.DimGray;
            SplitterScopesRight = Color.DimGray;
            TraceBackground     = Color.Black;
            TraceText           = Color.White;

            // Blue through cyan, green and yellow to red.
            TraceColor1         = Color.FromArgb(0, 0, 64);
            TraceColor2         = Color.FromArgb(0, 0, 128);
            TraceColor3         = Color.FromArgb(0, 0, 192);
            TraceColor4         = Color.FromArgb(0, 0, 255);
            TraceColor5         = Color.FromArgb(0, 64, 255);
            TraceColor6         = Color.FromArgb(0, 128, 255);
            TraceColor7         = Color.FromArgb(0, 192, 255);
            TraceColor8         = Color.FromArgb(0, 255, 255);
            TraceColor9         = Color.FromArgb(0, 255, 128);
            TraceColor10        = Color.FromArgb(0, 255, 0);
            TraceColor11        = Color.FromArgb(128, 255, 0);
            TraceColor12        = Color.FromArgb(255, 255, 0);
            TraceColor13        = Color.FromArgb(255, 192, 0);
            TraceColor14        = Color.FromArgb(255, 128, 0);
            TraceColor15        = Color.FromArgb(255, 64, 0);
            TraceColor16        = Color.FromArgb(255, 0, 0);
            TraceColor17        = Color.FromArgb(160, 0, 0);
        }

        /// <summary>Fill colour of the depth line.</summary>
        public Color Depth { get; set; }

        /// <summary>Edge colour drawn above and below the depth line.</summary>
        public Color DepthBorder { get; set; }

        /// <summary>Fill colour of the depth line while it is being moved.</summary>
        public Color DepthMoving { get; set; }

        public Color InfoBackground { get; set; }

        public Font InfoFont { get; set; }

        public Color InfoForeground { get; set; }

        /// <summary>A-scope line showing where the strongest echo lands after gain.</summary>
        public Color LineMaxGain { get; set; }

        /// <summary>A-scope line showing the threshold.</summary>
        public Color LineThreshold { get; set; }

        public Color RangeBackground { get; set; }

        public Font RangeFont { get; set; }

        public Color RangeForeground { get; set; }

        /// <summary>Range ruler lines at the labels.</summary>
        public Color RangeLineLong { get; set; }

        /// <summary>Range ruler lines between the labels.</summary>
        public Color RangeLineShort { get; set; }

        public Color SplitterScopes { get; set; }

        public Color SplitterScopesLeft { get; set; }

        public Color SplitterScopesRight { get; set; }

        /// <summary>Background of the scopes; also used for samples below the threshold.</summary>
        public Color TraceBackground { get; set; }

        public Color TraceColor1 { get; set; }
        public Color TraceColor2 { get; set; }
        public Color TraceColor3 { get; set; }
        public Color TraceColor4 { get; set; }
        public Color TraceColor5 { get; set; }
        public Color TraceColor6 { get; set; }
        public Color TraceColor7 { get; set; }
        public Color TraceColor8 { get; set; }
        public Color TraceColor9 { get; set; }
        public Color TraceColor10 { get; set; }
        public Color TraceColor11 { get; set; }
        public Color TraceColor12 { get; set; }
        public Color TraceColor13 { get; set; }
        public Color TraceColor14 { get; set; }
        public Color TraceColor15 { get; set; }
        public Color TraceColor16 { get; set; }
        public Color TraceColor17 { get; set; }

        /// <summary>Text, fish icons and frames drawn over the echogram.</summary>
        public Color TraceText { get; set; }
    }
}
