/*
 * Reply that holds an optional employee Guid, which stays null when none is given.
 */
using System;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class WhoAreYouResponse : OfflineTransferMessage
    {
        public Guid? EmployeeId { get; set; }
    }
}
