/*
 * Describes one change to a resource: its id and type, the operation, a timestamp and an untyped
 * payload.
 */
using System;
namespace Mobile.Core.Data.Dtos
{
    public class ResourceChangeDto
    {
        public string ResourceId { get; set; }
        public string ResourceType { get; set; }
        public string Operation { get; set; }
        public DateTime TimeStamp { get; set; }
        public object Data { get; set; }

        public ResourceChangeDto()
        {
        }
    }
}
