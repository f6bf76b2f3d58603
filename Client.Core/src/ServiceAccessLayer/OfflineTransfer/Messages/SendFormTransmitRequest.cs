/*
 * Message that carries a form's id as a string, plus its JSON text.
 */
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class SendFormTransmitRequest : OfflineTransferMessage
    {
        public string FormId { get; set; }

        public string FormJSON { get; set; }
    }
}
