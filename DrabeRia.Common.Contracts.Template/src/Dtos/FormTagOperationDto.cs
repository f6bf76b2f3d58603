/*
 * Records one tag change on a form: the tag name, plus an optional CrudOperation, revision id and
 * auto tag ids.
 */
using DrabeRia.Common.Contracts.Template.Enums;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class FormTagOperationDto
	{
		public string Name { get; set; }
		public CrudOperation? Operation { get; set; }
		public virtual Guid? RevisionId { get; set; }
		public List<Guid> AutoTagIds { get; set; }
	}
}
