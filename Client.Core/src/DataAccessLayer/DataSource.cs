/*
 * Local SQLite record of a data source definition. One constructor fills it from the service
 * contract and clears Downloaded. CopyToSelf refreshes only the name and column list of an
 * existing record, so the sync and download flags keep their values.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class DataSource : TableItemWithId<DataSource>
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public string ColumnNames { get; set; }

        public bool CopyLocal { get; set; }

        public bool Downloaded { get; set; }

        // Soft Delete flag
        public bool? Deleted { get; set; }

        public string LastSyncTime { get; set; }

        public bool UpdateRequired { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool DownloadRequired { get; set; }

        public bool DownloadRowsRequired { get; set; }

        public string RowsSyncDate { get; set; }

        public bool DownloadingRows { get; set; }

        public bool FullSyncPending { get; set; }

	    public bool NewBlobAvailable { get; set; }

        /// <summary>
        /// Copies only Name and ColumnNames; Id and every sync, download and delete flag on this
        /// instance stay as they were.
        /// </summary>
        public void CopyToSelf(DataSource source)
        {
            Name = source.Name;
            ColumnNames = source.ColumnNames;
        }

        public DataSource() {}

        /// <summary>
        /// Id becomes the string form of the contract Id, and Downloaded is set to false
        /// explicitly; every other flag keeps its default.
        /// </summary>
        public DataSource(DataSourceDef source)
        {
            Id = source.Id.ToString();
            Name = source.Name;
            ColumnNames = source.ColumnNames;
            CopyLocal = source.CopyLocal;
            Downloaded = false;
        }
    }
}
