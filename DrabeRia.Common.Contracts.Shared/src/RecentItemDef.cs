/*
 * Data-contract pair of an id and a last-updated DateTime under keys "i" and "d", both always
 * emitted.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class RecentItemDef
    {
        [DataMember(Name = "i")]
        public Guid Id { get; set; }

        [DataMember(Name = "d")]
        public DateTime LastUpdatedDate { get; set; }
    }
}
