/*
 * Message with no fields, so only its type tells it apart.
 */
namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class BadRequestResponse : OfflineTransferMessage
    {
    }
}
