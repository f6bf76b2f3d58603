/*
 * Bundles a form and a template with item collections and a map from user Guid to string.
 */
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class FormAndTemplateDto
	{
		public FormDto Form { get; set; }
		public TemplateDto Template { get; set; }
		public IEnumerable<ItemCollectionDto> ItemCollections { get; set; }
		public IDictionary<System.Guid, string> UserMap { get; set; }
	}
}
