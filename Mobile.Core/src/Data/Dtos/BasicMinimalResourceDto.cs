using System;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Id, name and date of a tag, folder or group, as the minimal downloads return them.
    /// </summary>
    public class BasicMinimalResourceDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime LastUpdatedDate { get; set; }
    }
}
