namespace Mivoza.Pdf.Render.NetStandard
{
    class CffCharset
    {
        internal uint format;

        internal ushort[] sids;

        internal ushort[] glyphIndexes;

        internal uint maxCode;

        /// <summary>
        /// Initializes an instance of CffCharset class
        /// </summary>
        public CffCharset()
        {
        }

        /// <summary>
        /// Returns the table entry for the given code, or 0 when the code is out of range.
        /// </summary>
        internal ushort GetGlyphIndex(ushort code)
        {
            ushort entry = 0;
            if (code <= maxCode)
            {
                entry = glyphIndexes[code];
            }
            return entry;
        }
    }
}
