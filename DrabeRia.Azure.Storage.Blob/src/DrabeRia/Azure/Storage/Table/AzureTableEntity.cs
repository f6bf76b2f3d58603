namespace DrabeRia.Azure.Storage.Table
{
    /// <summary>
    /// Base of the entities kept through IAzureTableStorage. An entity is found by its partition
    /// and row keys.
    /// </summary>
    public class AzureTableEntity
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
    }
}
