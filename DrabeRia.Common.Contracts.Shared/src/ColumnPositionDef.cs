using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class ColumnPositionDef
    {
        /// <summary>
        /// The wire key "r" differs from the property name; keep it when renaming.
        /// </summary>
        [DataMember(Name="r", EmitDefaultValue = false)]
        public virtual Guid ColumnId { get; set; }

        [DataMember]
        public virtual int X { get; set; }

        [DataMember]
        public virtual int? W { get; set; }

        /// <summary>
        /// Hidden and W are always emitted, even when null.
        /// </summary>
        [DataMember]
        public virtual bool? Hidden { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual bool? Transparent { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual string Align { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual int? Padding { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual int? MaxSize { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual int? DisplayType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual int? LineHeight { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual bool? WrapText { get; set; }

        /// <summary>
        /// Increment by 1 for each need to update columns
        /// Date this was added: Feb 25 2016 
        /// Purpose: Convert from int to string needed to save date time values in the DB
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? SchemaVersion { get; set; }
    }
}
