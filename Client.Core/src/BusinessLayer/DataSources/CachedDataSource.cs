/*
 * Caches rows of one data source in memory for a limited time. The constructor reads the source's
 * column layout JSON into Columns, which maps a 1-based position to a column name, and into
 * Indexes. SetCachedRow uses that map to turn each incoming row into named values and stores the
 * row under its key, keeping at most ten rows. GetRowValue and HasRowValue read the rows back and
 * treat any row older than the time-to-live as absent.
 */
using System;
using System.Collections.Generic;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Newtonsoft.Json;
using System.Linq;

namespace Client.Core.BusinessLayer.DataSources
{
    public class CachedDataSource
    {
        /// <summary>
        /// Lifetime of a cached row in milliseconds. It is 10000, or ten seconds, when the
        /// constructor gets null.
        /// </summary>
        int _cacheTimeToLive;

        public Dictionary<int, string> Columns { get; set; }
        public Dictionary<string, string> Indexes { get; set; }
        public bool IsLocal { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public OrderedDictionary<string, CachedDataSourceRow> KeysToRowData { get; private set; }

        public CachedDataSource(DataSource dataSource = null, int? cacheTimeToLive = null)
        {
            KeysToRowData = new OrderedDictionary<string, CachedDataSourceRow>(new Dictionary<string, CachedDataSourceRow>());
            _cacheTimeToLive = cacheTimeToLive != null ? cacheTimeToLive.Value : 10000;

            if (dataSource != null)
            {
                Dictionary<int, string> columns = new Dictionary<int, string>();
                Dictionary<string, string> indexes = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(dataSource.ColumnNames))
                {
                    // This is the primary datarow information coming in, the _Indexes column tells us which other columns contain reference data that we need to suck up on top
                    var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(dataSource.ColumnNames);
                    // Every key other than "_indexes" is a column name whose value is its
                    // position. When two names claim the same position, the first one read keeps
                    // it and later ones are skipped.
                    foreach (var value in values.Keys)
                    {
                        if (value.Equals("_indexes"))
                        {
                            indexes = JsonConvert.DeserializeObject<Dictionary<string, string>>(values[value].ToString());
                        }
                        else
                        {
                            if (!columns.ContainsKey(Convert.ToInt32(values[value])))
                                columns.Add(Convert.ToInt32(values[value]), value);
                        }
                    }
                }
                
                // The Key entry is added whenever a data source is given, even when ColumnNames is
                // empty, in which case Indexes holds only this entry.
                indexes.Add("Key","KeyColumn");

                Name = dataSource.Name;
                Columns = columns;
                Indexes = indexes;
                IsLocal = dataSource.CopyLocal;
                Id = dataSource.Id;
            }
        }

        
        public void SetCachedRow(DataSourceRow dataSourceRow)
        {
            var cachedDataSourceRow = new CachedDataSourceRow(dataSourceRow, Columns);
            // Eviction runs before the new row is added. With ten rows held, the first key is
            // dropped, leaving nine, and the add below brings the count back to ten.
            if (KeysToRowData.Count > 9)
            {
                // Make sure we only keep 10 most recently used.
                KeysToRowData.Remove(KeysToRowData.Keys.First());
            }

            // Removing an existing entry first means Add receives a key that is not already
            // present, so a refreshed row replaces the old one with a new timestamp.
            if (cachedDataSourceRow.KeyColumn != null && KeysToRowData.ContainsKey(cachedDataSourceRow.KeyColumn))
                KeysToRowData.Remove(cachedDataSourceRow.KeyColumn);
            if (!string.IsNullOrEmpty(cachedDataSourceRow.KeyColumn))
            {
                KeysToRowData.Add(cachedDataSourceRow.KeyColumn, cachedDataSourceRow);
            }
        }

        public string GetRowValue(string rowKey, string column)
        {
            if (!HasRowValue(rowKey))
                return null;
            if (!KeysToRowData[rowKey].Values.ContainsKey(column))
                return null;
            return KeysToRowData[rowKey].Values[column];
        }

        public bool HasRowValue(string rowKey)
        {
            // Expired rows stay in KeysToRowData and only read as absent. A row stored at time t
            // is served until just before t plus the time-to-live, for example t + 10 s with the
            // default.
            if (KeysToRowData.ContainsKey(rowKey))
                return KeysToRowData[rowKey].Timestamp.AddMilliseconds(_cacheTimeToLive) > DateTime.UtcNow;
            return false;
        }
    }

    public class CachedDataSourceRow
    {
        public DateTime Timestamp { get; private set; }
        public String KeyColumn { get; private set; }
        public Dictionary<string, string> Values { get; private set; }

        /// <summary>
        /// The row's Value is a JSON array of strings matched to columns by 1-based position. With
        /// columns {1: Name, 3: Code} and ["a","b","c"], Values becomes Name=a and Code=c, and "b"
        /// is dropped because position 2 has no column. A null or empty row still gets a Timestamp
        /// but keeps KeyColumn null.
        /// </summary>
        public CachedDataSourceRow(DataSourceRow dataSourceRow, Dictionary<int, string> columns)
        {
            Timestamp = DateTime.UtcNow;
            Values = new Dictionary<string, string>();
            if (dataSourceRow != null && !string.IsNullOrEmpty(dataSourceRow.Value))
            {
                KeyColumn = dataSourceRow.KeyColumn;
                var array = JsonConvert.DeserializeObject<string[]>(dataSourceRow.Value);
                var id = 1;
                foreach (var value in array)
                {
                    if (columns.ContainsKey(id))
                    {
                        if (!Values.ContainsKey(columns[id]))
                        {
                            Values.Add(columns[id], value);
                        }
                        else
                        {
                            Logger.Log(LogLevel.Warning,"Tried to add the same column twice to a row " + columns[id]);
                        }
                    }
                    id++;
                }
            }
        }
    }
}
