/*
 * Carries new sync and save intervals, both in seconds.
 */
namespace Mobile.Common.Events
{
    public class SyncSettingsChangedEvent : IEvent
    {
        public int SyncSeconds { get; set; }
        public int SaveSeconds { get; set; }
    }
}
