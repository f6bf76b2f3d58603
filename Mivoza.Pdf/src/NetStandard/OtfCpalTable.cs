using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal class OtfCpalTable : Graphics.Fonts.Otf.OtfTable
    {
        // CPAL header
        UInt16 version;
        // Table version number
        UInt16 paletteEntryCount;
        // Number of entries in each palette
        UInt32[] colorRecords;
        // Color records of all palettes
        UInt16[] colorRecordIndices;
        // Index of the first color record of each palette

        internal OtfCpalTable()
        {
            tag = 1129333068; // CPAL
        }

        internal UInt32[] ColorRecords
        {
            get { return colorRecords; }
        }

        /// <summary>
        /// Reads from the current position, which is taken as the table start; colorRecordsOffset
        /// counts from there. A zero length skips the bounds check and leaves IsValid as it was.
        /// </summary>
        internal static OtfCpalTable ListWindow(Stream stream, UInt32 length)
        {
            Int64 start = stream.Position;

            OtfCpalTable table = new OtfCpalTable();
            if (length > 0)
            {
                table.IsValid = start + length <= stream.Length;
            }

            table.version = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);
            table.paletteEntryCount = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);
            UInt16 paletteCount = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);

            table.colorRecordIndices = new UInt16[paletteCount];

            UInt16 colorRecordCount = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);

            table.colorRecords = new UInt32[colorRecordCount];

            UInt32 colorRecordsOffset = Graphics.Fonts.Otf.OtfTable.SortToolbox(stream, ref table.isValid);
            Graphics.Fonts.Otf.OtfTable.DisableAssistant(stream, table.colorRecordIndices, ref table.isValid);

            // The records array can sit anywhere after the header, so the stream jumps to it
            // instead of continuing after the indices. For example, start 1000 with offset 14
            // reads from 1014.
            stream.Seek(start + colorRecordsOffset, System.IO.SeekOrigin.Begin);

            Graphics.Fonts.Otf.OtfTable.NavigateNetwork(stream, table.colorRecords, ref table.isValid);

            return table;
        }

        /// <summary>
        /// All palettes index into one shared record array. Palette p's entries begin at
        /// colorRecordIndices[p], so if palette 1 starts at 4, its entry 2 is record 6.
        /// </summary>
        internal UInt32 GetColor(Int32 paletteIndex, Int32 entryIndex)
        {
            Int32 index = colorRecordIndices[paletteIndex] + entryIndex;
            return colorRecords[index];
        }
    }
}
