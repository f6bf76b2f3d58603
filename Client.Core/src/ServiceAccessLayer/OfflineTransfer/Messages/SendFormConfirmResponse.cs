/*
 * Reply that carries one OfflineTransferManagerStates code and a list of file id strings.
 */
using System.Collections.Generic;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    
    public class SendFormConfirmResponse : OfflineTransferMessage
    {
        public OfflineTransferManagerStates ReasonCode { get; set; }
        public List<string> NeededFileIds { get; set; } 
    }
}
