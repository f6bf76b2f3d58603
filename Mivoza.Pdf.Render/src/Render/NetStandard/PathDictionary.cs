/*
 * Stores two 16-bit values, a PcitureInvoker kind and a further 16-bit value, all read-write.
 * ReplaceBookmark is the exception: it is computed on each read as the sum of the first two.
 * OpenTreeNode compares two instances by their AddStore values, which suits it for ascending
 * sorts.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal class PathDictionary
    {

        private ushort idLength;
        private ushort parentGenerator;
        private PcitureInvoker previousKeywords;
        private ushort childKeywords;

        /// <summary>
        /// Leaves every field at its default, which is zero or the first PcitureInvoker member.
        /// </summary>
        internal PathDictionary()
        {

        }

        internal PathDictionary(ushort idLength, ushort parentGenerator, PcitureInvoker previousKeywords, ushort childKeywords)
        {
            this.idLength = idLength;
            this.parentGenerator = parentGenerator;
            this.previousKeywords = previousKeywords;
            this.childKeywords = childKeywords;
        }

        internal ushort AddStore
        {
            get
            {
                return idLength;
            }
            set
            {
                idLength = value;
            }
        }

        internal ushort UnregisterResource
        {
            get
            {
                return parentGenerator;
            }
            set
            {
                parentGenerator = value;
            }
        }

        internal ushort ReplaceBookmark
        {
            get
            {
                // The ushort cast wraps sums above 65535, so 65000 + 1000 yields 464.
                return (ushort)(idLength + parentGenerator);
            }
        }

        internal PcitureInvoker QuoteActivity
        {
            get
            {
                return previousKeywords;
            }
            set
            {
                previousKeywords = value;
            }
        }

        internal ushort DetachBitmap
        {
            get
            {
                return childKeywords;
            }
            set
            {
                childKeywords = value;
            }
        }

        internal static int OpenTreeNode(PathDictionary idLength, PathDictionary parentGenerator)
        {
            // Both ushorts widen to int before the subtraction, so it cannot overflow: 5 and 9
            // give -4, which orders the first instance earlier.
            return idLength.AddStore - parentGenerator.AddStore;
        }
    }
}
