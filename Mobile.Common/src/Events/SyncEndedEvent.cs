/*
 * Reports a sync's final state; LastSync is stamped with local time when the event is constructed,
 * not when it is handled.
 */
using Mobile.Common.Enums;
using System;

namespace Mobile.Common.Events
{
    public class SyncEndedEvent : IEvent
    {
        public DateTime LastSync { get; set; } = DateTime.Now;

        public SyncEndedEvent(SyncStatusStates state)
        {
            State = state;
        }

        public SyncStatusStates State { get; set; }
    }
}
