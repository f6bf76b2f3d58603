namespace Mivoza.Pdf.NetStandard
{
    using System;
    using System.IO;
    using Mivoza.Pdf.Core;

    /// <summary>
    /// Defines a StreamBuilder that provides constant context for new instances of the StreamBuilder class.
    /// </summary>
    internal class PfbStreamBuilder
    {
        /// <summary>
        /// Build a pdf stream
        /// </summary>
        /// <param name="pfbStream">the pfb file stream to build pdf stream from.</param>
        /// <param name="lengths">the lengths of sections(L1, L2, L3).</param>
        internal static PdfBlockStream RebuildControl(Stream pfbStream, out int[] lengths)
        {
            int pfbStreamLength = (int)pfbStream.Length;

            int length = 0;
            PdfBlockStream fontStream = new PdfBlockStream();
            lengths = new int[3];

            byte[] types = { 0x01, 0x02, 0x01 };

            for (int i = 0; i < 3; i++)
            {
                // check the marker
                if (pfbStream.ReadByte() != 0x80)
                {
                    throw new Exception("Section " + i + " identifier is invalid in PDF stream");
                }

                // check the type
                if (pfbStream.ReadByte() != types[i])
                {
                    throw new Exception("Section " + i + " type is invalid in PFB stream");
                }

                // get segment length
                length = pfbStream.ReadByte();
                length += pfbStream.ReadByte() << 8;
                length += pfbStream.ReadByte() << 16;
                length += pfbStream.ReadByte() << 24;

                lengths[i] = length;

                // load the data
                int currentLength = length;
                if (i == 2)
                {
                    currentLength = pfbStreamLength - 18 - lengths[0] - lengths[1];
                }

                byte[] buf = new byte[currentLength];
                int size = pfbStream.ReadAtLeast(buf, buf.Length, false);

                // write in the decoded stream
                fontStream.Write(buf, 0, size);
            }

            return fontStream;
        }
    }
}
