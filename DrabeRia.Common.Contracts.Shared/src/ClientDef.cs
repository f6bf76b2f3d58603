/*
 * Plain settings record for a client account: subscription, sync timer, trial end, SSO flag,
 * branding image, inactivity timeout, attachment limits, locale and an open-ended feature
 * dictionary, with no attributes or behavior.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class ClientDef
    {
        public Guid Id { get; set; }
        public string Subscription { get; set; }
        public int SyncTimer { get; set; }
        public DateTime TrialEndDate { get; set; }
        public bool UsesSSO { get; set; }
        public string BrandingImageUrl { get; set; }
        public int InactivityTimeout { get; set; }
        /// <summary>
        /// Both attachment limits are nullable, so an unset limit stays distinct from an explicit
        /// zero.
        /// </summary>
        public int? AttachFilesMaxNumber { get; set; }
        public int? AttachFilesMaxSize { get; set; }
        public string Locale { get; set; }
        public Dictionary<string, object> Features { get; set; }
    }
}
