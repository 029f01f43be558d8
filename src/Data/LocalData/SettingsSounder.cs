/*
 * Holds the sounder pane's settings as a one-table DataSet whose table and rows are typed
 * subclasses, so a caller looks a setting up by name and reads its value as a string. The
 * constructor builds the table and adds it to the DataSet, and the table's two row overrides make
 * each row it creates a settingsRow.
 */
using System;
using System.Data;

namespace Torrimex.Navsuite.Data.LocalData
{
    /// <summary>
    /// The sounder pane's string settings: table settings, one row per name (setName, the key) with
    /// its value (setValue).
    /// </summary>
    public class SettingsSounder : DataSet
    {
        private readonly settingsDataTable _settings = new settingsDataTable();

        public SettingsSounder()
        {
            DataSetName = "SettingsSounder";
            Tables.Add(_settings);
        }

        public settingsDataTable settings
        {
            get { return _settings; }
        }

        public class settingsDataTable : DataTable
        {
            public settingsDataTable() : base("settings")
            {
                DataColumn _name = Columns.Add("setName", typeof(string));
                Columns.Add("setValue", typeof(string));
                // With setName as the primary key, FindBysetName can use Rows.Find, and adding a
                // second row with a name already present throws a ConstraintException.
                PrimaryKey = new DataColumn[] { _name };
            }

            /// <summary>
            /// The row with this name, or null.
            /// </summary>
            public settingsRow FindBysetName(string setName)
            {
                // Rows.Find gives null when no row has this name, and the cast passes that null
                // through.
                return (settingsRow)Rows.Find(setName);
            }

            /// <summary>
            /// This override and NewRowFromBuilder together make the table create settingsRow
            /// objects; without them the cast in FindBysetName would throw.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(settingsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new settingsRow(builder);
            }
        }

        public class settingsRow : DataRow
        {
            internal settingsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string setValue
            {
                // A DBNull value reads as the empty string, so a caller never sees DBNull from
                // this getter.
                get { return IsNull("setValue") ? "" : (string)this["setValue"]; }
                set { this["setValue"] = value; }
            }
        }
    }
}
