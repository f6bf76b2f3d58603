/*
 * Message that describes a form offered by a sender: the sender, form and template Guids, the
 * form's name, and a list of File records that go with it.
 */
using Client.Core.DataAccessLayer;
using System.Collections.Generic;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer.Messages
{
    public class SendFormConfirmRequest : OfflineTransferMessage
    {
        public System.Guid SenderId { get; set; }
        public System.Guid FormId { get; set; }
        public string FormName { get; set; }
        public System.Guid TemplateId { get; set; }
        public List<File> IncomingFiles { get; set; }

    }
}
