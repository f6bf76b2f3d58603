/*
 * Plain record of a queued message: id, form id, to, cc and bcc lists, display sender, subject,
 * text, domain, pages and a time offset, all held as strings. The lower-case property names carry
 * no attributes, so a serializer with default settings uses them exactly as written, and pages and
 * timeOffset stay text rather than numbers.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class QueuedMessageDef
    {

        public virtual string Id
        {
            get;
            set;
        }

        public virtual string formId
        {
            get;
            set;
        }

        public virtual string to
        {
            get;
            set;
        }

        public virtual string cc
        {
            get;
            set;
        }

        public virtual string bcc
        {
            get;
            set;
        }

        public virtual string displayFrom
        {
            get;
            set;
        }

        public virtual string subject
        {
            get;
            set;
        }

        public virtual string text
        {
            get;
            set;
        }

        public virtual string domain
        {
            get;
            set;
        }

        public virtual string pages
        {
            get;
            set;
        }

        public virtual string timeOffset
        {
            get;
            set;
        }
    }
}
