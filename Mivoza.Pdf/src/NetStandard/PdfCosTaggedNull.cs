/*
 * Lets a null entry in the object graph carry any object, given to the constructor or set through
 * InsertAction, while Save and AttachTreeNode still produce plain null text.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Written as the PDF null keyword. The tag object it carries is never written out.
    /// </summary>
    internal class PdfCosTaggedNull : PdfCosObject
    {
        private object tag;

        internal PdfCosTaggedNull()
        {
            // With the Null type, the graph walks in PathFactory match none of their cases, so
            // they never descend into the tag.
            wrapperInstance = PdfCosObjectType.Null;
        }

        internal PdfCosTaggedNull(object value) : this()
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
            PdfTokenWriter.ConnectPage(saveContext.Stream, "null");
        }
    }
}
