/*
 * Local SQLite record for an employee. A constructor fills it from the service contract and ToDef
 * turns it back into one, while CopyToSelf refreshes the personal details of an existing record.
 */
using System;
using System.Linq;
using DrabeRia.Common.Contracts.Shared.Types;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class Employee : Entity, TableItemWithId<Employee>
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        // Soft Delete flag
        public bool? Deleted { get; set; }
        public string RevisionId { get; set; }
        public string LastUpdatedDate { get; set; }
        public bool FullSyncPending { get; set; }
        /// <summary>
        ///     Default constructor
        /// </summary>
        public Employee() { }

        /// <summary>
        ///     Constructor enables setting data from WS data contracts.
        /// </summary>
        /// <param name="source">EmployeeDef</param>
        public Employee(EmployeeDef source)
        {
            // Only the id, name, username, phone and Deleted fields are set; RevisionId,
            // LastUpdatedDate and FullSyncPending keep their defaults.
            Id = source.Id.ToString();
            Username = source.Username;
            FirstName = source.FirstName;
            LastName = source.LastName;
            PhoneNumber = source.PhoneNumber;
            Deleted = source.Deleted;
        }

        /// <summary>
        /// Updates username, names and phone only; Id, Deleted and the revision and sync fields are
        /// left untouched.
        /// </summary>
        public void CopyToSelf(Employee source)
        {
            Username = source.Username;
            FirstName = source.FirstName;
            LastName = source.LastName;
            PhoneNumber = source.PhoneNumber;
        }

        /// <summary>
        /// Guid.Parse throws if Id is null or not a valid Guid. Deleted, RevisionId and
        /// LastUpdatedDate are not carried into the contract.
        /// </summary>
        public EmployeeDef ToDef()
        {
            return new EmployeeDef
            {
                Id = Guid.Parse(Id),
                FirstName = FirstName,
                LastName = LastName,
                PhoneNumber = PhoneNumber,
                Username = Username
            };
        }
    }
}
