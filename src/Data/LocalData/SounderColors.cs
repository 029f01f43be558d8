using System.Data;

namespace Torrimex.Navsuite.Data.LocalData
{
    /// <summary>
    /// The sounder's colour palettes: table colors, one row per palette (col_ID, the key;
    /// col_pal_ID, the palette number) with a column per colour and font, all held as text.
    /// </summary>
    public class SounderColors : DataSet
    {
        private static readonly string[] ColumnNames = {
            "col_ID", "col_pal_ID", "col_Depth", "col_DepthBorder", "col_DepthMoving", "col_InfoBackground",
            "col_InfoFont", "col_InfoForeground", "col_LineMaxGain", "col_LineThreshold", "col_RangeBackground",
            "col_RangeFont", "col_RangeForeground", "col_RangeLineLong", "col_RangeLineShort", "col_splScopes",
            "col_splScopesLeft", "col_splScopesRight", "col_TraceBackground", "col_Trace1", "col_Trace2",
            "col_Trace3", "col_Trace4", "col_Trace5", "col_Trace6", "col_Trace7", "col_Trace8", "col_Trace9",
            "col_Trace10", "col_Trace11", "col_Trace12", "col_Trace13", "col_Trace14", "col_Trace15",
            "col_Trace16", "col_Trace17", "col_TraceText" };

        private readonly DataTable _colors = new DataTable("colors");

        public SounderColors()
        {
            DataSetName = "SounderColors";
            foreach (string _name in ColumnNames)
            {
                _colors.Columns.Add(_name, typeof(string));
            }
            _colors.PrimaryKey = new DataColumn[] { _colors.Columns["col_ID"] };
            Tables.Add(_colors);
        }

        public DataTable colors
        {
            get { return _colors; }
        }
    }
}
