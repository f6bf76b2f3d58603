using System;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// This device as sent to and returned by the sync service; LoggingIn tells a login sync from a logged-in one.
    /// </summary>
    public class DeviceDto
    {
        public Guid Id { get; set; }
        public string SerialNumber { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public string Platform { get; set; }
        public int DeviceType { get; set; }
        public string Version { get; set; }
        public string AppVersion { get; set; }
        public bool IsActive { get; set; }
        public bool LoggingIn { get; set; }
    }
}
