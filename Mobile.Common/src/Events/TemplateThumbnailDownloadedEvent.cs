/*
 * Names, through its constructor, the template whose thumbnail finished downloading.
 */
using System;

namespace Mobile.Common.Events
{
    public class TemplateThumbnailDownloadedEvent : IEvent
    {
        public TemplateThumbnailDownloadedEvent(Guid templateId)
        {
            TemplateId = templateId;
        }

        public Guid TemplateId { get; set; }
    }
}
