/*
 * Plain device record: id, auth token, descriptive strings, a numeric Type, and flags for active
 * state and revoked access, with no attributes or behavior.
 */
using System;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class DeviceDef 
    {
        public Guid Id { get; set; }
        public string AuthToken { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public string Platform { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
        public int Type { get; set; }
        public bool IsActive { get; set; }
        public bool RevokeAccess { get; set; }
    }
}
