using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    // The CBDT table holds the color bitmap data of the glyphs; the data of a glyph
    // is read at the offset and in the image format given by the CBLC table.
    internal class OtfCbdtTable : Graphics.Fonts.Otf.OtfTable
    {
        const Int32 SHORTOFFSETMULTIPLIER = 4;
        MemoryStream memStream;
        // A memory stream for reading from the table
        // binary data.

        internal OtfCbdtTable()
        {
            tag = 1128416340; // CBDT
        }

        internal static OtfCbdtTable Parse(Stream stream, UInt32 length)
        {
            Int64 start = stream.Position;

            OtfCbdtTable table = new OtfCbdtTable();
            if (length > 0)
            {
                table.IsValid = start + length <= stream.Length;
            }

            Int64 available = Math.Max(0, stream.Length - start);
            table.tableData = new Byte[Math.Min((Int64)length, available)];
            Int32 bytesRead = stream.Read(table.tableData, 0, table.tableData.Length);

            table.memStream = new MemoryStream(table.tableData);

            return table;
        }


        // Reads the bitmap data of a glyph at the given offset in the given image format
        internal Byte[] GetGlyphImage(UInt32 offset, UInt16 imageFormat, out OtfSmallGlyphMetrics smallMetrics, out OtfBigGlyphMetrics bigMetrics)
        {
            smallMetrics = null;
            bigMetrics = null;
            Byte[] imageData = null;
            bool valid = true;
            memStream.Seek(offset, SeekOrigin.Begin); // Seek to the wanted position in the memstream.

            // Do the parsing if needed.
            switch (imageFormat)
            {
                case 17:
                    smallMetrics = OtfSmallGlyphMetrics.Parse(memStream, 0);
                    imageData = AllocateImageData(ref valid);
                    Int32 smallRead = memStream.Read(imageData, 0, imageData.Length);
                    break;

                case 18:
                    bigMetrics = OtfBigGlyphMetrics.Parse(memStream, 0);
                    imageData = AllocateImageData(ref valid);
                    memStream.Read(imageData, 0, imageData.Length);
                    break;

                case 19:
                    imageData = AllocateImageData(ref valid);
                    Int32 dataRead = memStream.Read(imageData, 0, imageData.Length);
                    break;
            }

            return imageData;
        }

        // Reads the data length and allocates a buffer no larger than the table data left
        private Byte[] AllocateImageData(ref bool valid)
        {
            UInt32 dataLength = Graphics.Fonts.Otf.OtfTable.SortToolbox(memStream, ref valid);
            Int64 remaining = Math.Max(0, memStream.Length - memStream.Position);
            if (dataLength > remaining)
            {
                valid = false;
                dataLength = (UInt32)remaining;
            }
            return new Byte[dataLength];
        }
    }
}
