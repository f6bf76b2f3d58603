/*
 * Plain update-status record: availability, an optional required date, an OS-upgrade version
 * string, a sequence of integers for notification cadence, and a cross-major-version flag.
 */
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class LegacySyncUpdateInfoDto
    {
        public bool UpdateAvailable { get; set; }
        public System.DateTime? UpdateRequiredDate { get; set; }
        public string NextVersionOsUpgrade { get; set; }
        public IEnumerable<int> NotificationCadence { get; set; }
        public bool CrossMajorVersions { get; set; }
    }
}
