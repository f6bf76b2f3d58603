/*
 * Lists uploaded form ids, starting as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

namespace Mobile.Common.Events
{
    public class FormsUploadedEvent : IEvent
    {
        public IEnumerable<Guid> UpdatedIds { get; set; } = new List<Guid>();
    }
}
