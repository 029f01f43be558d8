/*
 * Moves sounder display palettes between SounderPalette objects and the colors table of the
 * SounderColors data set held by DataCache. SaveColors turns each color into signed ARGB text and
 * each font into its family name, then passes the column/value pairs to DataCacheHelper.UpdateRow.
 * FetchColors reads the same columns back, parsing colors with ConvertPropFromString. Both find
 * the row by matching col_pal_ID against the palette id with DataTable.Select while holding a lock
 * on the shared data set, and both use only the first match. With no matching row, SaveColors
 * writes nothing and FetchColors returns an unfilled palette.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using Torrimex.Navsuite.Data.LocalData;
using Torrimex.Navsuite.DataCaching;
using System.Collections.Specialized;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// Holds no palette data between calls: every call fetches the SounderColors data set from
    /// DataCache again.
    /// </summary>
    public class ColorsDataXML
    {
        public ColorsDataXML()
        { }

        /// <summary>
        /// Writes every color and both font families of prSounderPalette over the stored row for
        /// prPaletteID. When no row has that id, the method returns without adding one, so a new
        /// palette id is never created here.
        /// </summary>
        public void SaveColors(int prPaletteID, SounderPalette prSounderPalette)
        {
            // The id is quoted, so the DataTable filter compares it as text; for prPaletteID 3 the
            // expression is col_pal_ID = '3'.
            string paletteFilter = string.Format("col_pal_ID = '{0}'", prPaletteID);
            SounderColors _sounderColors = DataCache.Instance.GetDataSet(typeof(Torrimex.Navsuite.Data.LocalData.SounderColors)) as SounderColors;
            string _rowUID = null;

            // The cached data set is shared, so Select runs under a lock on it. Only the lookup is
            // locked; the later UpdateRow call runs after the lock is released.
            lock (_sounderColors)
            {
                DataRow[] _colorPaletteRows = _sounderColors.colors.Select(paletteFilter);
                // If several rows share the palette id, only the first one returned by Select is
                // used, here and in FetchColors.
                if (_colorPaletteRows.Length > 0)
                    _rowUID = (string)_colorPaletteRows[0]["col_ID"];
            }

            if (_rowUID != null)
            {
                // Keys must match the colors table's column names exactly, since FetchColors reads
                // the same names back; every value is stored as a string.
                IDictionary _cols = new ListDictionary();

                // ToArgb packs alpha, red, green and blue into one signed int, written as decimal
                // text. Opaque colors have alpha 255 and so come out negative: opaque black is
                // -16777216, which ConvertPropFromString reads back through its single-integer
                // branch.
                _cols.Add("col_Depth", prSounderPalette.Depth.ToArgb().ToString());
                _cols.Add("col_DepthBorder", prSounderPalette.DepthBorder.ToArgb().ToString());
                _cols.Add("col_DepthMoving", prSounderPalette.DepthMoving.ToArgb().ToString());
                _cols.Add("col_InfoBackground", prSounderPalette.InfoBackground.ToArgb().ToString());
                // Fonts are stored as their bare family name, the form FetchColors reads back.
                _cols.Add("col_InfoFont", prSounderPalette.InfoFont.FontFamily.Name);
                _cols.Add("col_InfoForeground", prSounderPalette.InfoForeground.ToArgb().ToString());
                _cols.Add("col_LineMaxGain", prSounderPalette.LineMaxGain.ToArgb().ToString());
                _cols.Add("col_LineThreshold", prSounderPalette.LineThreshold.ToArgb().ToString());
                _cols.Add("col_RangeBackground", prSounderPalette.RangeBackground.ToArgb().ToString());
                // The size and style of RangeFont are not saved; on reading back it gets the fixed
                // size FetchColors uses.
                _cols.Add("col_RangeFont", prSounderPalette.RangeFont.FontFamily.Name);
                _cols.Add("col_RangeForeground", prSounderPalette.RangeForeground.ToArgb().ToString());
                _cols.Add("col_RangeLineLong", prSounderPalette.RangeLineLong.ToArgb().ToString());
                _cols.Add("col_RangeLineShort", prSounderPalette.RangeLineShort.ToArgb().ToString());
                _cols.Add("col_splScopes", prSounderPalette.SplitterScopes.ToArgb().ToString());
                _cols.Add("col_splScopesLeft", prSounderPalette.SplitterScopesLeft.ToArgb().ToString());
                _cols.Add("col_splScopesRight", prSounderPalette.SplitterScopesRight.ToArgb().ToString());
                _cols.Add("col_TraceBackground", prSounderPalette.TraceBackground.ToArgb().ToString());
                _cols.Add("col_Trace1", prSounderPalette.TraceColor1.ToArgb().ToString());
                _cols.Add("col_Trace2", prSounderPalette.TraceColor2.ToArgb().ToString());
                _cols.Add("col_Trace3", prSounderPalette.TraceColor3.ToArgb().ToString());
                _cols.Add("col_Trace4", prSounderPalette.TraceColor4.ToArgb().ToString());
                _cols.Add("col_Trace5", prSounderPalette.TraceColor5.ToArgb().ToString());
                _cols.Add("col_Trace6", prSounderPalette.TraceColor6.ToArgb().ToString());
                _cols.Add("col_Trace7", prSounderPalette.TraceColor7.ToArgb().ToString());
                _cols.Add("col_Trace8", prSounderPalette.TraceColor8.ToArgb().ToString());
                _cols.Add("col_Trace9", prSounderPalette.TraceColor9.ToArgb().ToString());
                _cols.Add("col_Trace10", prSounderPalette.TraceColor10.ToArgb().ToString());
                _cols.Add("col_Trace11", prSounderPalette.TraceColor11.ToArgb().ToString());
                _cols.Add("col_Trace12", prSounderPalette.TraceColor12.ToArgb().ToString());
                _cols.Add("col_Trace13", prSounderPalette.TraceColor13.ToArgb().ToString());
                _cols.Add("col_Trace14", prSounderPalette.TraceColor14.ToArgb().ToString());
                _cols.Add("col_Trace15", prSounderPalette.TraceColor15.ToArgb().ToString());
                _cols.Add("col_Trace16", prSounderPalette.TraceColor16.ToArgb().ToString());
                _cols.Add("col_Trace17", prSounderPalette.TraceColor17.ToArgb().ToString());
                _cols.Add("col_TraceText", prSounderPalette.TraceText.ToArgb().ToString());

                // The row is identified by the col_ID value taken in the lookup above, not by the
                // palette id, and only the columns in _cols are passed.
                DataCacheHelper.UpdateRow(typeof(Torrimex.Navsuite.Data.LocalData.SounderColors), "colors", new Object[] { _rowUID }, _cols);
            }
        }

        /// <summary>
        /// Builds a new SounderPalette and, when a row for prPaletteID exists, overwrites its
        /// colors and fonts from that row. With no matching row, the palette is returned exactly as
        /// its constructor left it.
        /// </summary>
        public SounderPalette FetchColors(int prPaletteID)
        {
            SounderPalette _SounderPalette = new SounderPalette();
            SounderColors _sounderColors = DataCache.Instance.GetDataSet(typeof(Torrimex.Navsuite.Data.LocalData.SounderColors)) as SounderColors;
            string paletteFilter = string.Format("col_pal_ID = '{0}'", prPaletteID);

            // The whole read, including parsing, happens inside the lock, so no other caller
            // locking the same data set can change the row while its columns are read.
            lock (_sounderColors)
            {
                DataRow[] _colorPaletteRows = _sounderColors.colors.Select(paletteFilter);
                if (_colorPaletteRows.Length > 0)
                {
                    DataRow _colorPaletteRow = _colorPaletteRows[0];

                    _SounderPalette.Depth = ConvertPropFromString(_colorPaletteRow["col_Depth"]);
                    _SounderPalette.DepthBorder = ConvertPropFromString(_colorPaletteRow["col_DepthBorder"]);
                    _SounderPalette.DepthMoving = ConvertPropFromString(_colorPaletteRow["col_DepthMoving"]);
                    _SounderPalette.InfoBackground = ConvertPropFromString(_colorPaletteRow["col_InfoBackground"]);
                    // The stored text is the family name and the size is always 12.
                    _SounderPalette.InfoFont = new Font(new FontFamily(_colorPaletteRow["col_InfoFont"].ToString()), 12f);
                    _SounderPalette.InfoForeground = ConvertPropFromString(_colorPaletteRow["col_InfoForeground"]);
                    _SounderPalette.LineMaxGain = ConvertPropFromString(_colorPaletteRow["col_LineMaxGain"]);
                    _SounderPalette.LineThreshold = ConvertPropFromString(_colorPaletteRow["col_LineThreshold"]);
                    _SounderPalette.RangeBackground = ConvertPropFromString(_colorPaletteRow["col_RangeBackground"]);
                    // A family name that is not installed makes the FontFamily constructor throw,
                    // and that exception leaves FetchColors.
                    _SounderPalette.RangeFont = new Font(new FontFamily(_colorPaletteRow["col_RangeFont"].ToString()), 12f);
                    _SounderPalette.RangeForeground = ConvertPropFromString(_colorPaletteRow["col_RangeForeground"]);
                    _SounderPalette.RangeLineLong = ConvertPropFromString(_colorPaletteRow["col_RangeLineLong"]);
                    _SounderPalette.RangeLineShort = ConvertPropFromString(_colorPaletteRow["col_RangeLineShort"]);
                    _SounderPalette.SplitterScopes = ConvertPropFromString(_colorPaletteRow["col_splScopes"]);
                    _SounderPalette.SplitterScopesLeft = ConvertPropFromString(_colorPaletteRow["col_splScopesLeft"]);
                    _SounderPalette.SplitterScopesRight = ConvertPropFromString(_colorPaletteRow["col_splScopesRight"]);
                    _SounderPalette.TraceBackground = ConvertPropFromString(_colorPaletteRow["col_TraceBackground"]);
                    _SounderPalette.TraceColor1 = ConvertPropFromString(_colorPaletteRow["col_Trace1"]);
                    _SounderPalette.TraceColor2 = ConvertPropFromString(_colorPaletteRow["col_Trace2"]);
                    _SounderPalette.TraceColor3 = ConvertPropFromString(_colorPaletteRow["col_Trace3"]);
                    _SounderPalette.TraceColor4 = ConvertPropFromString(_colorPaletteRow["col_Trace4"]);
                    _SounderPalette.TraceColor5 = ConvertPropFromString(_colorPaletteRow["col_Trace5"]);
                    _SounderPalette.TraceColor6 = ConvertPropFromString(_colorPaletteRow["col_Trace6"]);
                    _SounderPalette.TraceColor7 = ConvertPropFromString(_colorPaletteRow["col_Trace7"]);
                    _SounderPalette.TraceColor8 = ConvertPropFromString(_colorPaletteRow["col_Trace8"]);
                    _SounderPalette.TraceColor9 = ConvertPropFromString(_colorPaletteRow["col_Trace9"]);
                    _SounderPalette.TraceColor10 = ConvertPropFromString(_colorPaletteRow["col_Trace10"]);
                    _SounderPalette.TraceColor11 = ConvertPropFromString(_colorPaletteRow["col_Trace11"]);
                    _SounderPalette.TraceColor12 = ConvertPropFromString(_colorPaletteRow["col_Trace12"]);
                    _SounderPalette.TraceColor13 = ConvertPropFromString(_colorPaletteRow["col_Trace13"]);
                    _SounderPalette.TraceColor14 = ConvertPropFromString(_colorPaletteRow["col_Trace14"]);
                    _SounderPalette.TraceColor15 = ConvertPropFromString(_colorPaletteRow["col_Trace15"]);
                    _SounderPalette.TraceColor16 = ConvertPropFromString(_colorPaletteRow["col_Trace16"]);
                    _SounderPalette.TraceColor17 = ConvertPropFromString(_colorPaletteRow["col_Trace17"]);
                    _SounderPalette.TraceText = ConvertPropFromString(_colorPaletteRow["col_TraceText"]);
                }
            }
            // The palette is a new object on every call, so changing it does not alter the cached
            // row.
            return _SounderPalette;
        }

        /// <summary>
        /// Parses one stored color value. An empty value, including a DBNull column whose ToString
        /// is empty, gives Color.Transparent; otherwise the first character decides which form is
        /// parsed.
        /// </summary>
        public static Color ConvertPropFromString(object prPropValue)
        {
            string _value = prPropValue.ToString();
            Color _colorValue = Color.Transparent;

            // Checked before the first-character tests, which would throw on an empty string.
            if (_value != "")
            {
                // Color values are either integers (possibly negative), comma separated lists of 3 integers,
                // or color names.
                if (Char.IsDigit(_value, 0) || _value.StartsWith("-"))
                {
                    // Working with a numeric color value
                    string[] _color_array = _value.Split(',');

                    // A single field is a packed ARGB integer, e.g. "-16777216" gives opaque
                    // black. Text that int.Parse cannot read throws here, because only the comma
                    // branch is wrapped in try.
                    if (_color_array.Length == 1)
                    {
                        _colorValue = Color.FromArgb(int.Parse(_value));
                    }
                    else
                    {
                        // Invalid RGB components are simply ignored
                        try
                        {
                            // Only the first three fields are used and alpha is 255, so "255,0,0"
                            // gives opaque red. Two fields, non-numbers or a component outside
                            // 0..255 throw; the exception is caught and the result stays
                            // Transparent.
                            _colorValue = Color.FromArgb(int.Parse(_color_array[0]), int.Parse(_color_array[1]), int.Parse(_color_array[2]));
                        }
                        catch { }
                    }
                }
                else if (Char.IsLetter(_value, 0))
                {
                    // This is a named color
                    _colorValue = Color.FromName(_value);
                }
                else
                {
                    // Any other first character, such as '#' or a space, gives Transparent.
                    _colorValue = Color.Transparent;
                }
            }
            return _colorValue;
        }
    }
}
