/*
 * Reports template adds and updates as TemplateDbo rows and deletes as ids; each list starts
 * empty, so an unset part enumerates as nothing.
 */
using Mobile.Common.Dbos;
using System;
using System.Collections.Generic;

namespace Mobile.Common.Events
{
    public class TemplatesChangedEvent : IEvent
    {
        public IEnumerable<TemplateDbo> Adds { get; set; } = new List<TemplateDbo>();
        public IEnumerable<TemplateDbo> Updates { get; set; } = new List<TemplateDbo>();
        public IEnumerable<Guid> Deletes { get; set; } = new List<Guid>();
    }
}
