/*
 * Resolves data-source lookups for calculations, keeping a thread-safe cache of CachedDataSource
 * objects keyed by data-source name. Each lookup first goes through GetCachedDataSource, which
 * loads the definition from the local database on a miss. The cached entry's IsLocal flag then
 * routes row and autocomplete queries either to the database or to the web service. Fetched rows
 * are stored back into the cached entry, so repeat value lookups skip the query. Failures are
 * logged and turned into empty results, except a DataSourceException during autocomplete, which is
 * rethrown.
 */
using Client.Core.Helpers;
using Client.Core.DataAccessLayer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.Core.DataLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;
using System.Linq;
using System.Text;

namespace Client.Core.BusinessLayer.DataSources
{
    public class DataSourceManager
    {
        /// <summary>
        /// Lifetime handed to every CachedDataSource this manager creates; null is passed through
        /// as is.
        /// </summary>
        private int? _cacheTimeToLive;

        public ConcurrentDictionary<string, CachedDataSource> CachedDataSources { get; private set; }

        public DataSourceManager(int? cacheTimeToLive = null)
        {
            CachedDataSources = new ConcurrentDictionary<string, CachedDataSource>();
            _cacheTimeToLive = cacheTimeToLive;
        }

        /// <summary>
        /// For local sources, returns at most top keys matching text from the index for
        /// displayColumn. Remote sources instead ask the web service with a fixed limit of 100 and
        /// an empty select list.
        /// </summary>
        public async Task<List<string>> GetAutoCompleteOptions(string text, string dataSourceName, string filter, string displayColumn, int top, CalculationRunner calc)
        {
            // Declared outside the try so the catch can log how far resolution got; each stays
            // empty if the failure came before it was set.
            string appliedFilter = "";
            string indexName = "";
            try
            {
                // These checks sit inside the try, so a null calc or a non-positive top is logged
                // and yields an empty list rather than an exception reaching the caller.
                if (calc == null)
                {
                    throw new ArgumentNullException("calc");
                }

                if (top <= 0)
                {
                    throw new ArgumentOutOfRangeException("top");
                }

                CachedDataSource cachedDataSource = GetCachedDataSource(dataSourceName);

                // The DataSourceException raised for an unknown name is the one exception type the
                // catch block rethrows.
                if (cachedDataSource == null)
                {
                    throw new DataSourceException();
                }

                appliedFilter = await GetAppliedFilter(filter, calc, cachedDataSource);
                // Example: displayColumn "City" with Indexes["City"] = "Index2" queries Index2,
                // while a null or unindexed column falls back to KeyColumn.
                indexName = (displayColumn != null && cachedDataSource.Indexes.ContainsKey(displayColumn))
                    ? cachedDataSource.Indexes[displayColumn] : "KeyColumn";

                if (cachedDataSource.IsLocal)
                {
                    return GetDataSourceRowKeysFromDatabase(text, dataSourceName, appliedFilter, indexName, top);
                }

                return
                    (await GetDataSourceAutoCompleteOptionsFromWebService(cachedDataSource.Id, indexName, text, appliedFilter, "",
                        100));
            }
            catch (Exception ex)
            {
                var ExceptionMessage = new StringBuilder();
                ExceptionMessage.AppendLine(JargonManager.ExceptionToString(ex));

                if (ex.InnerException != null)
                {
                    ExceptionMessage.AppendLine("Inner exception: " + JargonManager.ExceptionToString(ex.InnerException));
                }
                string errorMessage = $"A failure occurred in GetAutoCompleteOptions.  " +
                                      $"This may be due to a filter error in the query: dataSourceName={dataSourceName} filter=`{filter}` appliedFilter=`{appliedFilter}` displayColumn={displayColumn} indexName={indexName}";
                // Guid.Empty is logged when calc or its form is missing.
                var formId = Guid.Empty;

                //This DataSourceManager is a used by multiple forms in calculations.
                if (calc != null && calc.Form != null)
                {
                    formId = calc.Form.Id;
                }
                Logger.LogFormError(formId, errorMessage, ExceptionMessage.ToString());
                // Every other exception type falls through to the empty list below.
                if (ex is DataSourceException)
                {
                    throw;
                }
            }
            return new List<string>();
        }

        public virtual async Task<string> GetAppliedFilter(string filter, CalculationRunner calc, CachedDataSource cachedDataSource)
        {
            // An empty or null filter applies no filtering; otherwise the calculation runner
            // builds the SQL filter from the source's indexes, also passing whether the source is
            // remote.
            return !string.IsNullOrEmpty(filter) ? await calc.GetSqlFilter(filter, cachedDataSource.Indexes, !cachedDataSource.IsLocal) : "";
        }

