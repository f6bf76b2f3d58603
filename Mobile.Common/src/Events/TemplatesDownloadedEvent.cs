/*
 * Signals finished template downloads; RecentTemplates marks recent ones.
 */
namespace Mobile.Common.Events
{
    public class TemplatesDownloadedEvent : IEvent
    {
        public bool RecentTemplates { get; set; }
    }
}
