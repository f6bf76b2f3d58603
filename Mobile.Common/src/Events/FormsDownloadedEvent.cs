/*
 * Reports downloaded form ids; RecentForms marks a download of recent forms.
 */
using System;
using System.Collections.Generic;

namespace Mobile.Common.Events
{
    public class FormsDownloadedEvent : IEvent
    {
        public bool RecentForms { get; set; }
        public IEnumerable<Guid> UpdatedIds { get; set; }
    }
}