        /// <summary>
        /// Returns the value of a specific column within a row of a datasource
        /// </summary>
        /// <returns>The <paramref name="colName"/> value in the <paramref name="dataSourceName"/> where the mobile index = <paramref name="key"/>. Empty string if an error occurs</returns>
        public async Task<string> GetDataSourceValue(string dataSourceName, string key, string colName)
        {
            try
            {
                var cachedDataSource = GetCachedDataSource(dataSourceName);
                if (cachedDataSource != null)
                {
                    // A row is fetched only when the key is non-empty and not already cached; an
                    // empty key skips both the fetch and the lookup and ends with an empty string.
                    if (!cachedDataSource.HasRowValue(key) && !string.IsNullOrEmpty(key))
                    {
                        DataSourceRow row;
                        if (cachedDataSource.IsLocal)
                        {
                            row = GetDataSourceRowFromDatabase(key, cachedDataSource.Name);
                        }
                        else
                        {
                            row = await GetDataSourceRowFromWebService(cachedDataSource.Name, key);
                        }
                        // A missing row is not cached, so the next call for the same key queries
                        // again.
                        if (row == null)
                        {
                            return "";
                        }
                        cachedDataSource.SetCachedRow(row);
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        return cachedDataSource.GetRowValue(key, colName);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as an empty string, which callers cannot tell
                // apart from an empty column value.
                Logger.LogException(e);
            }
            return "";
        }


        /// <summary>
        /// Removes a DataSource from cache
        /// </summary>
        public void RemoveFromCache(string dataSourceName)
        {
            if (!string.IsNullOrEmpty(dataSourceName))
            {
                if (CachedDataSources.ContainsKey(dataSourceName))
                {
                    CachedDataSource ds;
                    // TryRemove tolerates the entry disappearing between the ContainsKey check and
                    // the removal.
                    CachedDataSources.TryRemove(dataSourceName, out ds);
                }
            }
        }

        /// <summary>
        /// Clears the cache clean
        /// </summary>
        public void ClearCache()
        {
            CachedDataSources.Clear();
        }

        public CachedDataSource CacheDataSource(DataSource dataSource)
        {
            var cachedDataSource = new CachedDataSource(dataSource, _cacheTimeToLive);
            // The indexer replaces any existing entry under the same name with a fresh object.
            CachedDataSources[dataSource.Name] = cachedDataSource;
            return cachedDataSource;
        }

        /// <summary>
        /// Check-then-add is not atomic: two threads missing at once may both load from the
        /// database, and the later CacheDataSource call wins. Unknown names are not cached, so each
        /// lookup retries the database.
        /// </summary>
        private CachedDataSource GetCachedDataSource(string dataSourceName)
        {
            if (!CachedDataSources.ContainsKey(dataSourceName))
            {
                var ds = GetDataSourceByNameFromDatabase(dataSourceName);
                if (ds == null)
                {
                    return null;
                }
                CacheDataSource(ds);

            }
            return CachedDataSources[dataSourceName];
        }

        private async Task<DataSourceRow> GetDataSourceRowFromWebService(string name, string key)
        {
            var value = await GetDataSourceRowValueFromWebService(name, key);
            if (value == null)
            {
                return null;
            }
            // The web service yields only one value per key, so the row carries just the key and
            // that value.
            return new DataSourceRow() { KeyColumn = key, Value = value.ToString() };
        }

        /// <summary>
        /// These virtual wrappers are the only places the manager reaches the Database or
        /// WebService services, so a subclass can replace all data access by overriding them.
        /// </summary>
        public virtual async Task<List<string>> GetDataSourceAutoCompleteOptionsFromWebService(string dataSourceId, string indexName, string searchTerm, string filter, string selectList, int? limit)
        {
            var result =
                await
                    Services.Get<WebService>()
                        .GetDataSourceAutoCompleteOptions(dataSourceId, indexName, searchTerm, filter, selectList, limit);

            return result;
        }        

        public virtual async Task<string> GetDataSourceRowValueFromWebService(string name, string key)
        {
            var result = await Services.Get<WebService>().GetDataSourceValue(name, key);

            // Any non-success status is treated like a missing row.
            if (result.ReturnStatus != WSResult.Success)
            {
                return null;
            }
            return result.ExtraInformation;
        }

        public virtual DataSource GetDataSourceByNameFromDatabase(string dataSourceName)
        {
            return Services.Get<Database>().GetDataSourceByName(dataSourceName);
        }

        public virtual DataSourceRow GetDataSourceRowFromDatabase(string key, string dataSourceName)
        {
            return Services.Get<Database>().GetDataSourceRow(key, dataSourceName);
        }

        public virtual List<string> GetDataSourceRowKeysFromDatabase(string text, string dataSourceName, string appliedFilter, string indexName, int top)
        {
            return Services.Get<Database>().GetDataSourceRowKeys(text, dataSourceName, appliedFilter, indexName, top);
        }
    }
}
