/*
 * Message that pairs a file's JSON text with its raw bytes.
 */
namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class SendFileTransmitRequest : OfflineTransferMessage
    {
        public string FileJSON { get; set; }

        public byte[] data { get; set; }
    }
}
