/*
 * Keeps the app's local data in one sqlite-net connection. The constructor opens or creates the
 * database file and makes a table for each type in the static tables list, and every later call
 * uses that same connection, mostly inside lock (this). Generic helpers build SQL from a type's
 * mapped table name, and the regions add typed reads and writes for employees, groups, settings,
 * data sources, tags, files, forms, migrated objects, queued messages, form actions, templates,
 * item collections and recent items. A non-null RevisionId marks a row as changed locally and not
 * yet synced. Many reads skip soft-deleted rows (Deleted = 1), while the cleanup methods remove
 * rows for good. Two static helpers store objects as JSON settings through the Database registered
 * in Services.
 */
using Client.Core.BusinessLayer;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Mobile.Common.Enums;
using Mobile.Common.Services;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using QueuedMessage = Client.Core.DataAccessLayer.QueuedMessage;

namespace Client.Core.DataLayer
{
    public sealed class Database : IDisposable
    {
        /// <summary>
        /// Built in the constructor over the same connection, so it exists only once the database
        /// has opened without error.
        /// </summary>
        public DatabaseNotificationMethods Notifications { get; private set; }

        /// <summary>
        /// Passes the SQL straight to sqlite-net and maps each result column onto a property of T
        /// by name; columns missing from the SELECT stay at their defaults.
        /// </summary>
        public IEnumerable<T> Query<T>(string sql)
            where T : class, new()
        {
            lock (this)
            {
                return db.Query<T>(sql);
            }
        }

        /// <summary>
        /// Same as the plain overload, but each ? in sql is bound to the next value in parameters,
        /// in order.
        /// </summary>
        public IEnumerable<T> Query<T>(string sql, params object[] parameters)
            where T : class, new()
        {
            lock (this)
            {
                return db.Query<T>(sql, parameters);
            }
        }

        /// <summary>
        /// Returns the number of rows the statement changed, as reported by sqlite-net.
        /// </summary>
        public int Execute(string sql)
        {
            lock (this)
            {
                return db.Execute(sql);
            }
        }

        /// <summary>
        /// Binds parameters to the ? placeholders in order, then returns the changed-row count.
        /// </summary>
        public int Execute(string sql, params object[] parameters)
        {
            lock (this)
            {
                return db.Execute(sql, parameters);
            }
        }

        /// <summary>
        /// Inserts the data provided. Will overwrite the data associated with the primary key if it already exists.
        /// </summary>
        public int InsertOrReplace<T>(T data) where T : class,new()
        {
            // Serialised on this instance, like nearly every other call, so that two threads
            // cannot interleave statements on the connection.
            lock (this)
            {
                return db.InsertOrReplace(data);
            }
        }

        public int BulkInsert<T>(IEnumerable<T> data)
        {
            // The true argument makes InsertAll run the whole batch in one transaction, so the
            // rows are inserted together rather than as one commit per row.
            lock (this)
            {
                return db.InsertAll(data, true);
            }
        }

        /// <summary>
        /// The single open connection that every method in this class uses. It is set in the
        /// constructor and closed in Dispose.
        /// </summary>
        private SQLiteConnection db;

        /// <summary>
        /// query is a raw SQL condition placed after WHERE, for example "Key = 'x'". Unlike
        /// GetListByQuery, this does not skip soft-deleted rows. It returns the first match, or
        /// null when nothing matches.
        /// </summary>
        public T GetByQuery<T>(string query) where T : class, new()
        {
            lock (this)
            {
                var tableName = db.GetMapping<T>().TableName;
                return db.Query<T>("SELECT * FROM " + tableName + " WHERE " + query + " limit 1").FirstOrDefault();
            }
        }
        /// <summary>
        /// Prepends a filter that drops soft-deleted rows. For example,
        /// GetListByQuery&lt;Form&gt;("RevisionId IS NOT NULL") returns only forms that are both
        /// changed locally and not deleted.
        /// </summary>
        public List<T> GetListByQuery<T>(string query) where T : class, new()
        {
            lock (this)
            {
                var tableName = db.GetMapping<T>().TableName;
                return db.Query<T>("SELECT * FROM " + tableName + " WHERE (Deleted IS NULL OR Deleted = 0) AND " + query);
            }
        }
        /// <summary>
        /// Only Id is selected, so every other property of the returned objects keeps its default
        /// value.
        /// </summary>
        public List<T> GetIdListByQuery<T>(string query) where T : class, new()
        {
            lock (this)
            {
                var tableName = db.GetMapping<T>().TableName;
                return db.Query<T>("SELECT Id FROM " + tableName + " WHERE (Deleted IS NULL OR Deleted = 0) AND " + query);
            }
        }

        /// <summary>
        /// Like the Id-only overload, but the caller picks the column list. Only the columns named
        /// in selectList are filled on the results.
        /// </summary>
        public List<T> GetIdListByQuery<T>(string selectList, string query) where T : class, new()
        {
            lock (this)
            {
                var tableName = db.GetMapping<T>().TableName;
                return db.Query<T>("SELECT " + selectList + " FROM " + tableName + " WHERE (Deleted IS NULL OR Deleted = 0) AND " + query);
            }
        }

        /// <summary>
        /// Uses the primary-key SELECT that sqlite-net builds for T, binding key to it. Returns
        /// null when no row has that key.
        /// </summary>
        private T GetByPrimaryKey<T>(string key) where T : class, new()
        {
            lock (this)
            {
                return db.Query<T>(db.GetMapping<T>().GetByPrimaryKeySql, key).FirstOrDefault();
            }
        }

        /// <summary>
        /// Each item is written with its own InsertOrReplace and without a transaction, so a
        /// failure partway leaves the earlier items written.
        /// </summary>
        private void InsertOrUpdateById<T>(IEnumerable<T> items) where T : class, TableItemWithId<T>, new()
        {
            lock (this)
            {
                foreach (var itm in items)
                {
                   
                        db.InsertOrReplace(itm);
                    
                }
            }
        }

        /// <summary>
        /// Hard delete by primary key. Unlike Delete&lt;T&gt;, nothing is left behind for sync to
        /// notice.
        /// </summary>
        private void RemoveByPrimaryKey<T>(string key)
        {
            lock (this)
            {
                db.Delete<T>(key);
            }
        }

        /// <summary>
        /// Removes the Form row outright rather than flagging it as deleted.
        /// </summary>
        public void RemoveOfflineTransferredForm(string key)
        {
            lock (this)
            {
                db.Delete<Form>(key);
            }
        }

        /// <summary>
        /// The lock taken by RemoveByPrimaryKey is the same monitor held here, and C# locks are
        /// re-entrant, so this nested call does not block.
        /// </summary>
        private void RemoveById<T>(IEnumerable<string> keys)
        {
            lock (this)
            {
                foreach (var key in keys)
                    RemoveByPrimaryKey<T>(key);
            }
        }

        /// <summary>
        /// Soft delete. The row is kept with Deleted = 1, a new RevisionId (which makes it count as
        /// unsynced) and Operation = 2. Returns true only when exactly one row changed, so an
        /// unknown id gives false.
        /// </summary>
        public bool Delete<T>(string id)
        {
            var tableName = db.GetMapping<T>().TableName;
            string query = "UPDATE " + tableName + " SET Deleted = 1, RevisionId = '" + Guid.NewGuid().ToString() + "', Operation = 2 WHERE " + "Id = ?";
            lock (this)
            {
                return db.Execute(query, id) == 1;
            }
        }

