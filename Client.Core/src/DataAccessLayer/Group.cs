/*
 * Local SQLite record for a group, filled from the service contract by one constructor; CopyToSelf
 * refreshes only the name.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class Group : Entity, TableItemWithId<Group>
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public bool? Deleted { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool FullSyncPending { get; set; }

        public Group() {}

        /// <summary>
        /// Copies the Id as a string, the name and the nullable Deleted flag; LastUpdatedDate and
        /// FullSyncPending stay at their defaults.
        /// </summary>
        public Group(GroupDef source)
        {
            Id = source.Id.ToString();
            Name = source.Name;
            Deleted = source.Deleted;
        }

        public void CopyToSelf(Group source)
        {
            Name = source.Name;
        }
    }
}
