/*
 * Message with no fields; its type alone carries its meaning.
 */
namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class CancelTransferRequest : OfflineTransferMessage
    {
    }
}
