// Stand-in for the navigation suite's data cache (Torrimex.Navsuite.DataCaching): one data set per
// type and data folder, loaded from that folder (setting NAVSUITE_DATA_DIR) or, the first time, from
// the data files shipped beside the program (Data/LocalData), and saved back to the folder after
// every change, so settings last across restarts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Torrimex.Navsuite.Common;

namespace Torrimex.Navsuite.DataCaching
{
    public class DataCache
    {
        private static readonly DataCache _instance = new DataCache();
        private readonly Dictionary<string, DataSet> _dataSets = new Dictionary<string, DataSet>();

        public static DataCache Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The folder the data sets are kept in.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                string _default = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Navsuite");
                return Path.GetFullPath(AppSettingsHelper.GetSetting("NAVSUITE_DATA_DIR", _default));
            }
        }

        public DataSet GetDataSet(Type prType)
        {
            string _file = FileOf(prType);
            lock (_dataSets)
            {
                DataSet _dataSet;
                if (!_dataSets.TryGetValue(_file, out _dataSet))
                {
                    _dataSet = (DataSet)Activator.CreateInstance(prType);
                    string _shipped = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), Path.Combine("LocalData", prType.Name + ".xml"));
                    string _source = File.Exists(_file) ? _file : _shipped;
                    if (File.Exists(_source))
                    {
                        _dataSet.ReadXml(_source, XmlReadMode.IgnoreSchema);
                        _dataSet.AcceptChanges();
                    }
                    _dataSets.Add(_file, _dataSet);
                }
                return _dataSet;
            }
        }

        /// <summary>
        /// Writes the type's data set to the data folder.
        /// </summary>
        public void Save(Type prType)
        {
            DataSet _dataSet = GetDataSet(prType);
            lock (_dataSet)
            {
                Directory.CreateDirectory(DataFolder);
                string _temp = FileOf(prType) + ".tmp";
                _dataSet.WriteXml(_temp);
                if (File.Exists(FileOf(prType)))
                {
                    File.Delete(FileOf(prType));
                }
                File.Move(_temp, FileOf(prType));
            }
        }

        private static string FileOf(Type prType)
        {
            return Path.Combine(DataFolder, prType.Name + ".xml");
        }
    }

    public static class DataCacheHelper
    {
        /// <summary>
        /// Adds a row with the given column values and saves the data set.
        /// </summary>
        public static void AddRow(Type prType, string prTable, IDictionary prValues)
        {
            DataSet _dataSet = DataCache.Instance.GetDataSet(prType);
            lock (_dataSet)
            {
                DataTable _table = _dataSet.Tables[prTable];
                DataRow _row = _table.NewRow();
                foreach (DictionaryEntry _value in prValues)
                {
                    _row[(string)_value.Key] = _value.Value;
                }
                _table.Rows.Add(_row);
                _dataSet.AcceptChanges();
            }
            DataCache.Instance.Save(prType);
        }

        /// <summary>
        /// Sets the given columns of the row with these primary key values and saves the data set;
        /// no such row is an error.
        /// </summary>
        public static void UpdateRow(Type prType, string prTable, object[] prKeys, IDictionary prValues)
        {
            DataSet _dataSet = DataCache.Instance.GetDataSet(prType);
            lock (_dataSet)
            {
                DataRow _row = _dataSet.Tables[prTable].Rows.Find(prKeys);
                if (_row == null)
                {
                    throw new ArgumentException("No row in " + prTable + " with key " + string.Join(",", prKeys));
                }
                foreach (DictionaryEntry _value in prValues)
                {
                    _row[(string)_value.Key] = _value.Value;
                }
                _dataSet.AcceptChanges();
            }
            DataCache.Instance.Save(prType);
        }
    }
}
