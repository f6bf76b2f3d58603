/*
 * Data-contract field values. ValueDef links a value to a FieldId and can carry a plain string,
 * date and time strings, a location, an operation and revision id, or Rows. Each RowDef numbers
 * its ColumnDef cells, and ColumnDef reuses ValueDef's keys "v", "dtv", "tv", "lt" and "lg" but
 * has no field, operation or revision members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class ValueDef : IValue
    {
        [DataMember(Name = "v", EmitDefaultValue = false)]
        public virtual string Value { get; set; }

        /// <summary>
        /// A plain Guid, so Guid.Empty is omitted, and a missing "f" reads back as Guid.Empty.
        /// </summary>
        [DataMember(Name = "f", EmitDefaultValue = false)]
        public virtual Guid FieldId
        {
            get;
            set;
        }

        [DataMember(Name = "r", EmitDefaultValue = false)]
        public virtual List<RowDef> Rows
        {
            get;
            set;
        }

        [DataMember(Name = "dtv", EmitDefaultValue = false)]
        public virtual string DateTimeValue { get; set; }

        [DataMember(Name = "tv", EmitDefaultValue = false)]
        public virtual string TimeValue { get; set; }

        [DataMember(Name = "op", EmitDefaultValue = false)]
        public virtual Operations? Operation { get; set; }

        [DataMember(Name = "lt", EmitDefaultValue = false)]
        public virtual Double? Latitude { get; set; }

        [DataMember(Name = "lg", EmitDefaultValue = false)]
        public virtual Double? Longitude { get; set; }

        [DataMember(Name = "rid", EmitDefaultValue = false)]
        public virtual Guid? RevisionId { get; set; }
    }

    [DataContract]
    public class RowDef
    {
        /// <summary>
        /// A RowNumber of 0 is a default and is omitted, so a missing "rn" reads back as 0.
        /// </summary>
        [DataMember(Name = "rn", EmitDefaultValue = false)]
        public virtual int RowNumber { get; set; }

        /// <summary>
        /// The initializer gives new rows an empty list, which is still written because only null
        /// is omitted.
        /// </summary>
        [DataMember(Name = "c", EmitDefaultValue = false)]
        public virtual List<ColumnDef> Columns { get; set; } = new List<ColumnDef>();
    }

    [DataContract]
    public class ColumnDef : IValue
	{
        /// <summary>
        /// A ColumnNumber of 0 is likewise omitted as a default.
        /// </summary>
        [DataMember(Name = "n", EmitDefaultValue = false)]
		public virtual int ColumnNumber {get;set;}

        [DataMember(Name = "v", EmitDefaultValue = false)]
		public virtual string Value {get;set;}

        [DataMember(Name = "dtv", EmitDefaultValue = false)]
		public virtual string DateTimeValue {get;set;}

        [DataMember(Name = "tv", EmitDefaultValue = false)]
		public virtual string TimeValue {get;set;}

        [DataMember(Name = "lt", EmitDefaultValue = false)]
        public virtual Double? Latitude { get; set; }

        [DataMember(Name = "lg", EmitDefaultValue = false)]
        public virtual Double? Longitude { get; set; }
	}
}
