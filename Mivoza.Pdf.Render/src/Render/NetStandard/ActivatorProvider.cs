/*
 * Holds three unsigned 16-bit values that the constructor sets and read-write properties expose,
 * with no validation or derived state. Each property maps by position to a constructor argument:
 * UnregisterStream to the first, AddStore to the second and UnregisterResource to the third.
 * Callers must pass the arguments in that order.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal class ActivatorProvider
    {
        private ushort idLength;
        private ushort parentGenerator;
        private ushort previousKeywords;

        internal ActivatorProvider(ushort idLength, ushort parentGenerator, ushort previousKeywords)
        {
            this.idLength = idLength;
            this.parentGenerator = parentGenerator;
            this.previousKeywords = previousKeywords;
        }

        internal ushort UnregisterStream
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

        internal ushort AddStore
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

        internal ushort UnregisterResource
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
    }
}
