using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One element of a BER/DER tree as BerReader.FindDialog reads it: its identifier
    /// (the raw identifier octets packed big-endian), the length of its contents, the size of its
    /// identifier and length octets, the element's bytes and, for a constructed element, the
    /// elements read from its contents.
    /// </summary>
    internal class BerElement
    {
        private int tag;
        private int contentLength;
        private int headerLength;
        private byte[] encoded;
        private List<BerElement> children;

        internal BerElement(int tag, int contentLength, int headerLength, byte[] encoded)
        {
            this.tag = tag;
            this.contentLength = contentLength;
            this.headerLength = headerLength;
            this.encoded = encoded;
            this.children = new List<BerElement>();
        }

        internal int Tag
        {
            get { return tag; }
        }

        /// <summary>
        /// The whole element: identifier, length and contents.
        /// </summary>
        internal byte[] Encoded
        {
            get { return encoded; }
        }

        /// <summary>
        /// The contents octets.
        /// </summary>
        internal byte[] Contents
        {
            get
            {
                byte[] contents = new byte[contentLength];
                System.Array.Copy(encoded, headerLength, contents, 0, contentLength);
                return contents;
            }
        }

        /// <summary>
        /// The elements inside a constructed element.
        /// </summary>
        internal List<BerElement> Children
        {
            get { return children; }
        }

        internal bool IsConstructed
        {
            get { return (encoded[0] & 0x20) != 0; }
        }
    }
}
