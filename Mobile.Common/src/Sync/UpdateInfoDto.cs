/*
 * Describes an app update: optional deadline, OS upgrade note, integer notification cadence and a
 * cross-major-version flag.
 */
using System;
using System.Collections.Generic;

namespace Mobile.Common.Sync
{
    public class UpdateInfoDto
    {
        public bool UpdateAvailable { get; set; }
        public DateTime? UpdateRequiredDate { get; set; }
        public string NextVersionOsUpgrade { get; set; }
        public IEnumerable<int> NotificationCadence { get; set; }
        public bool CrossMajorVersions { get; set; }
    }
}
