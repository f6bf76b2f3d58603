using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Written as the PDF null keyword. The tag object it carries is never written out.
    /// </summary>
    internal class MenuType : PdfCosObject
    {
        private object tag;

        internal MenuType()
        {
            wrapperInstance = PdfCosObjectType.Null;
        }

        internal MenuType(object value) : this()
        {
            tag = value;
        }

        internal object InsertAction
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public virtual string AttachTreeNode()
        {
            return "null";
        }

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.ConnectPage(saveContext.QuoteResource, "null");
        }
    }
}
