/*
 * Message whose only content is one boolean Success flag.
 */
namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class SendFormTransmitResponse : OfflineTransferMessage
    {
        public bool Success { get; set; }
    }
}
