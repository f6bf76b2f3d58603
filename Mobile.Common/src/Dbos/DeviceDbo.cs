/*
 * Holds a device's identity, platform details, access flags and auth token; it has no sqlite-net
 * Table attribute, unlike most classes in this folder.
 */
using System;

namespace Mobile.Common.Dbos
{
    public class DeviceDbo
    {
        public Guid Id { get; set; }

        public string SerialNumber { get; set; }

        public bool IsActive { get; set; }

        public string Name { get; set; }

        public string Model { get; set; }

        public string Platform { get; set; }

        public string Version { get; set; }

        public int Type { get; set; }

        public bool RevokeAccess { get; set; }

        public string AuthToken { get; set; }
    }
}
