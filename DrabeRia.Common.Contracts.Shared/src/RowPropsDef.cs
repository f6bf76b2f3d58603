/*
 * Gives one row, keyed by RowNumber on the wire as r, an optional height H.
 */
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class RowPropsDef
    {
        [DataMember(Name = "r")]
        public virtual int RowNumber { get; set; }
        [DataMember]
        public virtual double? H { get; set; }
    }
}
