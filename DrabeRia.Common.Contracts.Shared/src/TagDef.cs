/*
 * Tag record of a name, an optional operation, an optional revision id and a list of auto-tag ids;
 * the last of these has no DataMember attribute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
	public class TagDef
	{
		[DataMember(Name = "n", EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Name = "o", EmitDefaultValue = false)]
		public virtual Operations? Operation { get; set; }

		[DataMember(Name = "rid", EmitDefaultValue = false)]
		public virtual Guid? RevisionId { get; set; }

		public List<Guid> AutoTagIds { get; set; }
	}
}
