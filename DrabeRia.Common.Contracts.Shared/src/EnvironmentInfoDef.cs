/*
 * Data-contract record of an API URL, gateway URL and environment name, serialized under their own
 * member names with null values still emitted.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class EnvironmentInfoDef
    {
        [DataMember]
        public virtual string ApiUrl { get; set; }
        [DataMember]
        public virtual string GatewayUrl { get; set; }
        [DataMember]
        public virtual string Environment { get; set; }
    }
}
