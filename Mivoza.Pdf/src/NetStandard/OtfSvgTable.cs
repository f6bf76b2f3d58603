using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Mivoza.Pdf.NetStandard
{
    // The SVG table holds SVG documents for ranges of glyphs; each record of its document
    // list gives the first and last glyph ID and the offset and length of the document,
    // counted from the start of the list. A document may be stored gzip-compressed.
    internal class OtfSvgTable : Graphics.Fonts.Otf.OtfTable
    {
        // SVG header
        UInt16 version;
        // Table version number
        UInt16[] startGlyphIds;
        // First glyph ID of each document record
        UInt16[] endGlyphIds;
        // Last glyph ID of each document record
        Byte[][] documents;
        // SVG document of each record, as stored

        internal OtfSvgTable()
        {
            tag = 1398163232; // SVG
        }

        internal static OtfSvgTable Parse(Stream stream, UInt32 length)
        {
            Int64 start = stream.Position;

            OtfSvgTable table = new OtfSvgTable();
            if (length > 0)
            {
                table.IsValid = start + length <= stream.Length;
            }

            table.version = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);
            UInt32 documentListOffset = Graphics.Fonts.Otf.OtfTable.SortToolbox(stream, ref table.isValid);

            Int64 listStart = stream.Seek(start + documentListOffset, SeekOrigin.Begin);
            UInt16 recordCount = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);

            table.startGlyphIds = new UInt16[recordCount];
            table.endGlyphIds = new UInt16[recordCount];
            table.documents = new Byte[recordCount][];
            UInt32[] offsets = new UInt32[recordCount];
            UInt32[] lengths = new UInt32[recordCount];

            for (Int32 i = 0; i < recordCount; i++)
            {
                table.startGlyphIds[i] = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);
                table.endGlyphIds[i] = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);
                offsets[i] = Graphics.Fonts.Otf.OtfTable.SortToolbox(stream, ref table.isValid);
                lengths[i] = Graphics.Fonts.Otf.OtfTable.SortToolbox(stream, ref table.isValid);
            }

            // Records of several glyph ranges may share one document.
            Dictionary<UInt32, Byte[]> read = new Dictionary<UInt32, Byte[]>();
            for (Int32 i = 0; i < recordCount; i++)
            {
                Byte[] document;
                if (!read.TryGetValue(offsets[i], out document))
                {
                    stream.Seek(listStart + offsets[i], SeekOrigin.Begin);
                    Int64 available = Math.Max(0, stream.Length - stream.Position);
                    document = new Byte[Math.Min((Int64)lengths[i], available)];
                    Graphics.Fonts.Otf.OtfTable.EditWindow(stream, document, ref table.isValid);
                    read[offsets[i]] = document;
                }
                table.documents[i] = document;
            }

            return table;
        }

        // Returns the SVG document that draws the glyph, uncompressed, or null when the
        // table holds none for it. Records are sorted by glyph ID and do not overlap.
        internal Byte[] GetSvgDocument(UInt16 glyphId)
        {
            Int32 low = 0;
            Int32 high = startGlyphIds.Length - 1;
            while (low <= high)
            {
                Int32 middle = (low + high) / 2;
                if (glyphId < startGlyphIds[middle])
                {
                    high = middle - 1;
                }
                else if (glyphId > endGlyphIds[middle])
                {
                    low = middle + 1;
                }
                else
                {
                    return Decompress(documents[middle]);
                }
            }
            return null;
        }

        private static Byte[] Decompress(Byte[] document)
        {
            if (document.Length < 3 || document[0] != 0x1F || document[1] != 0x8B || document[2] != 0x08)
            {
                return document;
            }

            using (GZipStream gzip = new GZipStream(new MemoryStream(document), CompressionMode.Decompress))
            {
                MemoryStream result = new MemoryStream();
                gzip.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
