/*
 * JSON-mapped transfer record: an optional destination id, a date kept as a string, and an integer
 * type.
 */
using System;
using Newtonsoft.Json;

namespace Client.Core
{
    public class TransferHistory
    {
        [JsonProperty("destId")]
        public Guid? DestId { get; set; }

        [JsonProperty("date")]
        public virtual string Date { get; set; }

        [JsonProperty("type")]
        public virtual Int32 Type { get; set; }
    }
}
