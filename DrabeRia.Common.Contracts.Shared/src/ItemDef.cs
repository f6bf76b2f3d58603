/*
 * Data contract for an item with a display name, a value, optional field, column and item template
 * Guids, a default flag and a sort number.
 */
using System;
using System.Runtime.Serialization;


namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class ItemDef : DefModel
    {
        /// <summary>
        /// Id keeps its own name and is always written, even when it is Guid.Empty.
        /// </summary>
        [DataMember]
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Every member from here on is written under a short name and left out when null.
        /// </summary>
        [DataMember(Name = "dn", EmitDefaultValue = false)]
        public virtual string DisplayName { get; set; }

        [DataMember(Name = "v", EmitDefaultValue = false)]
        public virtual string Value { get; set; }

        [DataMember(Name = "f", EmitDefaultValue = false)]
        public virtual Guid? FieldId { get; set; }

        [DataMember(Name = "c", EmitDefaultValue = false)]
        public virtual Guid? ColumnId { get; set; }

        /// <summary>
        /// Being nullable, IsDefault still writes an explicit false and omits only null, so unset
        /// stays distinct from false.
        /// </summary>
        [DataMember(Name = "d", EmitDefaultValue = false)]
        public virtual Boolean? IsDefault { get; set; }

        [DataMember(Name = "it", EmitDefaultValue = false)]
        public virtual Guid? ItemTemplateId { get; set; }

        [DataMember(Name = "s", EmitDefaultValue = false)]
        public virtual int? SortNumber { get; set; }

    }
}
