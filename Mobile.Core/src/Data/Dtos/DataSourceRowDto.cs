using System;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// A row with a DeletedDate marks a row removed on the server.
    /// </summary>
    public class DataSourceRowDto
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
        public DateTime LastUpdatedDate { get; set; }
        public DateTime? DeletedDate { get; set; }
    }
}
