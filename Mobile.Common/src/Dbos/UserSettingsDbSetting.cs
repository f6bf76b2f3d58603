/*
 * Extends the shared UserSettings type with a download flag and optional update times for the
 * saved signature and initials.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using System;


namespace Mobile.Common.Dbos
{
    public class UserSettingsDbSetting : UserSettings
    {
        public bool DownloadRequired { get; set; }
        public DateTime? SignatureUpdatedDate { get; set; }
        public DateTime? InitialsUpdatedDate { get; set; }
    }
}
