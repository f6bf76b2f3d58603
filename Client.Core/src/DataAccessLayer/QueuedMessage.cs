/*
 * Local SQLite record of a queued message tied to a form. It holds addressing, sender display,
 * subject, text, domain, pages and time-offset fields, and ToDef converts it to the service
 * contract.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class QueuedMessage : TableItemWithId<QueuedMessage>
    {
        [PrimaryKey]
        public string Id { get; set; }      
        public string formId { get; set; }
        public string to { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
        public string displayFrom { get; set; }		
        public string subject { get; set; }
        public string text { get; set; }
        public string domain { get; set; }		
        public string pages { get; set; }	
        public string timeOffset { get; set; }
        public bool? Deleted { get; set; }

        /// <summary>
        /// Only the to field is copied; every other field keeps its current value.
        /// </summary>
        public void CopyToSelf(QueuedMessage source)
        {
            to = source.to;
        }

        /// <summary>
        /// Copies each message field across by the same name; Deleted is not passed to the
        /// contract.
        /// </summary>
        public QueuedMessageDef ToDef()
        {
            return new QueuedMessageDef
            {
                Id = Id,
                formId = formId,
                to = to,
                cc = cc,
                bcc = bcc,
                displayFrom = displayFrom,
                subject = subject,
                text = text,
                domain = domain,
                pages = pages,
                timeOffset = timeOffset
            };
        }
    }
}
