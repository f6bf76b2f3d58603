/*
 * Data-contract transfer entry: optional source and destination ids, a date kept as a string, an
 * integer Type and comments. With EmitDefaultValue false, null ids, a null date or comments, and a
 * Type of 0 are left out.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class TransferHistoryDef
    {
        [DataMember(Name = "s", EmitDefaultValue = false)]
        public virtual Guid? SourceId { get; set; }

        [DataMember(Name = "d", EmitDefaultValue = false)]
        public virtual Guid? DestId { get; set; }

        [DataMember(Name = "dt", EmitDefaultValue = false)]
        public virtual string Date { get; set; }

        [DataMember(Name = "t", EmitDefaultValue = false)]
        public virtual int Type { get; set; }

        [DataMember(Name = "c", EmitDefaultValue = false)]
        public virtual string Comments { get; set; }
    }
}
