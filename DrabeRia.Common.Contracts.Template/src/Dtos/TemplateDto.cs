/*
 * Represents a template: its metadata, versioning, folder and files, plus the fields, pages, data
 * layouts, actions, auto tags and named functions it lists, and its default field display
 * settings.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class TemplateDto : IHasId
	{
		/// <summary>
		/// Backing field for Deleted. It keeps false as set, but the getter does not report it.
		/// </summary>
		private bool? _deleted;

		public Guid Id { get; set; }
		public string Name { get; set; }
		public Guid? VersionId { get; set; }
		public int? VersionNumber { get; set; }
		public bool UnpublishedChanges { get; set; }
		public string DefaultFormName { get; set; }
		public string RawDefaultFormName { get; set; }
		public bool HideTemplate { get; set; }
		public IList<PrintConfigDto> PrintConfigs { get; set; }
		public bool PdfExportUseVisible { get; set; }
		public Guid FileId { get; set; }
		public IList<FieldDto> Fields { get; set; }
		public IList<PageDto> Pages { get; set; }
		public IList<DataLayoutDto> DataLayouts { get; set; }
		public IList<ActionDto> Actions { get; set; }
		public string FolderName { get; set; }
		public Guid? FolderId { get; set; }
		public IList<FileDto> Files { get; set; }
		public int SyncLevel { get; set; }
		public DateTime LastUpdatedDate { get; set; }
		public Guid? IdentifierFieldId { get; set; }
		public bool? Deleted
		{
			// Only true is reported; false and null both read as null. For example, a template
			// given Deleted = false reads Deleted == null.
			get { return _deleted == true ? _deleted : null; }
			set { _deleted = value; }
		}
		public int SchemaVersion { get; set; }
		public bool? IsDemo { get; set; }
		public bool? OnboardingTemplate { get; set; }
		public IList<AutoTag> AutoTags { get; set; }
		public IList<NamedFunction> NamedFunctions { get; set; }
		public string RequiredBackgroundColor { get; set; }
		public DefaultFieldDisplaySettings DefaultFieldDisplaySettings { get; set; }
	}
}
