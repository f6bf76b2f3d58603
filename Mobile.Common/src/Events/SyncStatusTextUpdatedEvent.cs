/*
 * Reports sync progress as a text key with a running count out of a total.
 */
namespace Mobile.Common.Events
{
    public class SyncStatusTextUpdatedEvent : IEvent
    {
        public string InternationalKey { get; set; }

        public int RunningTally { get; set; }

        public int TotalCount { get; set; }
    }
}
