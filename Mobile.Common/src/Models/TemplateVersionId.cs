/*
 * Identifies a template version by template and version ids; the parameterless constructor leaves
 * both at their default until set.
 */
using System;

namespace Mobile.Common.Models
{
    public class TemplateVersionId
    {
        public TemplateVersionId()
        {
        }

        public TemplateVersionId(Guid templateId, Guid versionId)
        {
            TemplateId = templateId;
            VersionId = versionId;
        }

        public Guid TemplateId { get; set; }
        public Guid VersionId { get; set; }
    }
}
