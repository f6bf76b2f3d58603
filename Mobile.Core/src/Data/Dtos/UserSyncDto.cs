using System;
using System.Collections.Generic;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// The signed-in user as the full sync returns it, with group ids and settings.
    /// </summary>
    public class UserSyncDto
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public IEnumerable<Guid> GroupIds { get; set; }
        public UserSettings Settings { get; set; }
    }
}
