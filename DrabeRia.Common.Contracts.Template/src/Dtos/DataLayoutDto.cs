/*
 * Describes a data layout as a tree in which a layout holds tabs, each tab holds sections, each
 * section holds positions, and each position points at one field by FieldId. A position may also
 * list item ids or CheckBoxGroupItem entries. Tabs, sections and positions each carry a
 * SortNumber, an optional FormulaBag and a nullable Visible flag, so an unset value and false stay
 * distinct.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class DataLayoutDto : IHasId
	{
		public Guid Id { get; set; }
		public IList<DataLayoutTabDto> DataLayoutTabs { get; set; }
	}

	public class DataLayoutTabDto : IHasId
	{
		public Guid Id { get; set; }
		public Guid? PageId { get; set; }
		public string Name { get; set; }
		public int SortNumber { get; set; }
		public IList<DataLayoutSectionDto> Sections { get; set; }
		public FormulaBag Formulas { get; set; }
		public bool? Visible { get; set; }
	}

	public class DataLayoutSectionDto : IHasId
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int SortNumber { get; set; }
		public IList<DataLayoutPositionDto> Positions { get; set; }
		public FormulaBag Formulas { get; set; }
		public bool? Visible { get; set; }
	}

	public class DataLayoutPositionDto : IHasId
	{
		public Guid Id { get; set; }
		public int SortNumber { get; set; }
		public Guid FieldId { get; set; }
		/// <summary>
		/// Marked obsolete, so any reference to it produces a build warning; ItemIds is the
		/// list-based member beside it.
		/// </summary>
		[Obsolete]
		public Guid? ItemCollectionTemplateId { get; set; }
		public IList<Guid> ItemIds { get; set; }
		public IList<CheckBoxGroupItem> CheckBoxGroupItems { get; set; }
		public FormulaBag Formulas { get; set; }
		public bool? Visible { get; set; }
		public string BorderColor { get; set; }
	}

	public class CheckBoxGroupItem : IHasId
	{
		public Guid Id { get; set; }
		public Guid ItemId { get; set; }
	}
}
