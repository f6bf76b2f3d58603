/*
 * Places one field in a data layout section, found by FieldId, with a SortNumber, optional item
 * ids, checkbox group items, a formula bag, visibility and a border color. Every member except Id
 * has EmitDefaultValue false, so zero, Guid.Empty and null values are left out when written and
 * come back as the same defaults when read, e.g. a SortNumber of 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class DataLayoutPositionDef : IFormula, DefModel
    {
        [DataMember]
        public virtual Guid Id { get; set; }
        [DataMember(Name = "sn", EmitDefaultValue = false)]
        public virtual int SortNumber { get; set; }

        [DataMember(Name = "f", EmitDefaultValue = false)]
        public virtual Guid FieldId { get; set; }

        [DataMember(Name = "ict", EmitDefaultValue = false)]
        [Obsolete]
        public virtual Guid? ItemCollectionTemplateId { get; set; }

        [DataMember(Name = "ids", EmitDefaultValue = false)]
        public virtual List<Guid> ItemIds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual List<CheckBoxGroupItem> CheckBoxGroupItems { get; set; }

        [DataMember(Name = "form", EmitDefaultValue = false)]
        public virtual FormulaBag Formulas { get; set; }

        [DataMember(Name = "vis", EmitDefaultValue =false)]
        public virtual bool? Visible { get; set; }

        [DataMember(Name = "borderColor", EmitDefaultValue = false)]
        public virtual string BorderColor { get; set; }
        
    }
}
