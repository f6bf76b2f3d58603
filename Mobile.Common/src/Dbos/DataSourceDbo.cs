/*
 * Maps a data source to the DataSource table through the sqlite-net Table attribute, with its
 * name, column list, string-held timestamps and flags tracking the download and sync of the source
 * and its rows.
 */
using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    [Table("DataSource")]
    public class DataSourceDbo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ColumnNames { get; set; }

        public bool CopyLocal { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool DownloadRequired { get; set; }

        public bool DownloadRowsRequired { get; set; }

        public string RowsSyncDate { get; set; }

        public bool NewBlobAvailable { get; set; }

        public bool DownloadingRows { get; set; }

        public bool FullSyncPending { get; set; }

        public bool Downloaded { get; set; }

        /// <summary>
        /// Nullable, so this column can hold no value as well as true or false.
        /// </summary>
        public bool? Deleted { get; set; }

        public string LastSyncTime { get; set; }

        public bool UpdateRequired { get; set; }
    }
}
