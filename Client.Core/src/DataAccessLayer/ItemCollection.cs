/*
 * Stores an item collection contract as JSON text in Value, keyed by the contract Id, and ToDef
 * reads it back as a contract.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class ItemCollection
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Value { get; set; }

        public bool DownloadRequired { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool FullSyncPending { get; set; }

        public ItemCollection() {}

        public ItemCollection(ItemCollectionDef source)
        {
            Id = source.Id.ToString();
            // Null members are left out of the JSON, so after a round trip through ToDef they hold
            // whatever the contract type sets when it is created.
            Value = JsonConvert.SerializeObject(source, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        public ItemCollectionDef ToDef()
        {
            return JsonConvert.DeserializeObject<ItemCollectionDef>(Value);
        }
    }
}
