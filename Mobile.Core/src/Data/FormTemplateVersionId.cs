/*
 * Pairs a template id with a version id; the form variant adds a form id, passing the pair to the
 * base constructor.
 */
using System;
namespace Mobile.Core.Data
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

    public class FormTemplateVersionId : TemplateVersionId
    {
        /// <summary>
        /// The base constructor runs first, so the template and version ids are set before FormId.
        /// </summary>
        public FormTemplateVersionId(Guid formId, Guid templateId, Guid versionId) : base(templateId, versionId)
        {
            FormId = formId;
        }

        public Guid FormId { get; set; }
    }
}
