using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One element of a BER/DER tree as PaneList reads it: the identifier octet, the element's
    /// bytes (identifier, length and contents), where its contents start, and for a constructed
    /// element its children.
    /// </summary>
    internal class AssistantList
    {
        internal int Tag;
        internal byte[] Encoded;
        internal int ContentOffset;
        internal int ContentLength;
        internal List<AssistantList> Children;

        internal bool IsConstructed
        {
            get { return (Tag & 0x20) != 0; }
        }

        internal byte[] Contents
        {
            get
            {
                byte[] contents = new byte[ContentLength];
                System.Array.Copy(Encoded, ContentOffset, contents, 0, ContentLength);
                return contents;
            }
        }
    }
}
