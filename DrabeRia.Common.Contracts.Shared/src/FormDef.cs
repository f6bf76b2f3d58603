/*
 * Data-contract form record: template link, owning employee or group, dates held as strings,
 * location, field values, transfer history, tags and flags, mostly under short keys with
 * EmitDefaultValue false so default values are omitted. OwnerId is derived from EmployeeId and
 * GroupId, carries no DataMember, and is therefore computed on read rather than being part of the
 * contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class FormDef
    {
        /// <summary>
        /// No Name is given, so the key is "Id", and without EmitDefaultValue false it is written
        /// even when Guid.Empty.
        /// </summary>
        [DataMember]
        public virtual Guid Id { get; set; }

        [DataMember(Name = "n", EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        [DataMember(Name = "templateVersionId", EmitDefaultValue = false)]
        public virtual Guid? TemplateVersionId { get; set; }

        [DataMember(Name = "m", EmitDefaultValue = false)]
        public virtual bool? ManualNameOverride { get; set; }

        [DataMember(Name = "c", EmitDefaultValue = false)]
        public virtual string CompletedDate { get; set; }

        [DataMember(Name = "e", EmitDefaultValue = false)]
        public virtual Guid? EmployeeId { get; set; }

        [DataMember(Name = "g", EmitDefaultValue = false)]
        public virtual Guid? GroupId { get; set; }

        [DataMember(Name = "cb", EmitDefaultValue = false)]
        public virtual Guid? CreatedBy { get; set; }

        /// <summary>
        /// Unlike the nullable ids around it, TemplateId is a plain Guid, so Guid.Empty is treated
        /// as a default and omitted.
        /// </summary>
        [DataMember(Name = "t", EmitDefaultValue = false)]
        public virtual Guid TemplateId { get; set; }

        [DataMember(Name = "lt", EmitDefaultValue = false)]
        public virtual Double? Latitude { get; set; }

        [DataMember(Name = "lg", EmitDefaultValue = false)]
        public virtual Double? Longitude { get; set; }

        [DataMember(Name = "lu", EmitDefaultValue = false)]
        public virtual string LastUpdatedDate { get; set; }

        [DataMember(Name = "op", EmitDefaultValue = false)]
        public virtual Operations? Operation { get; set; }

        /// <summary>
        /// Same soft-delete rule as the other types here: the field is serialized directly and the
        /// setter stores only true.
        /// </summary>
        [DataMember(Name = "d", EmitDefaultValue = false)]
        private bool? _deleted = null;
        public virtual bool? Deleted
        {
            get { return _deleted; }
            set {
                if (value == true) {
                    _deleted = true;
                } else {
                    _deleted = null;
                }
            }
        }

        [DataMember(Name = "cd", EmitDefaultValue = false)]
        public string CreatedDate { get; set; }

        /// <summary>
        /// The initializer gives new instances an empty list; EmitDefaultValue false omits only
        /// null, so an empty list is still written as "v".
        /// </summary>
        [DataMember(Name = "v", EmitDefaultValue = false)]
        public virtual List<ValueDef> Values { get; set; } = new List<ValueDef>();

        [DataMember(Name = "lub", EmitDefaultValue = false)]
        public virtual Guid? LastUpdatedBy { get; set; }
        [DataMember(Name = "th", EmitDefaultValue = false)]
        public virtual List<TransferHistoryDef> TransferHistory { get; set; } = new List<TransferHistoryDef>();

        [DataMember(Name = "r", EmitDefaultValue = false)]
        public bool HasBeenReopened { get; set; }

        /// <summary>
        /// No Name is given, so the key is "SchemaVersion"; a value of 0 is omitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int SchemaVersion { get; set; }

        [DataMember(Name = "tg", EmitDefaultValue = false)]
        public virtual List<TagDef> Tags { get; set; } = new List<TagDef>();

        /// <summary>
        /// Employee ownership takes precedence: with both EmployeeId and GroupId set, OwnerId is
        /// the employee id; with neither set, it is Guid.Empty.
        /// </summary>
        public Guid OwnerId
        {
            get
            {
                if (EmployeeId != null)
                {
                    return EmployeeId.Value;
                }

                if (GroupId != null)
                {
                    return GroupId.Value;
                }

                return Guid.Empty;
            }
        }
    }
}
