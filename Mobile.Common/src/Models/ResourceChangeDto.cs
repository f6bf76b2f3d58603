/*
 * Describes one change to a resource by id, type and operation as strings, with its time and an
 * untyped payload.
 */
using System;

namespace Mobile.Common.Models
{
    public class ResourceChangeDto
    {
        public string ResourceId { get; set; }
        public string ResourceType { get; set; }
        public string Operation { get; set; }
        public DateTime TimeStamp { get; set; }

        public object Data { get; set; }
    }
}
