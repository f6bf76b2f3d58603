/*
 * Asynchronous contract for entities of type T, which must derive from AzureTableEntity and have a
 * parameterless constructor. Entities are addressed by partition and row keys, with extra
 * Guid-keyed lookups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DrabeRia.Azure.Storage.Table
{
    public interface IAzureTableStorage<T> where T : AzureTableEntity, new()
    {
        Task Delete(string partitionKey, string rowKey);
        Task<T> GetItem(string partitionKey, string rowKey);
        Task<T> GetItem(Guid partitionKey, Guid rowKey);
        Task<T> GetItem(Guid partitionKey, string rowKey);
        Task<List<T>> GetList();
        Task<List<T>> GetList(string partitionKey);
        Task Insert(T item);
        Task Update(T item);
        Task Upsert(T item);
    }
}
