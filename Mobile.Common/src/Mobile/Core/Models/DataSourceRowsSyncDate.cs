/*
 * Pairs a data source id with its rows' sync time, held as a string.
 */
using System;

namespace Mobile.Core.Models
{
    public class DataSourceRowsSyncDate
    {
        public Guid DataSourceId { get; set; }
        public string RowsSyncDate { get; set; }
    }
}
