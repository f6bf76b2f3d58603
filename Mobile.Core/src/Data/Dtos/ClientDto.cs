using System;
using System.Collections.Generic;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Account sent by the sync service; Features holds the switches such as newsync, newdatasourcesync and syncsignalr.
    /// </summary>
    public class ClientDto
    {
        public string Subscription { get; set; }
        public DateTime TrialEndDate { get; set; }
        public int SyncTimer { get; set; }
        public string BrandingImageUrl { get; set; }
        public string Locale { get; set; }
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
        public Dictionary<string, object> Features { get; set; }
    }
}
