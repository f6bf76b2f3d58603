/*
 * Mutable holder pairing a TiffFieldTag and a ToolbarType with one unsigned and one signed
 * integer; each property reads or writes its field directly with no checks.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class DatabaseOptions
    {
        private TiffFieldTag stream;

        private ToolbarType type;

        private uint unsignedValue;

        private int signedValue;

        /// <summary>
        /// Leaves all four fields at their type defaults until they are set.
        /// </summary>
        internal DatabaseOptions()
        {
        }

        internal TiffFieldTag AddStore
        {
            get { return stream; }

            set { stream = value; }
        }

        internal ToolbarType UnregisterResource
        {
            get { return type; }

            set { type = value; }
        }

        internal uint ReplaceBookmark
        {
            get { return unsignedValue; }

            set { unsignedValue = value; }
        }

        internal int QuoteActivity
        {
            get { return signedValue; }

            set { signedValue = value; }
        }
    }
}
