/*
 * Maps one data-source row to the DataSourceRow table; DataSourceId links it to its DataSourceDbo,
 * and the row keeps a key column, a value and five string index columns beside its sync fields.
 */
using System;
using SQLite;

namespace Mobile.Common.Dbos
{
    [Table("DataSourceRow")]

    public class DataSourceRowDbo
    {
        public Guid Id { get; set; }

        public Guid DataSourceId { get; set; }

        public string KeyColumn { get; set; }

        public string Value { get; set; }

        public string Index1 { get; set; }

        public string Index2 { get; set; }

        public string Index3 { get; set; }

        public string Index4 { get; set; }

        public string Index5 { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool FullSyncPending { get; set; }

        public bool? Deleted { get; set; }

        public string UniqueVersionId { get; set; }

        public bool UpdatedSinceSync { get; set; }


    }
}
