/*
 * Data-contract group record of an id, a name serialized under key "u", and a soft-delete flag
 * whose setter stores only true, so "d" appears just for deleted groups.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class GroupDef
    {
        /// <summary>
        /// With EmitDefaultValue false, a Guid.Empty id is omitted.
        /// </summary>
        [DataMember(Name = "i", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "u", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "d", EmitDefaultValue = false)]
        private bool? _deleted = null;
        public virtual bool? Deleted
        {
            get { return _deleted; }
            set
            {
                if (value == true)
                {
                    _deleted = true;
                }
                else
                {
                    _deleted = null;
                }
            }
        }
    }
}
