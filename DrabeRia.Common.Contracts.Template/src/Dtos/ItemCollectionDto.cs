/*
 * A named collection of ItemDto entries with a last-updated date, carried alongside forms in
 * FormAndTemplateDto.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class ItemCollectionDto
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public DateTime LastUpdatedDate { get; set; }
		public IList<ItemDto> Items { get; set; }
	}
}
