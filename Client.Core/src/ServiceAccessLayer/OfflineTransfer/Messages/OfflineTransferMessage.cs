/*
 * Empty base class from which every message type here derives.
 */
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class OfflineTransferMessage
    {
    }
}
