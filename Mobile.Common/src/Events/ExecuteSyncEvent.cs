/*
 * Requests a sync of one ExecuteSyncType, with its trigger, urgency and off-Wi-Fi flags, and
 * optional resource changes.
 */
using Mobile.Common.Enums;
using Mobile.Common.Models;
using System.Collections.Generic;

namespace Mobile.Common.Events
{
    public class ExecuteSyncEvent : IEvent
    {
        public ExecuteSyncType SyncType { get; set; }
        public bool RunAsap { get; set; }
        public SyncTrigger TriggeredBy { get; set; }
        public bool ForceRunIfNotOnWifi { get; set; }
        public IEnumerable<ResourceChangeDto> ResourceChanges { get; set; }
    }
}