        /// <summary>
        /// Flags the row by setting UpdateRequired = 1. For templates,
        /// GetTemplatesThatNeedDownloading selects on this flag. Returns rows changed, or 0 after
        /// logging any error.
        /// </summary>
        public int SetUpdateRequired<T>(string Id)
        {
            lock (this)
            {
                try
                {
                    var tableName = db.GetMapping<T>().TableName;
                    string q = $"update {tableName} set UpdateRequired = 1 where Id = ?;";
                    return db.CreateCommand(q, Id).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            return 0;
        }

        /// <summary>
        /// Sets Deleted = 1 but leaves RevisionId alone, unlike Delete&lt;T&gt;, so the row is not
        /// counted as an unsynced change. Errors are logged and return 0.
        /// </summary>
        public int DeleteQuietly<T>(string Id)
        {
            lock (this)
            {
                try
                {
                    var tableName = db.GetMapping<T>().TableName;
                    string q = $"update {tableName} set Deleted = 1 where Id = ?;";
                    return db.CreateCommand(q, Id).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            return 0;
        }

        /// <summary>
        /// Physical delete by Id. Errors are logged and reported as 0 rows, not thrown.
        /// </summary>
        public int PermanentDeleteQuietly<T>(string Id)
        {
            lock (this)
            {
                try
                {
                    var tableName = db.GetMapping<T>().TableName;
                    string q = $"delete from {tableName} where Id = ?;";
                    return db.CreateCommand(q, Id).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            return 0;
        }

        /// <summary>
        /// Deletes all rows in a table which aren't in the list of ids provided. Used to clean up unsynced templates, etc.
        /// </summary>
        /// <returns>The number of rows deleted.</returns>
        /// <param name="goodGuidList">A comma separated string of ids to keep.</param>
        public int Cleanup<T>(string goodGuidList)
        {
            // goodGuidList goes into the IN list exactly as given, so the ids must already be
            // quoted SQL literals, for example 'a','b'. Every row whose Id is not listed is
            // removed, whether or not it has local edits.
            var tableName = db.GetMapping<T>().TableName;
            var query = $"DELETE FROM [{tableName}] where Id NOT IN ({goodGuidList});";
            return doDelete(query);
        }

        /// <summary>
        /// Deletes all rows in a table where Deleted = 1
        /// </summary>
        /// <returns>The number of rows deleted.</returns>        
        public int CleanupDeletedItems<T>()
        {
            // Removes every soft-deleted row, including rows deleted by Delete<T> whose RevisionId
            // still marks the deletion as unsynced.
            var tableName = db.GetMapping<T>().TableName;
            var query = $"DELETE FROM [{tableName}] where Deleted = 1";
            return doDelete(query);
        }

        /// <summary>
        /// Deletes all unedited rows in a table which aren't in the list of ids provided. Used to clean up unsynced templates, etc.
        /// </summary>
        /// <returns>The number of rows deleted.</returns>
        /// <param name="goodGuidList">A comma separated string of ids to keep.</param>
        public int CleanupUnedited<T>(string goodGuidList)
        {
            // The RevisionId IS NULL condition keeps any row that has unsynced local changes, even
            // when its Id is missing from goodGuidList.
            var tableName = db.GetMapping<T>().TableName;
            var query = $"DELETE FROM [{tableName}] where Id NOT IN ({goodGuidList}) AND RevisionId IS NULL;";
            return doDelete(query);
        }

        /// <summary>
        /// Deletes all unedited rows in a table where Deleted = 1
        /// </summary>
        /// <returns>The number of rows deleted.</returns>
        public int CleanupUneditedDeletedItems<T>()
        {
            // Removes only soft-deleted rows without a RevisionId. Deletions made by Delete<T>,
            // which set a RevisionId, survive until they are synced.
            var tableName = db.GetMapping<T>().TableName;
            var query = $"DELETE FROM [{tableName}] where Deleted = 1 AND RevisionId IS NULL;";
            return doDelete(query);
        }

        public int CleanupDataSourceRows(string goodDataSourcesList)
        {
            // Keeps only rows whose DataSourceId appears in goodDataSourcesList. Like Cleanup, the
            // list must be pre-quoted SQL literals.
            var tableName = db.GetMapping<DataSourceRow>().TableName;
            var query = $"DELETE FROM [{tableName}] where DataSourceId NOT IN ({goodDataSourcesList});";
            return doDelete(query);
        }




        /// <summary>
        /// Shared by the cleanup methods. Any SQLite error is logged and turned into a 0 return, so
        /// callers cannot tell a failure from "nothing to delete".
        /// </summary>
        private int doDelete(string query)
        {
            lock (this)
            {
                try
                {
                    return db.CreateCommand(query).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
            return 0;
        }

        /// <summary>
        /// Goes through GetListByQuery, so rows that are both soft-deleted and carry a RevisionId
        /// are not counted here.
        /// </summary>
        private bool UnsyncedEmployeesExist()
        {
            return GetListByQuery<Employee>("RevisionId IS NOT NULL").Any();
        }

        private bool UnsyncedFilesExist()
        {
            return GetListByQuery<File>("RevisionId IS NOT NULL").Any();
        }

        private bool UnsyncedFormsExist()
        {
            return GetListByQuery<Form>("RevisionId IS NOT NULL").Any();
        }

        private bool UnsyncedFormTagsExist()
        {
            return GetListByQuery<FormTag>("RevisionId IS NOT NULL").Any();
        }

        private bool UnsyncedTagsExist()
        {
            return GetListByQuery<Tag>("RevisionId IS NOT NULL").Any();
        }

        public bool UnsynchedDataExists()
        {
            // The || stops at the first table with unsynced rows, so the later tables are only
            // queried when the earlier ones have none.
            return UnsyncedEmployeesExist() || UnsyncedFilesExist() || UnsyncedFormsExist() || UnsyncedFormTagsExist() || UnsyncedTagsExist();
        }

        public bool HasData
        {
            get { return tables.Count >= 0; }
        }

        /// <summary>
        /// This one list drives both table creation in the constructor and the wipe in
        /// ClearDatabase, so a new table type must be added here to get either.
        /// </summary>
        private static List<Type> tables = new List<Type>()
        {
            typeof(DataSource),
            typeof(DataSourceRow),
            typeof(Employee),
            typeof(File),
            typeof(FileManagementFile),
            typeof(Folder),
            typeof(Form),
            typeof(FormTag),
            typeof(Group),
            typeof(ItemCollection),
            typeof(JargonException),
            typeof(MigratedObject),
            typeof(Notification),
            typeof(Permission),
            typeof(QueuedMessage),
            typeof(QueuedFormAction),
            typeof(RecentItem),
            typeof(Setting),
            typeof(Tag),
            typeof(Template),
            typeof(TemplateVersion)
        };

        /// <summary>
        /// Deletes by the CLR type name (tbl.Name), not by the mapped table name. Returns the sum
        /// of deleted rows; a table whose delete fails is logged and adds 0.
        /// </summary>
        public int ClearDatabase()
        {
            var total = 0;
            foreach (var tbl in tables)
            {
                total += doDelete($"DELETE FROM [{tbl.Name}];");
            }
            return total;
        }

        /// <summary>
        /// Construction does all the setup. If it fails, the error is logged and rethrown, so no
        /// half-built Database is returned.
        /// </summary>
        public Database(string databasePath)
        {
            try
            {
                lock (this)
                {
                    // Create makes the file if it is missing, and FullMutex asks SQLite to
                    // serialise use of the connection across threads. storeDateTimeAsTicks stores
                    // DateTime values as tick counts.
                    db = new SQLiteConnection(
                        databasePath,
                        SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
                        storeDateTimeAsTicks: true
                    );

                    foreach (var tbl in tables)
                    {
                        // sqlite-net creates any table that does not exist yet, which is why this
                        // runs on every open.
                        db.CreateTable(tbl);
                    }

                    // Notifications share this connection, so they must not be used after Dispose.
                    Notifications = new DatabaseNotificationMethods(db);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Error creating new sqlite database", ex);

                throw;
            }
        }

        /// <summary>
        /// Closes and disposes the connection under the lock, then forces a garbage collection. The
        /// instance cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                db.Close();
                db.Dispose();
                GC.Collect();
            }
        }

        //
        // Members
        //
        #region "Member Methods"

        public IEnumerable<Entity> GetAllEntities(string search, int limit)
        {
            // Groups fill the result first and employees get the remaining slots. With limit 10
            // and 3 matching groups, employees are queried with LIMIT 7. If the groups use the
            // whole limit, LIMIT 0 returns no employees.
            lock (this)
            {
                // Groups match by name prefix (search + "%"), blank names are skipped, and limit
                // is written straight into the SQL.
                var groupsQuery = $"SELECT * FROM [{db.GetMapping<Group>().TableName}] WHERE Name LIKE ? AND Name <> '' AND (Deleted IS NULL OR Deleted = 0) " + $"ORDER BY Name LIMIT {limit}";
                var groups = db.Query<Group>(groupsQuery, search + "%").Cast<Entity>();
                limit -= groups.Count();
                // An employee matches when "FirstName LastName" contains search anywhere, or when
                // Username starts with it. Only rows whose Deleted is NULL count.
                var result = db.Query<Employee>("SELECT * FROM " + db.GetMapping<Employee>().TableName + " WHERE " + "(FirstName || ' ' || LastName LIKE ? OR Username LIKE ?) AND Deleted is null ORDER By " + "LastName,FirstName LIMIT " + limit, "%" + search + "%", search + "%").Cast<Entity>();
                return groups.Concat(result);
            }
        }

        public Employee GetEmployeeByUsername(string username)
        {
            lock (this)
            {
                // Exact username match. Returns the first row, or null when there is none.
                return db.Query<Employee>("SELECT * FROM " + db.GetMapping<Employee>().TableName + " WHERE Username = ?", username).FirstOrDefault();
            }
        }

        public Employee GetEmployeeById(string Id)
        {
            return GetByPrimaryKey<Employee>(Id);
        }

        public IEnumerable<Employee> GetEmployees(IEnumerable<string> ids)
        {
            // Builds a quoted IN list with apostrophes doubled. The ids a and O'Brien become
            // 'a','O''Brien'.
            var sb = new StringBuilder();
            foreach (var id in ids)
            {
                if (sb.Length > 0)
                    sb.Append(",");

                sb.Append("'").Append(id?.Replace("'", "''")).Append("'");
            }

            // With no ids the list would be empty, so a single '' is put in to keep the SQL valid.
            if (sb.Length == 0)
                sb.Append("''");

            var query = $"SELECT * FROM Employee WHERE Id IN ({sb})";
            lock (this)
            {
                return db.Query<Employee>(query);
            }
        }

        public void BulkInsertEmployees(IEnumerable<Employee> employees)
        {
            lock (this)
            {
                // The true argument wraps the whole batch in one transaction.
                db.InsertAll(employees, true);
            }
        }

        public void InsertOrUpdateEmployee(Employee e)
        {
            // Any value in Deleted, true or false, removes the local row for good. Only a null
            // Deleted stores the employee.
            if (e.Deleted.HasValue)
            {
                RemoveByPrimaryKey<Employee>(e.Id);
            }
            else
            {
                lock (this)
                {
                    db.InsertOrReplace(e);
                }
            }
        }

        #endregion

        //
        // Groups
        //
        #region "Group Methods"

        public IEnumerable<Group> GetGroups(IEnumerable<string> ids)
        {
            lock (this)
            {
                // Reads the whole Group table and filters by id in memory rather than in SQL.
                return db.Table<Group>().AsEnumerable().Where(x => ids.Contains(x.Id));
            }
        }

        public void BulkInsertGroups(IEnumerable<Group> groups)
        {
            lock (this)
            {
                db.InsertAll(groups, true);
            }
        }

        public void InsertOrUpdateGroup(Group g)
        {
            // As with employees, a non-null Deleted removes the row instead of storing it.
            if (g.Deleted.HasValue)
            {
                RemoveByPrimaryKey<Group>(g.Id);
            }
            else
            {
                lock (this)
                {
                    db.InsertOrReplace(g);
                }
            }
        }

        #endregion

        //
        // Settings
        //
        #region "Settings Methods"

        public string GetSettingByKey(string key)
        {
            lock (this)
            {
                // Returns the Value of the setting whose Key equals key, or null when there is
                // none.
                return db.Table<Setting>().Where(x => x.Key == key).FirstOrDefault()?.Value;
            }
        }

        public void SetSetting(string key, string value)
        {
            lock (this)
            {
                // Key is treated as the row's identity: an existing setting with that key is
                // replaced by the new value.
                db.InsertOrReplace(new Setting() { Key = key, Value = value });
            }
        }

        public void SetSettings(IDictionary<string, string> settings)
        {
            lock (this)
            {
                // All settings are written in one transaction; if any write throws,
                // RunInTransaction rolls the whole batch back.
                db.RunInTransaction(() =>
                {
                    foreach (var setting in settings)
                        db.InsertOrReplace(new Setting() { Key = setting.Key, Value = setting.Value });
                });
            }
        }

        public void BulkInsertSettings(IEnumerable<Setting> settings)
        {
            lock (this)
            {
                db.InsertAll(settings, true);
            }
        }

        public IDictionary<string, string> GetSettings()
        {
            lock (this)
            {
                // Blank keys are dropped, and keys that differ only in case are merged, with the
                // later row winning. Rows "Theme"="dark" then "theme"="light" give one entry,
                // "theme" → "light". Lookups ignore case.
                return db.Table<Setting>().ToList().Where(setting => setting != null && !string.IsNullOrWhiteSpace(setting.Key)).Select(setting => new KeyValuePair<string, string>(setting.Key, setting.Value)).GroupBy(setting => setting.Key.ToLower()).ToDictionary(settings => settings.LastOrDefault().Key, settings => settings.LastOrDefault().Value, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        public IDictionary<string, bool> GetPermissions()
        {
            lock (this)
            {
                // Same merge rules as GetSettings, applied to permission flags. Blank keys are
                // dropped and the later row wins among keys that differ only in case.
                return db.Table<Permission>().ToList().Where(perm => perm != null && !string.IsNullOrWhiteSpace(perm.Key)).Select(perm => new KeyValuePair<string, bool>(perm.Key, perm.Value)).GroupBy(perm => perm.Key.ToLower()).ToDictionary(perms => perms.LastOrDefault().Key, perms => perms.LastOrDefault().Value, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        public void ClearSettings()
        {
            lock (this)
            {
                // Removes every setting row. Values read later through ReadSerializedObject will
                // then come back as default.
                db.DeleteAll<Setting>();
            }
        }

        #endregion

        //
        // DataSource
        //
        #region "DataSource Methods"

        public DataSource GetDataSourceById(string id)
        {
            // Primary-key lookup. This does not skip soft-deleted data sources.
            return GetByPrimaryKey<DataSource>(id);
        }

        public DataSource GetDataSourceByName(string name)
        {
            lock (this)
            {
                var dataSourceTableName = db.GetMapping<DataSource>().TableName;
                // Unlike GetDataSourceById, this skips soft-deleted data sources.
                var query = "SELECT * FROM " + dataSourceTableName + " WHERE Name = ? AND (Deleted IS NULL OR Deleted = 0)";

                return db.Query<DataSource>(query, name).FirstOrDefault();
            }
        }

        public List<DataSource> GetDataSourceListByQuery(string query)
        {
            lock (this)
            {
                var tableName = db.GetMapping<DataSource>().TableName;
                // query is a raw SQL condition appended after the filter on deleted rows.
                return db.Query<DataSource>("SELECT * FROM " + tableName + " WHERE (Deleted IS NULL OR Deleted = 0) AND " + query);
            }
        }

        public void BulkInsertDataSources(IEnumerable<DataSource> dataSources)
        {
            lock (this)
            {
                db.InsertAll(dataSources, true);
            }
        }

        public void BulkInsertDataSourceRows(IEnumerable<DataSourceRow> dataSourceRows)
        {
            lock (this)
            {
                db.InsertAll(dataSourceRows, true);
            }
        }

        public void InsertOrUpdateDataSource(DataSource datasource)
        {
            lock (this)
            {
                db.InsertOrReplace(datasource);
            }
        }

        public void InsertOrUpdateDataSourceRow(DataSourceRow datasourceRow)
        {
            lock (this)
            {
                db.InsertOrReplace(datasourceRow);
            }
        }


        /// <summary>
        /// Hard-deletes every row belonging to one data source. Errors are logged and return 0.
        /// </summary>
        public int ClearDataSourceRows(string dataSourceId)
        {
            lock (this)
            {
                try
                {
                    var tableName = db.GetMapping<DataSourceRow>().TableName;
                    string q = $"DELETE FROM {tableName} WHERE DataSourceId = ?;";
                    return db.CreateCommand(q, dataSourceId).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }


            return 0;
        }

        /// <summary>
        /// Returns the data source row keys based on searching/filtering the specified index name.
        /// </summary>
        /// <param name="text">Text to search, case insensitive, anywhere in text.</param>
        /// <param name="dataSourceName">Name of data source.</param>
        /// <param name="appliedFilter">Filter condition to apply.</param>
        /// <param name="indexName">Index name (table in data source).</param>
        /// <param name="top">Top number of rows.</param>
        /// <returns>The data source row keys based on searching/filtering the specified index name.</returns>
        public List<string> GetDataSourceRowKeys(string text, string dataSourceName, string appliedFilter, string indexName, int top)
        {
            // An empty filter becomes the always-true "1 = 1", so the "and" placed after ds.Name =
            // ? still forms valid SQL.
            if (string.IsNullOrEmpty(appliedFilter))
                appliedFilter = "1 = 1";

            if (string.IsNullOrEmpty(dataSourceName))
                throw new ArgumentException($"{nameof(dataSourceName)} is null or empty");

            if (string.IsNullOrEmpty(indexName))
                throw new ArgumentException($"{nameof(indexName)} is null or empty");

            // top becomes the LIMIT, so only positive values are accepted.
            if (top <= 0)
                throw new ArgumentOutOfRangeException(nameof(top));

            var dataSourceService = Services.Get<IDataSourceService>();
            var useNewDataSourceSolution = dataSourceService.UseNewDataSourceSync();
            // When the data source service reports the new sync, the lookup goes to that service
            // and the local tables are not read.
            if (useNewDataSourceSolution)
            {
                return dataSourceService
                    .GetRowKeys(dataSourceName, indexName, text, appliedFilter, top)
                    .ToList();
            }

            var dataSourceTableName = GetDataSourceTableName();
            var dataSourceRowTableName = GetDataSourceRowTableName();

            var sb = new StringBuilder();
            // indexName is written into the SQL as a column of the row table, so it must name a
            // real column. appliedFilter is inserted as raw SQL.
            sb.Append("SELECT DISTINCT dsr.").Append(indexName);
            sb.Append(", dsr.DataSourceId FROM ").Append(dataSourceRowTableName);
            sb.Append(" dsr INNER JOIN ").Append(dataSourceTableName);
            sb.Append(" ds ON ds.Id = dsr.DataSourceId ");
            sb.Append(" WHERE (ds.Deleted IS NULL OR ds.Deleted = 0) AND (dsr.Deleted IS NULL OR dsr.Deleted = 0) AND ");
            sb.Append("ds.Name = ? and ").Append(appliedFilter).Append(" and dsr.").Append(indexName);
            sb.Append(" LIKE ?");
            // Matches text anywhere in the column, sorts case-insensitively and keeps top rows.
            // Text "ab" with top 5 binds '%ab%' and appends "limit 5".
            sb.Append(" ORDER BY dsr.").Append(indexName).Append(" COLLATE NOCASE ASC");
            sb.Append(" limit ").Append(top);

            var query = sb.ToString();
            lock (this)
            {
                try
                {
                    var rows = db.Query<DataSourceRow>(query, dataSourceName, "%" + text + "%").ToList();
                    // Only the index column and DataSourceId were selected, so each row is reduced
                    // to its display value for that column.
                    return rows.Select(x => x.GetDisplayValue(indexName)).ToList();
                }
                catch (Exception ex)
                {
                    // The wrapper exception carries the full SQL and the bound values so that a
                    // bad indexName or filter can be traced.
                    throw new InvalidOperationException($"Query failed.  Query='{query}' dataSourceName='{dataSourceName}' text='{text}'", ex);
                }
            }
        }

        public DataSourceRow GetDataSourceRow(string keyValue, string dataSourceName)
        {
            if (string.IsNullOrEmpty(dataSourceName))
                throw new ArgumentException($"{nameof(dataSourceName)} is null or empty");

            var dataSourceService = Services.Get<IDataSourceService>();
            var useNewDataSourceSolution = dataSourceService.UseNewDataSourceSync();
            // Uses the same switch as GetDataSourceRowKeys and turns the service's row back into
            // the legacy DataSourceRow type.
            if (useNewDataSourceSolution)
                return dataSourceService
                    .GetRowByKeyValue(dataSourceName, keyValue)
                    .ToLegacyDataSourceRow();

            var dataSourceTableName = GetDataSourceTableName();
            var dataSourceRowTableName = GetDataSourceRowTableName();

            var sb = new StringBuilder();
            sb.Append("SELECT dsr.* FROM ");
            sb.Append(dataSourceRowTableName);
            sb.Append(" dsr INNER JOIN ");
            sb.Append(dataSourceTableName);
            sb.Append(" ds ON ds.Id = dsr.DataSourceId ");
            sb.Append(" WHERE (ds.Deleted IS NULL OR ds.Deleted = 0) AND (dsr.Deleted IS NULL OR dsr.Deleted = 0) AND ");
            // Looks the row up by KeyColumn within the named, non-deleted data source. Returns the
            // first match, or null.
            sb.Append("ds.Name = ? and dsr.KeyColumn = ?");
            sb.Append(" limit 1");

            var query = sb.ToString();
            lock (this)
            {
                try
                {
                    return db.Query<DataSourceRow>(query, dataSourceName, keyValue).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Query failed.  Query='{query}' dataSourceName='{dataSourceName}' key='{keyValue}'", ex);
                }
            }
        }

        /// <summary>
        /// Guard used before building the raw join SQL. It throws instead of letting a missing
        /// mapping or table name produce broken SQL.
        /// </summary>
        private string GetDataSourceRowTableName()
        {
            if (ReferenceEquals(db, null))
                throw new ArgumentNullException(nameof(db));

            if (ReferenceEquals(db.GetMapping<DataSourceRow>(), null))
                throw new ArgumentNullException($"{nameof(db)}.{nameof(SQLiteConnection.GetMapping)}<{nameof(DataSourceRow)}>()");

            var dataSourceRowTableName = db.GetMapping<DataSourceRow>().TableName;
            if (ReferenceEquals(dataSourceRowTableName, null))
                throw new ArgumentException($"{nameof(dataSourceRowTableName)} is null or empty");
            return dataSourceRowTableName;
        }

        /// <summary>
        /// Same guards as for the row table, but this one also rejects an empty table name.
        /// </summary>
        private string GetDataSourceTableName()
        {
            if (ReferenceEquals(db, null))
                throw new ArgumentNullException(nameof(db));

            if (ReferenceEquals(db.GetMapping<DataSource>(), null))
                throw new ArgumentNullException($"{nameof(db)}.{nameof(SQLiteConnection.GetMapping)}<{nameof(DataSource)}>()");

            var dataSourceTableName = db.GetMapping<DataSource>().TableName;
            if (string.IsNullOrEmpty(dataSourceTableName))  
                throw new ArgumentException($"{nameof(dataSourceTableName)} is null or empty");
            return dataSourceTableName;
        }

        #endregion

        //
        // JargonExceptions
        //

        #region "Jargon Methods"

        public void InsertOrUpdateJargonException(JargonException je)
        {
            // A deleted exception is removed from the table outright, so only live entries are
            // ever stored.
            if (je.Deleted)
            {
                RemoveByPrimaryKey<JargonException>(je.Id);
            }
            else
            {
                lock (this)
                {
                    db.InsertOrReplace(je);
                }
            }
        }

        public JargonException GetJargonExceptionByKey(string key)
        {
            // Apostrophes in key are doubled before it goes into the SQL, so a key such as O'Neil
            // stays one literal.
            return GetByQuery<JargonException>("Key = '" + key?.Replace("'", "''") + "'");
        }

        public void BulkInsertJargonExceptions(IEnumerable<JargonException> exceptions)
        {
            lock (this)
            {
                db.InsertAll(exceptions, true);
            }
        }

        #endregion

        //
        // Tags
        //
        #region "Tag Methods"

        public Tag GetTagById(string Id)
        {
            return GetByPrimaryKey<Tag>(Id);
        }

        /// <summary>
        /// Case-insensitive substring search returning distinct names. searchString must not be
        /// null, and top becomes the LIMIT.
        /// </summary>
        public List<string> SearchTagsByName(string searchString, int top)
        {
            lock (this)
            {
                return db.Query<Tag>("SELECT DISTINCT Name FROM " + db.GetMapping<Tag>().TableName + " WHERE LOWER(Name) LIKE '%" + searchString.Replace("'", "''").ToLower() + "%' " + "ORDER BY LOWER(Name) limit " + top).Select(x => x.Name).ToList();
            }
        }

        public bool TagExists(string name)
        {
            lock (this)
            {
                // Compares lower-cased names. Soft-deleted tags count too, since Deleted is not
                // checked.
                return db.Query<Tag>("SELECT Name FROM " + db.GetMapping<Tag>().TableName + " WHERE LOWER(Name) = ? limit 1", name.ToLower()).ToList().Count > 0;
            }
        }

        public IEnumerable<Tag> GetAllTags()
        {
            lock (this)
            {
                // Loads all tags and, in memory, keeps those whose Deleted is null or false.
                return db.Table<Tag>().AsEnumerable().Where(x => !x.Deleted.GetValueOrDefault());
            }
        }

        public void BulkInsertTags(IEnumerable<Tag> tags)
        {
            lock (this)
            {
                db.InsertAll(tags, true);
            }
        }

        public void InsertOrUpdateTag(Tag tag)
        {
            lock (this)
            {
                db.InsertOrReplace(tag);
            }
        }

        public void RemoveAllTags()
        {
            lock (this)
            {
                // Wipes the Tag table, including soft-deleted and unsynced rows.
                db.DeleteAll<Tag>();
            }
        }

        #endregion

        //
        // Files
        //
        #region "File Methods"

        public File SaveFile(string fileLocation, string formId, string templateId = null, Dictionary<string, string> metadata = null, string originalFileId = null, string fieldName = "", string fileId = null, bool isFileAttachment = false)
        {
            // New files are always stored as embedded images (type 0).
            var type = 0; //0=embedded image, 1=retained image, 2=file, 3=map image
            var attachmentId = Guid.NewGuid().ToString();
            // Metadata is kept as a JSON string, or "" when no metadata is given.
            var meta = metadata != null ? JsonConvert.SerializeObject(metadata) : "";
            // A fresh RevisionId marks the file as unsynced, which puts it in the embedded-image
            // upload queries. When fileId is null, a new GUID becomes the Id.
            var File = new File() { Id = fileId ?? Guid.NewGuid().ToString(), OriginalFileId = originalFileId, Metadata = meta, FileType = type, AttachmentId = attachmentId, FormId = formId, TemplateId = templateId, Location = fileLocation, RevisionId = Guid.NewGuid().ToString(), FieldName = fieldName, IsFileAttachment= isFileAttachment };
            // InsertFile uses a plain insert, so a fileId that is already in the table makes this
            // call fail.
            InsertFile(File);
            return File;
        }
        public string CreateAttachmentFile(FileModel model, DatabaseOperation operation, string filePath)
        {
            // Wraps the model as JSON, with the given operation and local path. The returned Id is
            // the model's Id as a string.
            var fileUnit = new FileManagementFile()
            {
                SerializedModel = JsonConvert.SerializeObject(model),
                FileType = (int)model.Type,
                Id = model.Id.ToString(),
                Operation = (int)operation,
                LocalPath = filePath
            };
            InsertOrUpdateFile(fileUnit);
            return fileUnit.Id;
        }
        public DatabaseOperation SyncDBFileAttachment(FileModel modelFromGateway)
        {
            // Builds a record holding only the gateway's model. It is compared with the local copy
            // before anything is written.
            var serializeAttachment = new FileManagementFile()
            {
                SerializedModel = JsonConvert.SerializeObject(modelFromGateway),
                FileType = (int)modelFromGateway.Type,
                Id = modelFromGateway.Id.ToString()
            };

            var localAttachment = GetFileManagementFile(serializeAttachment.Id);
            lock (this)
            {
                // When there is no local copy, the gateway record is stored as a new row and Add
                // is returned.
                if (localAttachment == null)
                {
                    db.InsertOrReplace(serializeAttachment, typeof(FileManagementFile));
                    return DatabaseOperation.Add;
                }
                else if (localAttachment != null && localAttachment.Operation == (int)DatabaseOperation.None)
                {
                    localAttachment.SerializedModel = serializeAttachment.SerializedModel;
                    db.InsertOrReplace(localAttachment, typeof(FileManagementFile));
                    return modelFromGateway.FormIds == null || modelFromGateway.FormIds?.Count == 0? DatabaseOperation.Delete: DatabaseOperation.Update;
                }
                else
                {
                    // The local copy has its own pending change, so the gateway version is dropped
                    // to keep it, and None is returned.
                    Logger.Log(LogLevel.Debug, "Merge Conflict while getting file attachments: fileId: " + serializeAttachment.Id);
                    return DatabaseOperation.None;
                }
            }
        }
        public void InsertOrUpdateFile(FileManagementFile file)
        {
            // Replaces any stored row with the same Id. Unlike most writers in this class, it does
            // not take lock (this).
            db.InsertOrReplace(file, typeof(FileManagementFile));
        }
        public string GetFileLocation(string id)
        {
            lock (this)
            {
                var tableName = db.GetMapping<File>().TableName;
                // Looks the file up by AttachmentId rather than by Id. Returns "" when nothing
                // matches.
                var list = db.Query<File>("SELECT Location FROM " + tableName + " WHERE AttachmentId = ?", id);
                return list.Count > 0 ? list.First().Location : "";
            }
        }

        public List<FileManagementFile> GetUnsyncedAttachments()
        {
            lock (this)
            {
                var tableName = db.GetMapping<FileManagementFile>().TableName;
                // A pending operation (anything other than 0) on a file with FileType 2.
                return db.Query<FileManagementFile>("SELECT * FROM " + tableName + " WHERE Operation != 0 AND FileType = 2");
            }
        }

        public List<FileManagementFile> GetUnsyncedRetainedImages()
        {
            lock (this)
            {
                var tableName = db.GetMapping<FileManagementFile>().TableName;
                // Same as GetUnsyncedAttachments, but for FileType 1 entries.
                return db.Query<FileManagementFile>("SELECT * FROM " + tableName + " WHERE Operation != 0 AND FileType = 1");
            }
        }

        /// <summary>
        /// Returns all UI attachments minus the unsynced deletes.
        /// </summary>
        /// <returns>all UI attachments minus the unsynced deletes</returns>
        public List<FileManagementFile> GetAttachmentListForUI()
        {
            lock (this)
            {
                var tableName = db.GetMapping<FileManagementFile>().TableName;
                // Operation 3 rows are left out, so files whose removal has not synced yet are
                // hidden from the UI.
                return db.Query<FileManagementFile>("SELECT * FROM " + tableName + " WHERE FileType IN (1,2) AND Operation != 3");
            }
        }

        public FileManagementFile GetFileManagementFile(string id)
        {
            lock (this)
            {
                var tableName = db.GetMapping<FileManagementFile>().TableName;
                // SingleOrDefault returns null when no row matches and throws if more than one
                // does.
                return db.Query<FileManagementFile>($"SELECT * FROM {tableName} WHERE Id=?", id).SingleOrDefault();
            }
        }        public List<File> GetEmbeddedImageFilesWaitingForUpload(string formid)
        {
            lock (this)
            {
                // files can be linked to form or formactions
                var safeFormId = formid?.Replace("'", "''");
                // A blank formid searches every form. Both variants want unsynced embedded images
                // (RevisionId set) that have no FileStorageUrl yet and are not file attachments.
                var query = string.IsNullOrWhiteSpace(formid) ? $"SELECT * FROM {db.GetMapping<File>().TableName} WHERE FileType=0 AND RevisionId IS NOT NULL AND FileStorageUrl IS NULL AND (IsFileAttachment IS NULL OR IsFileAttachment = 0)"
                    : $"SELECT * FROM {db.GetMapping<File>().TableName} WHERE FormId='{safeFormId}' AND FileType=0 AND RevisionId IS NOT NULL AND FileStorageUrl IS NULL AND (IsFileAttachment IS NULL OR IsFileAttachment = 0)";
                return db.Query<File>(query);
            }
        }

        public List<File> GetUnsyncedEmbeddedImageFiles(string formid)
        {
            lock (this)
            {
                // files can be linked to form or formactions
                var safeFormId = formid?.Replace("'", "''");
                // The mirror of the waiting-for-upload query: the same filters, but FileStorageUrl
                // must already be set.
                var query = string.IsNullOrWhiteSpace(formid) ? $"SELECT * FROM {db.GetMapping<File>().TableName} WHERE FileType=0 AND RevisionId IS NOT NULL AND FileStorageUrl IS NOT NULL AND (IsFileAttachment IS NULL OR IsFileAttachment = 0)"
                    : $"SELECT * FROM {db.GetMapping<File>().TableName} WHERE FormId='{safeFormId}' AND FileType=0 AND RevisionId IS NOT NULL AND FileStorageUrl IS NOT NULL AND (IsFileAttachment IS NULL OR IsFileAttachment = 0)";
                return db.Query<File>(query);
            }
        }

        public File GetFileByAttachmentId(string id)
        {
            lock (this)
            {
                var table = db.GetMapping<File>();
                var query = "SELECT * FROM " + table.TableName + " WHERE AttachmentId = ?";
                var files = db.Query<File>(query, id);

                // Returns the first file with that AttachmentId, or null.
                return files.Count > 0 ? files.First() : null;
            }
        }

        public File GetFileByTemplateId(string templateId)
        {
            lock (this)
            {
                var table = db.GetMapping<File>();
                var query = "SELECT * FROM " + table.TableName + " WHERE TemplateId = ?";
                var files = db.Query<File>(query, templateId);

                // Several files may share a template. Only the first returned row is used, and
                // null comes back when there is none.
                if (files == null || files.Count == 0)
                {
                    return null;
                }

                return files.First();
            }
        }

        public void DeleteFile(string id)
        {
            lock (this)
            {
                // Hard delete by primary key.
                db.Delete<File>(id);
            }
        }

        public void DeleteFileManagementFile(string id)
        {
            lock (this)
            {
                // Hard delete of the stored attachment row. Its LocalPath file is not touched
                // here.
                db.Delete<FileManagementFile>(id);
            }
        }

        public File GetFileById(string id)
        {
            return GetByPrimaryKey<File>(id);
        }

        public void BulkInsertFiles(IEnumerable<File> files)
        {
            lock (this)
            {
                // The true argument inserts the whole batch in one transaction.
                db.InsertAll(files, true);
            }
        }
        public void InsertFile(File file)
        {
            lock (this)
            {
                // Plain insert, which fails if the Id already exists. InsertOrUpdateFile is the
                // overwrite path.
                db.Insert(file);
            }
        }
        public void InsertOrUpdateFile(File file)
        {
            lock (this)
            {
                db.InsertOrReplace(file);
            }
        }
        #endregion

        //
        // Forms
        //
        #region "Form Methods"

        public Form GetFormById(string id)
        {
            // Primary-key lookup that also returns soft-deleted forms.
            return GetByPrimaryKey<Form>(id);
        }

        public T GetRevisionId<T>(string id) where T : class, new()
        {
            lock (this)
            {
                // Only RevisionId is filled on the returned object. First throws when no row has
                // that Id.
                return db.Query<T>("SELECT RevisionId FROM " + db.GetMapping<T>().TableName + " WHERE Id = ?", id).First();
            }
        }

        public IEnumerable<Form> GetAllForms(string employeeId)
        {
            // only get forms whose Template exists
            var query = string.Format("SELECT f.Id, f.Name, f.RevisionId, f.TemplateId, f.CompletedDate, f.LastUpdatedDate, f.EmployeeId, f.GroupId, f.TransferSourceId, f.TransferDate, f.Tags, f.CreatedDate ,f.CreatedBy, f.LastUpdatedBy FROM " + "Form f INNER JOIN Template t ON t.Id = f.TemplateId " +
                    "WHERE f.Deleted IS NULL AND (f.EmployeeId = ? OR f.RevisionId IS NOT NULL) ORDER BY f.LastUpdatedDate DESC");
            lock (this)
            {
                // The inner join drops forms whose template is not stored locally. A form is
                // listed if it belongs to employeeId or has unsynced changes. Only the selected
                // columns are filled on the results.
                return db.Query<Form>(query, employeeId);
            }
        }

        public IEnumerable<string> GetSyncedFormIds()
        {
            // A null RevisionId means the form has no pending local changes.
            var query = "SELECT f.Id FROM Form f WHERE f.RevisionId IS NULL";
            lock (this)
            {
                return db.Query<Form>(query).Select(x => x.Id);
            }
        }

        public int GetUnSyncedFormsCount()
        {
            var query = "SELECT Id FROM Form WHERE RevisionId IS NOT NULL";
            lock (this)
            {
                // Loads the matching Ids and counts them in memory.
                return db.Query<Form>(query).Count();
            }
        }

        public IEnumerable<Form> GetForms(IEnumerable<string> ids)
        {
            lock (this)
            {
                // Reads the whole Form table and filters by id in memory.
                return db.Table<Form>().AsEnumerable().Where(x => ids.Contains(x.Id));
            }
        }

        public IList<Form> SearchForms(string searchText, int top = 5, FormListManager.SortByOptions sortBy = FormListManager.SortByOptions.LastUpdatedDate)
        {
            lock (this)
            {
                // Picks the ORDER BY clause. Name is the tie-breaker for date order, and date is
                // the tie-breaker for name order.
                var order = sortBy == FormListManager.SortByOptions.LastUpdatedDate? "f.LastUpdatedDate desc, f.Name asc" : "f.Name asc, f.LastUpdatedDate desc ";
                // Case-insensitive substring search on the form name. Apostrophes are doubled,
                // searchText must not be null, and top is the LIMIT.
                return db.Query<Form>("SELECT f.Id, f.Name, f.RevisionId, f.TemplateId, f.CompletedDate, f.LastUpdatedDate, " + 
                    " f.EmployeeId, f.GroupId, f.TransferSourceId, f.TransferDate, f.Tags, f.CreatedDate, " + 
                    " f.CreatedBy, f.LastUpdatedBy " + 
                    " FROM " + db.GetMapping<Form>().TableName + " f " + 
                    " WHERE (f.Deleted IS NULL OR f.Deleted = 0) AND LOWER(f.Name) LIKE '%" + searchText.Replace("'", "''").ToLower() + "%' " + 
                    " ORDER BY " + order +
                    " limit " + top);
            }
        }

        public void CleanupForms(string employeeId)
        {
            // Removes synced forms (RevisionId null) that are deleted, belong to another employee,
            // or have a CompletedDate below the ISO 8601 text of now minus seven days. Forms with
            // unsynced changes are never removed here.
            var query = "DELETE FROM Form WHERE (Deleted = 1 OR EmployeeId <> ? OR (CompletedDate IS NOT NULL AND CompletedDate < '" + DateTime.Now.AddDays(-7).ToString("o") + "')) AND RevisionId IS NULL";
            lock (this)
            {
                try
                {
                    // A null employeeId is bound as "", so the EmployeeId <> ? condition still has
                    // a value to compare.
                    db.CreateCommand(query, employeeId ?? "").ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        public void InsertOrUpdateForm(Form form)
        {
            lock (this)
            {
                db.InsertOrReplace(form);
            }
        }

        public void BulkInsertForms(IEnumerable<Form> forms)
        {
            lock (this)
            {
                db.InsertAll(forms, true);
            }
        }

        #endregion

        //
        // MigratedObjects
        //
        #region "MigratedObjects Methods"

        public void InsertMigratedObject(MigratedObject mf)
        {
            lock (this)
            {
                // InsertOrReplace, so a second call for the same object overwrites the first row.
                db.InsertOrReplace(mf);
            }
        }

        public List<MigratedObject> GetMigratedForms()
        {
            lock (this)
            {
                // Type 0 is MigratedObjectType.FormDef.
                return db.Query<MigratedObject>("SELECT * FROM MigratedObject WHERE Type = 0");
            }
        }

        public List<MigratedObject> GetMigratedFiles()
        {
            lock (this)
            {
                // Type 1 is MigratedObjectType.FileDef.
                return db.Query<MigratedObject>("SELECT * FROM MigratedObject WHERE Type = 1");
            }
        }

        /// <summary>
        /// Returns the number of rows deleted, or 0 after logging a failure.
        /// </summary>
        public int DeleteMigratedObject(string id)
        {
            string query = "DELETE FROM MigratedObject WHERE Id = ?";
            int result = 0;
            lock (this)
            {
                try
                {
                    result = db.CreateCommand(query, id).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
            return result;
        }

        #endregion

        //
        // QueuedMessages
        //
        #region "QueuedMessage Methods"

        public IEnumerable<QueuedMessage> GetAllMessages()
        {
            lock (this)
            {
                // Returns the table query itself, so the SELECT runs only when the caller
                // enumerates it.
                return db.Table<QueuedMessage>();
            }
        }

        public QueuedMessage GetFirstMessage()
        {
            lock (this)
            {
                var query = db.Table<QueuedMessage>();
                // Runs a count and then a separate select. Returns null on an empty queue,
                // otherwise the first row in the table's natural order, since no ORDER BY is
                // given.
                return query?.Count() > 0 ? query.First() : null;
            }
        }

        public void DeleteMessage(string id)
        {
            lock (this)
            {
                // Removes a message by primary key, usually after it has been handled.
                db.Delete<QueuedMessage>(id);
            }
        }

        public void AddMessage(QueuedMessage message)
        {
            lock (this)
            {
                // Plain insert, so a message whose key already exists makes the call fail.
                db.Insert(message);
            }
        }

        #endregion

        //
        // QueuedFormActions
        //
        #region "QueuedFormAction Methods"

        public IEnumerable<QueuedFormAction> GetQueuedFormActionsForSyncedForms()
        {
            lock (this)
            {
                // Joins each action to its form and keeps only forms with no unsynced changes.
                // Actions whose form is missing locally or still unsynced are left out.
                var query =
                    $@"
                    SELECT q.* FROM {db.GetMapping<QueuedFormAction>().TableName} q
                    INNER JOIN {db.GetMapping<Form>().TableName} f ON f.Id = q.FormId
                    WHERE f.RevisionId IS NULL";
                return db.Query<QueuedFormAction>(query);
            }
        }

        public IEnumerable<QueuedFormAction> GetQueuedFormActionsByFormId(string formId)
        {
            lock (this)
            {
                // Returns every queued action for the form, in no particular order.
                return db.Query<QueuedFormAction>(
                    "SELECT * FROM " + db.GetMapping<QueuedFormAction>().TableName + " WHERE FormId = ?", formId);
            }
        }

        public void DeleteQueuedFormAction(Guid id)
        {
            lock (this)
            {
                // The key here is a Guid, unlike the string keys used for most other tables.
                db.Delete<QueuedFormAction>(id);
            }
        }

        public void AddQueuedFormAction(QueuedFormAction message)
        {
            lock (this)
            {
                // Plain insert of one action.
                db.Insert(message);
            }
        }

        #endregion

        //
        // Templates
        //
        #region "Templates Methods"

        public Template GetTemplateVersion(string id, Guid versionId)
        {
            // Both the template and that exact version must exist. A missing version is logged and
            // gives null, not the bare template.
            var template = GetByPrimaryKey<Template>(id);
            if (template == null)
                return null;
            var templateVersion = GetByPrimaryKey<TemplateVersion>(versionId.ToString());
            if (templateVersion == null)
            {
                Logger.Log(LogLevel.Error, $"{nameof(Database)}.{nameof(GetTemplateVersion)} - (debug) template version not found, Template ID = {id}, Version Id = {versionId}");
                return null;
            }
            // Puts the version's content onto the template object, which is then returned.
            templateVersion.ApplyToTemplate(template);
            return template;
        }

        public Template GetTemplateById(string id, Guid? versionId = null)
        {
            var template = GetByPrimaryKey<Template>(id);
            if (template == null)
                return null;

            // Uses the requested version if one is given. Otherwise it takes the TemplateVersion
            // with the highest VersionNumber for this template.
            var templateVersion = versionId.HasValue
                ? GetByPrimaryKey<TemplateVersion>(versionId.Value.ToString())
                : db.Query<TemplateVersion>(@"SELECT * FROM " + db.GetMapping<TemplateVersion>().TableName + @" WHERE TemplateId = ? ORDER BY VersionNumber desc LIMIT 1", id)
                    .FirstOrDefault();
            if (templateVersion == null)
            {
                if (versionId.HasValue)
                {
                    Logger.Log(LogLevel.Error, $"{nameof(Database)}.{nameof(GetTemplateById)} - (debug) template version not found, Template ID = {id}, Version Id = {versionId}");
                }
                // With no version row, the bare template is returned only when its own Value has
                // content; otherwise null. Only a missing requested version is logged.
                return !string.IsNullOrWhiteSpace(template.Value) ? template : null;
            }
            templateVersion.ApplyToTemplate(template);
            return template;
        }

        public IEnumerable<TemplateAndVersionIds> GetTemplateVersionsThatNeedDownloading()
        {
            lock (this)
            {
                // The left join finds forms pointing at a TemplateVersion that is not stored
                // locally. There is one pair per such form, so a version shared by several forms
                // appears more than once.
                return db.Query<Form>(@"
                select f.TemplateId, f.TemplateVersionId from " + db.GetMapping<Form>().TableName + @" f
                left outer join " + db.GetMapping<TemplateVersion>().TableName + @" tv on tv.Id = f.TemplateVersionId
                where f.TemplateVersionId is not null and tv.Id is null").Select(x => new TemplateAndVersionIds(x.TemplateId.ToString(), x.TemplateVersionId));
            }
        }

        public IEnumerable<Template> GetAllTemplates(int? limit = null, bool includeHidden = false)
        {
            lock (this)
            {
                // Hidden templates are left out unless includeHidden is set. The ORDER BY on
                // LastUpdatedDate is added only together with a limit, so unlimited results come
                // in no set order.
                var query = $@"SELECT * FROM {db.GetMapping<Template>().TableName} WHERE (Deleted IS NULL OR Deleted = 0) {(!includeHidden ? "AND (HideTemplate IS NULL OR HideTemplate = 0)" : "")}{(limit.HasValue ? " ORDER BY LastUpdatedDate desc LIMIT " + limit.Value : "")}";
                return db.Query<Template>(query);
            }
        }

        public IEnumerable<TemplateAndVersionIds> GetTemplatesThatNeedDownloading()
        {
            lock (this)
            {

                // Picks templates flagged UpdateRequired = 1 (see SetUpdateRequired and
                // SetAllTemplatesNeedUpdating). Templates with HideTemplate = 1 are kept only if
                // some form references them. Only Id is selected, and the version id is left null.
                var query = $@"SELECT t.Id FROM {db.GetMapping<Template>().TableName} t " +
                            $" WHERE (t.Deleted IS NULL OR t.Deleted = 0) " +
                            $"AND t.UpdateRequired = 1 " +
                            $"AND (NOT t.HideTemplate = 1 OR (SELECT f.Id FROM {db.GetMapping<Form>().TableName} f WHERE f.TemplateId = t.Id LIMIT 1) IS NOT NULL)";

                return db.Query<Template>(query).Select(x => new TemplateAndVersionIds(x.Id, null));
            }
        }

        public IEnumerable<Template> GetTemplatesThatNeedFiles()
        {
            lock (this)
            {
                // Templates whose files are not all marked present and whose SyncLevel is above 2,
                // with the same rule for hidden templates. Only Id is filled on the results.
                var query = $@"SELECT t.Id FROM {db.GetMapping<Template>().TableName} t " +
                            $" WHERE (t.Deleted IS NULL OR t.Deleted = 0) " +
                            $"AND (AllFilesExist is null OR AllFilesExist = 0) AND SyncLevel > 2 " +
                            $"AND (NOT t.HideTemplate = 1 OR (SELECT f.Id FROM {db.GetMapping<Form>().TableName} f WHERE f.TemplateId = t.Id LIMIT 1) IS NOT NULL)";
                return db.Query<Template>(query);
            }
        }

        public IEnumerable<Template> GetTemplatesThatNeedThumbnails()
        {
            lock (this)
            {
                // Templates with no Thumb yet. Only Id, FileId, Name and Folder are filled on the
                // results.
                var query = $@"SELECT t.Id, t.FileId, t.Name, t.Folder FROM {db.GetMapping<Template>().TableName} t " +
                            $" WHERE (t.Deleted IS NULL OR t.Deleted = 0) " +
                            $"AND Thumb IS NULL " +
                            $"AND (NOT t.HideTemplate = 1 OR (SELECT f.Id FROM {db.GetMapping<Form>().TableName} f WHERE f.TemplateId = t.Id LIMIT 1) IS NOT NULL)";
                return db.Query<Template>(query);
            }
        }

        public IEnumerable<Template> GetTemplatesThatNeedCleanup(IEnumerable<string> goodIds)
        {
            lock (this)
            {
                // goodIds become quoted literals with apostrophes doubled. The ids x and y give
                // NOT IN ('x','y'). Soft-deleted templates are not excluded.
                var query = $@"SELECT * FROM {db.GetMapping<Template>().TableName} where Id NOT IN ({"'" + string.Join("','", goodIds.Select(x => x?.Replace("'", "''"))) + "'"})";
                return db.Query<Template>(query);
            }
        }

        public IEnumerable<Template> GetTemplates(IEnumerable<string> ids)
        {
            // Builds the IN list the same way as GetEmployees, with '' standing in for an empty
            // sequence.
            var sb = new StringBuilder();
            foreach (var id in ids)
            {
                if (sb.Length > 0)
                    sb.Append(",");

                sb.Append("'").Append(id?.Replace("'", "''")).Append("'");
            }

            if (sb.Length == 0)
                sb.Append("''");

            var query = string.Format("SELECT * FROM Template WHERE (Deleted IS NULL OR Deleted = 0) AND Id IN ({0})", sb);
            lock (this)
            {
                return db.Query<Template>(query);
            }
        }

        public IList<Template> SearchTemplates(string searchText, int top = 10, bool includeHidden = false)
        {
            lock (this)
            {
                // Case-insensitive substring search on the name. Apostrophes are doubled,
                // searchText must not be null, and top is the LIMIT.
                return db.Query<Template>(
                            "SELECT t.* FROM " + db.GetMapping<Template>().TableName + " t " +
                            "WHERE (t.Deleted IS NULL OR t.Deleted = 0) " + (!includeHidden ? "AND (HideTemplate IS NULL OR HideTemplate = 0)" : "") + " AND LOWER(t.Name) LIKE '%" + searchText.Replace("'", "''").ToLower() + "%' " +
                            "ORDER BY t.Name asc, t.LastUsedDate desc " +
                            "limit " + top);
            }
        }

        public int GetTemplateCount()
        {
            // Loads every visible, non-deleted template and counts them in memory.
            return GetAllTemplates().Count();
        }

        public TemplateVersion GetLatestTemplateVersion(string templateId)
        {
            lock (this)
            {
                // Returns the version with the highest VersionNumber, or null when the template
                // has none.
                return db.Query<TemplateVersion>("select * from " + db.GetMapping<TemplateVersion>().TableName + " where TemplateId = ? order by VersionNumber desc limit 1", templateId).FirstOrDefault();
            }
        }

        public void InsertOrUpdateTemplate(Template template)
        {
            lock (this)
            {
                db.InsertOrReplace(template);
            }
        }

        public void InsertOrUpdateTemplateVersion(TemplateVersion templateVersion)
        {
            lock (this)
            {
                db.InsertOrReplace(templateVersion);
            }
        }

        public void UpdateTemplateThumb(Template template)
        {
            try
            {
                // Loads through GetTemplateById, so the latest stored version is merged in before
                // Thumb and ThumbPath are copied onto it.
                var t = GetTemplateById(template.Id);
                if (t != null)
                {
                    t.Thumb = template.Thumb;
                    t.ThumbPath = template.ThumbPath;
                }

                lock (this)
                {
                    db.Update(t);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                // The error is logged and also rethrown, so callers still see the failure.
                throw;
            }
        }

        public void SetAllTemplatesNeedUpdating()
        {
            string tableName = db.GetMapping<Template>().TableName;
            // Applies to every template row, so the download and file queries will return all
            // eligible templates on their next run.
            string query = "UPDATE " + tableName + " SET AllFilesExist = 0, UpdateRequired = 1";
            lock (this)
            {
                try
                {
                    db.CreateCommand(query).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        public int SetTemplateFilesDownloaded(string Id, bool allFilesExist)
        {
            var f = allFilesExist ? 1 : 0;
            lock (this)
            {
                try
                {
                    var tableName = db.GetMapping<Template>().TableName;
                    // The flag is written as 1 or 0. Returns rows changed, or 0 after logging a
                    // failure.
                    string q = $"update {tableName} set AllFilesExist = {f} where Id = ?;";
                    return db.CreateCommand(q, Id).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            return 0;
        }

        public void BulkInsertTemplates(IEnumerable<Template> templates)
        {
            lock (this)
            {
                // One transaction for the whole batch.
                db.InsertAll(templates, true);
            }
        }

        public void InsertOrUpdateTemplates(IEnumerable<Template> templates)
        {
            lock (this)
            {
                // All templates are written in one transaction, so a failure rolls back the whole
                // batch.
                db.RunInTransaction(() =>
                {
                    foreach (var template in templates)
                        db.InsertOrReplace(template);
                });
            }
        }

        #endregion

        //
        // ItemCollections
        //
        #region "ItemCollections Methods"

        public void BulkInsertItemCollections(IEnumerable<ItemCollection> itemCollections)
        {
            lock (this)
            {
                // One transaction for the whole batch.
                db.InsertAll(itemCollections, true);
            }
        }

        public void InsertOrUpdateItemCollection(ItemCollection itemCollection)
        {
            lock (this)
            {
                // Replaces any stored collection with the same primary key.
                db.InsertOrReplace(itemCollection);
            }
        }

        public ItemCollection GetItemCollectionById(string id)
        {
            // Returns null when no collection has that id.
            return GetByPrimaryKey<ItemCollection>(id);
        }

        #endregion

        //
        // RecentItems
        //
        #region "RecentItems Methods"

        public IEnumerable<RecentItem> GetRecentItems(RecentItemType type)
        {
            lock (this)
            {
                // The enum's integer value is written straight into the SQL. The newest access
                // comes first.
                return db.Query<RecentItem>("SELECT * FROM " + db.GetMapping<RecentItem>().TableName + " WHERE ItemType = " + (int)type + " ORDER BY AccessDate DESC");
            }
        }

        public IEnumerable<TemplateAndVersionIds> GetRecentTemplates()
        {
            lock (this)
            {
                // Joins recent items of the Template type to their templates, newest first. Recent
                // entries whose template is not stored are dropped by the inner join.
                return db.Query<TemplateAndVersionIds>(@"
                SELECT t.Id, t.VersionId 
                FROM Template t
                INNER JOIN " + db.GetMapping<RecentItem>().TableName + " r ON r.Id = t.Id" +
                                                      "\r\n                WHERE r.ItemType = " + (int)RecentItemType.Template + " ORDER BY r.AccessDate DESC");
            }
        }

        public void BulkInsertRecentItems(IEnumerable<RecentItem> recentItems)
        {
            lock (this)
            {
                // One transaction for the whole batch.
                db.InsertAll(recentItems, true);
            }
        }

        public void InsertOrUpdateRecentItem(RecentItem recentItem)
        {
            lock (this)
            {
                // Replaces any stored recent item with the same primary key, for example to
                // refresh its access date.
                db.InsertOrReplace(recentItem);
            }
        }

        #endregion

        /// <summary>
        /// Stores value as JSON under databaseKey as an ordinary setting. If no Database is
        /// registered in Services, nothing is written and no error is raised.
        /// </summary>
        public static void WriteSerializedObject<T>(string databaseKey, T value)
        {
            Services.TryGet<Database>(out var db);

            var serializedString = JsonConvert.SerializeObject(value);

            db?.SetSetting(databaseKey, serializedString);
        }

        /// <summary>
        /// Returns default(T) when no Database is registered, the key is missing, or the stored
        /// text is empty. Otherwise the JSON is deserialized as T.
        /// </summary>
        public static T ReadSerializedObject<T>(string databaseKey)
        {
            Services.TryGet<Database>(out var db);
            var str = db?.GetSettingByKey(databaseKey);

            if (!string.IsNullOrEmpty(str))
            {
                return JsonConvert.DeserializeObject<T>(str);
            }

            return default(T);
        }
    }
}
