/*
 * Data contract linking an entry's own Guid to an item's Guid; both are written even when
 * Guid.Empty.
 */
using System.Runtime.Serialization;
using System;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class CheckBoxGroupItem
    {
        [DataMember]
        public Guid Id { get; set; }
        
        [DataMember]
        public Guid ItemId { get; set; }
    }
}
