/*
 * Generic data-contract wrapper that pairs an OperationResultStatus with a payload of type T, both
 * set by its single two-argument constructor.
 */
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared
{
    [DataContract]
    public class OperationResult<T>
    {
        [DataMember]
        public OperationResultStatus Status { get; set; }
        
        [DataMember]
        public T Entity { get; set; }

        public OperationResult(OperationResultStatus status, T entity)
        {
            Status = status;
            Entity = entity;
        }
    }
}
