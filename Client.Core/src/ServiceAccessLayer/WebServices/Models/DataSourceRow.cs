/*
 * Holds one data source row: its id, an optional data source id and deleted date, a key column, a
 * value and five index strings.
 */
using System;

namespace Client.Core.ServiceAccessLayer.WebServices.Models
{
    public class DataSourceRow
    {
        public Guid Id { get; set; }
        public Guid? DataSourceId { get; set; }
        public string KeyColumn { get; set; }
        public string Value { get; set; }
        public DateTime? DeletedDate { get; set; }
        public string Index1 { get; set; }
        public string Index2 { get; set; }
        public string Index3 { get; set; }
        public string Index4 { get; set; }
        public string Index5 { get; set; }
    }
}
