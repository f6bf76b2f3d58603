/*
 * Extends a template-and-version id pair with the form that uses it, passing the pair to the base
 * constructor.
 */
using System;

namespace Mobile.Common.Models
{
    public class FormTemplateVersionId : TemplateVersionId
    {
        public FormTemplateVersionId(Guid formId, Guid templateId, Guid versionId)
        : base(templateId, versionId)
        {
            FormId = formId;
        }

        public Guid FormId { get; set; }
    }
}
