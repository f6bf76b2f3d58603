/*
 * Reads an older SQLite database and turns its pending rows, those with SyncStatus above zero,
 * into file and form definitions for upload. CreateDB opens the connection, makes sure the tables
 * exist and keeps the instance in a static field that GetDB returns. Dispose clears that field and
 * closes the connection. All queries run under a lock on the instance, which guards the shared
 * connection. GetUnsynchronizedForms builds each form from three further per-form queries.
 * GetUnsynchronizedFiles reads file bytes either from inline data URIs or from files on disk
 * through FileManager.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using Client.Core.DataLayer;
using System.Linq;
using System.Collections.Generic;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;
using Client.Core.ServiceAccessLayer;
using System.Text.RegularExpressions;

namespace Client.Core.Upgrade
{
    public sealed class OldDatabase : IDisposable
    {
        SQLiteConnection db;
        static OldDatabase database;
        public DatabaseNotificationMethods Notifications { get; private set; }

        /// <summary>
        /// This constructor neither creates tables nor sets the static instance, so GetDB does not
        /// return an object built this way.
        /// </summary>
        public OldDatabase(string databasePath)
        {
            db = new SQLiteConnection(databasePath, SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, storeDateTimeAsTicks: true);
            Notifications = new DatabaseNotificationMethods(db);
        }

        private OldDatabase(SQLiteConnection db)
        {
            this.db = db;
        }

        /// <summary>
        /// Throws until CreateDB has run, and again after Dispose has cleared the instance.
        /// </summary>
        public static OldDatabase GetDB()
        {
            if (database != null)
            {
                return database;
            }
            throw new Exception("Database not initialized");
        }

        /// <summary>
        /// Only the first call opens a connection. Later calls return the existing instance and
        /// ignore databasePath. CreateTable creates each mapped table when it is absent.
        /// </summary>
        public static OldDatabase CreateDB(string databasePath)
        {
            if (database == null)
            {
                var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, storeDateTimeAsTicks: true);

                List<Type> tables = new List<Type>
                {
                    typeof(FormInstances),
                    typeof(CustomFieldValues),
                    typeof(CustomFieldValueTableRows),
                    typeof(Attachments),
                    typeof(Files)
                };

                foreach (var tableType in tables)
                {
                    db.CreateTable(tableType);
                }

                database = new OldDatabase(db);
                // The private constructor does not set Notifications, so it is set here on the new
                // connection.
                database.Notifications = new DatabaseNotificationMethods(db);
            }
            return database;
        }

        public void Dispose()
        {
            // Clearing the static instance lets a later CreateDB open a fresh connection, while
            // GetDB throws until that happens.
            database = null;
            db.Close();
            db.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Both queries run under one lock. The loop below runs outside the lock because C# does
        /// not allow await inside a lock statement.
        /// </summary>
        public async Task<List<FileDef>> GetUnsynchronizedFiles(FileManager fileManager)
        {
            List<FileDef> result = new List<FileDef>();

            var selectString = "select * from attachments WHERE SyncStatus > 0";

            var attachmentIds = new Dictionary<string, Attachments>();
            IEnumerable<Files> files = null;
            lock (this)
            {
                var attachments = db.Query<Attachments>(selectString);
                // Keys attachments by FileId so each file can find its attachment. Two pending
                // attachments with the same FileId make ToDictionary throw.
                attachmentIds = attachments.ToDictionary(x => x.FileId);
                selectString = "select * from files WHERE SyncStatus > 0";
                files = db.Query<Files>(selectString);
            }

            if (files != null)
            {
                foreach (var s in files)
                {
                    FileDef fileDef = new FileDef();
                    fileDef.Id = Guid.Parse(s.FileId);
                    // The attachment id is set only when a pending attachment points at this file,
                    // and is null otherwise.
                    fileDef.AttachmentId = attachmentIds.ContainsKey(s.FileId) ? Guid.Parse(attachmentIds[s.FileId].AttachmentId) : (Guid?)null;
                    fileDef.Height = s.Height;
                    fileDef.Width = s.Width;

                    // An inline value such as "data:image/png;base64,AAAA" matches with type
                    // "png;base64", because the lazy group stops at the first comma. The part
                    // after that comma is base64-decoded into Data.
                    if (s.Data.StartsWith("data:"))
                    {
                        var data = Convert.FromBase64String(Regex.Match(s.Data, @"data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value);
                        fileDef.Data = data;
                        result.Add(fileDef);
                    }
                    else
                    {
                        // Any other value is treated as a path. FileManager converts it to the
                        // current format first, and a file that cannot be found is skipped without
                        // an entry in the result.
                        var fileSystem = StandardStorage.FileSystem.Current;
                        string fileName = await fileManager.EnsureURLIsInTheNewFormat(s.Data);
                        var file = await fileSystem.GetFileFromPathAsync(fileName);
                        if (file != null)
                        {
                            fileDef.Data = await fileManager.GetFileBytes(file);
                            result.Add(fileDef);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns each form instance with SyncStatus above zero. The outer joins do not restrict
        /// which forms are returned, and distinct collapses the duplicate rows that the joins
        /// produce.
        /// </summary>
        public IEnumerable<FormInstances> GetAllFormInstances()
        {
            var selectString = "select distinct fi.* from forminstances fi left outer join " +
                                "customfieldvalues cfv on cfv.entityid = fi.forminstanceid left outer join " +
                                "customfieldvaluetablerows cfvtr on cfvtr.customfieldvalueid = cfv.customfieldvalueid " +
                                "WHERE fi.SyncStatus > 0 OR " +
                                "fi.SyncStatus > 0 OR " +
                                "fi.SyncStatus > 0";

            lock (this)
            {
                // Query builds its list before returning, so the rows are fully read while the
                // lock is still held.
                return db.Query<FormInstances>(selectString);
            }
        }

        public IEnumerable<CustomFieldValues> GetCustomFieldValues(string formInstanceId)
        {
            var selectString = "select * from customfieldvalues where entityid = ?";

            lock (this)
            {
                return db.Query<CustomFieldValues>(selectString, formInstanceId);
            }
        }

        public IEnumerable<CustomFieldValueTableRows> GetTableRows(string formInstanceId)
        {
            // Selects the table rows of every custom field value that belongs to the given form
            // instance.
            var selectString = "select tr.* from customfieldvaluetablerows tr inner join customfieldvalues cfv on cfv.customfieldvalueid = tr.customfieldvalueid where cfv.entityid = ?";

            lock (this)
            {
                return db.Query<CustomFieldValueTableRows>(selectString, formInstanceId);
            }
        }

        public IEnumerable<FormTags> GetTags(string formInstanceId)
        {
            // Although the join is a left outer join, the WHERE condition on fit.forminstanceid
            // drops unmatched tags, so only tags linked to this form are returned.
            var selectString = "select distinct ft.* from formtags ft LEFT OUTER join forminstancetags fit on fit.formtagid = ft.formtagid where fit.forminstanceid = ?";

            lock (this)
            {
                return db.Query<FormTags>(selectString, formInstanceId);
            }
        }

        /// <summary>
        /// Issues one query for the forms plus three queries per form. Every form and value is sent
        /// as an Add, with any deletion marked by the Deleted flag.
        /// </summary>
        public List<FormDef> GetUnsynchronizedForms()
        {
            List<FormDef> results = new List<FormDef>();
            var formInstances = GetAllFormInstances();
            foreach (FormInstances fi in formInstances)
            {
                Client.Core.ServiceAccessLayer.Logger.Log(LogLevel.Debug, "Found forminstance in database - " + fi.Name);
                var customFieldValues = GetCustomFieldValues(fi.FormInstanceId);
                var customFieldValueTableRows = GetTableRows(fi.FormInstanceId);
                var tags = GetTags(fi.FormInstanceId);

                // Guid.Parse throws on a malformed FormInstanceId or FormId. The optional ids
                // become null when they are empty, and Deleted is true whenever DeletedDate has
                // any text.
                FormDef formDef = new FormDef
                {
                    Operation = DrabeRia.Common.Contracts.Shared.Types.Operations.Add,
                    Id = Guid.Parse(fi.FormInstanceId),
                    Name = fi.Name,
                    EmployeeId = !String.IsNullOrEmpty(fi.EmployeeId) ? Guid.Parse(fi.EmployeeId) : (Guid?)null,
                    GroupId = !String.IsNullOrEmpty(fi.GroupId) ? Guid.Parse(fi.GroupId) : (Guid?)null,
                    CreatedBy = !String.IsNullOrEmpty(fi.CreatedBy) ? Guid.Parse(fi.CreatedBy) : (Guid?)null,
                    TemplateId = Guid.Parse(fi.FormId),
                    LastUpdatedDate = String.IsNullOrEmpty(fi.LastUpdatedDate) ? null : fi.LastUpdatedDate,
                    Latitude = fi.Latitude,
                    Longitude = fi.Longitude,
                    CompletedDate = String.IsNullOrEmpty(fi.CompletedDate) ? null : fi.CompletedDate,
                    Deleted = !String.IsNullOrEmpty(fi.DeletedDate),
                    Values = new List<ValueDef>(),
                    TransferHistory = new List<TransferHistoryDef>()
                };

                // Groups the table rows by value id so that each value can find its rows in a
                // single lookup. GroupBy keys are unique, so Add cannot hit a duplicate key.
                Dictionary<String, IGrouping<String, CustomFieldValueTableRows>> tableRowsByValueId = new Dictionary<string, IGrouping<string, CustomFieldValueTableRows>>();
                if (customFieldValueTableRows != null)
                {
                    foreach (var grouping in customFieldValueTableRows.GroupBy(x => x.CustomFieldValueId))
                    {
                        tableRowsByValueId.Add(grouping.Key, grouping);
                    }
                }

                if (customFieldValues != null)
                {
                    foreach (CustomFieldValues customFieldValue in customFieldValues)
                    {
                        ValueDef valueDef = new ValueDef
                        {
                            Operation = DrabeRia.Common.Contracts.Shared.Types.Operations.Add,
                            RevisionId = Guid.NewGuid(),
                            Value = customFieldValue.Value,
                            FieldId = Guid.Parse(customFieldValue.CustomFieldId)
                        };

                        Client.Core.ServiceAccessLayer.Logger.Log(LogLevel.Debug, "Found value " + customFieldValue.Value + " in database for " + fi.Name);

                        if (tableRowsByValueId.ContainsKey(customFieldValue.CustomFieldValueId))
                        {
                            valueDef.Rows = new List<RowDef>();
                            foreach (var tableRow in tableRowsByValueId[customFieldValue.CustomFieldValueId])
                            {
                                RowDef rowDef = new RowDef
                                {
                                    RowNumber = tableRow.RowNumber,
                                };

                                // Column1 to Column25 map to zero-based ColumnNumber 0 to 24, and
                                // empty columns are left out while gaps are kept. For example, a
                                // row with only Column1 "a" and Column3 "c" produces two columns
                                // numbered 0 and 2.
                                if (!String.IsNullOrEmpty(tableRow.Column1)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 0, Value = tableRow.Column1 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column2)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 1, Value = tableRow.Column2 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column3)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 2, Value = tableRow.Column3 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column4)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 3, Value = tableRow.Column4 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column5)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 4, Value = tableRow.Column5 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column6)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 5, Value = tableRow.Column6 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column7)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 6, Value = tableRow.Column7 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column8)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 7, Value = tableRow.Column8 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column9)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 8, Value = tableRow.Column9 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column10)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 9, Value = tableRow.Column10 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column11)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 10, Value = tableRow.Column11 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column12)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 11, Value = tableRow.Column12 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column13)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 12, Value = tableRow.Column13 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column14)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 13, Value = tableRow.Column14 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column15)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 14, Value = tableRow.Column15 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column16)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 15, Value = tableRow.Column16 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column17)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 16, Value = tableRow.Column17 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column18)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 17, Value = tableRow.Column18 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column19)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 18, Value = tableRow.Column19 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column20)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 19, Value = tableRow.Column20 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column21)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 20, Value = tableRow.Column21 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column22)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 21, Value = tableRow.Column22 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column23)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 22, Value = tableRow.Column23 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column24)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 23, Value = tableRow.Column24 }); }
                                if (!String.IsNullOrEmpty(tableRow.Column25)) { rowDef.Columns.Add(new ColumnDef { ColumnNumber = 24, Value = tableRow.Column25 }); }

                                // Rows are added in the order the query returned them, and
                                // RowNumber is copied unchanged rather than renumbered.
                                valueDef.Rows.Add(rowDef);
                            }
                        }

                        formDef.Values.Add(valueDef);
                    }
                }

                if (tags != null)
                {
                    foreach (FormTags s in tags)
                    {
                        // Only the tag name is carried over to the upload definition.
                        TagDef tagDef = new TagDef();
                        tagDef.Name = s.Name;
                        formDef.Tags.Add(tagDef);
                    }
                }

                results.Add(formDef);
            }
            return results;
        }
    }
}
