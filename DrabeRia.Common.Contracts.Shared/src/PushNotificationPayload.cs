/*
 * Data-contract push payload of a title, a message and a form instance id under keys "t", "m" and
 * "f"; null strings and a Guid.Empty id are left out.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class PushNotificationPayload
    {
        [DataMember(Name = "t", EmitDefaultValue = false)]
        public string Title { get; set; }

        [DataMember(Name = "m", EmitDefaultValue = false)]
        public string Message { get; set; }

        [DataMember(Name = "f", EmitDefaultValue = false)]
        public Guid FormInstanceId { get; set; }
    }
}
