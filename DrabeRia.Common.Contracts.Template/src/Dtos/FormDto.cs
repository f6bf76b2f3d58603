/*
 * Carries a form record: its identity, version and audit fields, a location, and lists of values,
 * transfer history and tag operations. It also exposes a derived OwnerId.
 */
using DrabeRia.Common.Contracts.Template.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class FormDto : IHasId
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public Guid? TemplateVersionId { get; set; }
		public Guid? VersionId { get; set; }
		public int? VersionNumber { get; set; }
		public int? LatestVersionNumber { get; set; }
		public bool? ManualNameOverride { get; set; }
		public DateTime? CompletedDate { get; set; }
		public Guid? UserId { get; set; }
		public Guid? GroupId { get; set; }
		public Guid TemplateId { get; set; }
		public string WorkflowJobId { get; set; }
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
		public CrudOperation? Operation { get; set; }
		public bool HasBeenReopened { get; set; }
		public int SchemaVersion { get; set; }
		public Guid? LastUpdatedBy { get; set; }
		public DateTime? LastUpdatedDate { get; set; }
		public Guid? CreatedBy { get; set; }
		public DateTime? CreatedDate { get; set; }
		public DateTime? DeletedDate { get; set; }
		public Guid ClientId { get; set; }

		/// <summary>
		/// These three lists start empty rather than null, so a new FormDto can be appended to
		/// directly; a caller can still assign null to them.
		/// </summary>
		public IList<ValueDto> Values { get; set; } = new List<ValueDto>();
		public IList<TransferHistoryDto> TransferHistory { get; set; } = new List<TransferHistoryDto>();
		public IList<FormTagOperationDto> Tags { get; set; } = new List<FormTagOperationDto>();
		public Dictionary<string, object> TransientData { get; set; }

		/// <summary>
		/// Derived rather than stored: it returns UserId if set, else GroupId, else Guid.Empty. For
		/// example, UserId null and GroupId g gives g. JsonIgnore keeps it out of Newtonsoft.Json
		/// output and input.
		/// </summary>
		[JsonIgnore]
		public Guid OwnerId
		{
			get { return UserId ?? GroupId ?? System.Guid.Empty; }
		}
	}
}
