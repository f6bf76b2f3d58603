/*
 * SQLite record of a recently accessed item, keyed by Id, with an integer item type, access-date
 * text and an opened flag.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public  class RecentItem
    {
        [PrimaryKey]
        public string Id { get; set; }
        public int ItemType { get; set; }
        public string AccessDate { get; set; }
        public bool hasBeenOpened { get; set; }
    }
}
