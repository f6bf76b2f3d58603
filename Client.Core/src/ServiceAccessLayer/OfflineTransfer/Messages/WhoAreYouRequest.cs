/*
 * Message with no fields, identified only by its type.
 */
namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class WhoAreYouRequest : OfflineTransferMessage
    {
    }
}
