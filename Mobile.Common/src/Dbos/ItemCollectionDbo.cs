/*
 * Maps an item collection to the ItemCollection table, its content held as one string with
 * download and sync flags.
 */
using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    [Table("ItemCollection")]
    public class ItemCollectionDbo
    {
        public Guid Id { get; set; }

        public string Value { get; set; }

        public bool DownloadRequired { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool FullSyncPending { get; set; }
    }
}
