/*
 * Data-contract upgrade prompt with flags for upgrade and forced upgrade, plus a title, message
 * and URL. With EmitDefaultValue false, a false flag is omitted, so a missing "u" or "f" reads
 * back as false.
 */
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class ShouldUpgradeDef
    {
        [DataMember(Name = "u", EmitDefaultValue = false)]
        public virtual bool Upgrade { get; set; }

        [DataMember(Name = "f", EmitDefaultValue = false)]
        public virtual bool Force { get; set; }

        [DataMember(Name = "t", EmitDefaultValue = false)]
        public virtual string Title { get; set; }

        [DataMember(Name = "m", EmitDefaultValue = false)]
        public virtual string Message { get; set; }

        [DataMember(Name = "ur", EmitDefaultValue = false)]
        public virtual string Url { get; set; }
    }
}
