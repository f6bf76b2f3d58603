/*
 * Holds a template id and an optional version id as Guids, parsed from strings.
 */
using System;

namespace Client.Core.DataAccessLayer
{
    public class TemplateAndVersionIds
    {
        public TemplateAndVersionIds()
        {
        }

        /// <summary>
        /// Strings that fail to parse do not throw: TemplateId keeps its default Guid and VersionId
        /// stays null.
        /// </summary>
        public TemplateAndVersionIds(string templateId, string versionId)
        {
            if (Guid.TryParse(templateId, out var tempId))
            {
                TemplateId = tempId;
            }

            if (Guid.TryParse(versionId, out var verId))
            {
                VersionId = verId;
            }
        }

        public Guid TemplateId { get; set; }

        public Guid? VersionId { get; set; }
    }
}
