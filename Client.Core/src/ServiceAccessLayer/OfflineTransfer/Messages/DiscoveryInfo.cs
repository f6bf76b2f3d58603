/*
 * Message whose only content is a single Guid identifier.
 */
using System;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class DiscoveryInfo : OfflineTransferMessage
    {
        public Guid Id { get; set; }
    }
}
