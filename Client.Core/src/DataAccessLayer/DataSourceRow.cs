/*
 * Local SQLite record for one row of a data source, keyed by Id and tied to its data source
 * through DataSourceId. The key column and five text columns are indexed for lookup. Two
 * constructors fill it from two different service shapes, and CopyToSelf overwrites row content
 * and sync tracking on an existing record. GetDisplayValue picks one of those columns by name.
 */
using System.Linq;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;
using SQLite;
using Client.Core.ServiceAccessLayer.WebServices.Models;

namespace Client.Core.DataAccessLayer
{
    public class DataSourceRow : TableItemWithId<DataSourceRow>
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string DataSourceId { get; set; }

        [Indexed]
        public string KeyColumn { get; set; }

        public string Value { get; set; }

        [Indexed]
        public string Index1 { get; set; }

        [Indexed]
        public string Index2 { get; set; }

        [Indexed]
        public string Index3 { get; set; }

        [Indexed]
        public string Index4 { get; set; }

        [Indexed]
        public string Index5 { get; set; }

        // Soft Delete flag
        public bool? Deleted { get; set; }

        // Keeps track of the master version that this row was downloaded from
        [Indexed]
        public string UniqueVersionId { get; set; }

        // Set to true when changed offline and user hasn't synced yet
        [Indexed]
        public bool UpdatedSinceSync { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool FullSyncPending { get; set; }

        /// <summary>
        /// Copies the content columns, UniqueVersionId and UpdatedSinceSync. It does not copy Id,
        /// DataSourceId, KeyColumn, Deleted, LastUpdatedDate or FullSyncPending.
        /// </summary>
        public void CopyToSelf(DataSourceRow source)
        {
            Value = source.Value;
            Index1 = source.Index1;
            Index2 = source.Index2;
            Index3 = source.Index3;
            Index4 = source.Index4;
            Index5 = source.Index5;
            UniqueVersionId = source.UniqueVersionId;
            UpdatedSinceSync = source.UpdatedSinceSync;
        }

        public DataSourceRow() {}

        /// <summary>
        /// Deleted is copied as the contract's nullable flag. UniqueVersionId, UpdatedSinceSync and
        /// LastUpdatedDate stay at their defaults.
        /// </summary>
        public DataSourceRow(DataSourceRowDef rowDef)
        {
            Id = rowDef.Id.ToString();
            DataSourceId = rowDef.DataSourceId.ToString();
            KeyColumn = rowDef.KeyColumn;
            Deleted = rowDef.Deleted;
            Value = rowDef.Value;
            Index1 = rowDef.Index1;
            Index2 = rowDef.Index2;
            Index3 = rowDef.Index3;
            Index4 = rowDef.Index4;
            Index5 = rowDef.Index5;
        }

        /// <summary>
        /// Here Deleted is derived rather than copied: a row with any DeletedDate gives true and
        /// one without gives false, so this constructor never leaves Deleted null.
        /// </summary>
        public DataSourceRow(Client.Core.ServiceAccessLayer.WebServices.Models.DataSourceRow row)
        {
            Id = row.Id.ToString();
            DataSourceId = row.DataSourceId.ToString();
            KeyColumn = row.KeyColumn;
            Deleted = row.DeletedDate.HasValue;
            Value = row.Value;
            Index1 = row.Index1;
            Index2 = row.Index2;
            Index3 = row.Index3;
            Index4 = row.Index4;
            Index5 = row.Index5;
        }

        // Return a value for an "Index" field in a case-insensitive fashion
        public string GetDisplayValue(string indexName)
        {
            // indexName must not be null, because ToLower is called on it. Lower-casing makes the
            // match case-insensitive, so "Index3" returns Index3. Any name that matches no case,
            // such as "index6", falls through to KeyColumn, just as "keycolumn" does.
            switch (indexName.ToLower())
            {
                case "index1":
                    return Index1;
                case "index2":
                    return Index2;
                case "index3":
                    return Index3;
                case "index4":
                    return Index4;
                case "index5":
                    return Index5;
                case "keycolumn":
                default:
                    return KeyColumn;
            }
        }
    }
}
