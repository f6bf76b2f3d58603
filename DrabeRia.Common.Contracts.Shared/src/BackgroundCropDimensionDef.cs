/*
 * Data contract holding four optional integers X, Y, W and H plus a page number serialized under
 * the short name "p".
 */
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class BackgroundCropDimensionDef
    {
        [DataMember]
        public virtual int? X { get; set; }

        [DataMember]
        public virtual int? Y { get; set; }

        [DataMember]
        public virtual int? W { get; set; }

        [DataMember]
        public virtual int? H { get; set; }

        /// <summary>
        /// EmitDefaultValue false leaves "p" out when PageNumber is 0, and a missing "p"
        /// deserializes back to 0.
        /// </summary>
        [DataMember(Name = "p", EmitDefaultValue = false)]
        public virtual int PageNumber { get; set; }
    }
}
