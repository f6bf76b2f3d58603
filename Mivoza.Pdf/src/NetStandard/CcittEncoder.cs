using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// CCITT Group 4 (ITU-T T.6) encoder for bilevel images, as CCITTFaxDecode with K -1 reads
    /// them: each row is coded against the row above it (all white before the first row) in pass,
    /// vertical and horizontal modes, and the data end with EOFB. The input holds the rows packed
    /// eight pixels to a byte, each row starting on a byte.
    /// </summary>
    public class CcittEncoder
    {
        // Code and length in bits of each run length, from ITU-T T.4.
        private static readonly int[] WhiteTerminatingCodes = new int[]
        {
            0x35, 8, 0x7, 6, 0x7, 4, 0x8, 4, 0xB, 4, 0xC, 4, 0xE, 4, 0xF, 4,
            0x13, 5, 0x14, 5, 0x7, 5, 0x8, 5, 0x8, 6, 0x3, 6, 0x34, 6, 0x35, 6,
            0x2A, 6, 0x2B, 6, 0x27, 7, 0xC, 7, 0x8, 7, 0x17, 7, 0x3, 7, 0x4, 7,
            0x28, 7, 0x2B, 7, 0x13, 7, 0x24, 7, 0x18, 7, 0x2, 8, 0x3, 8, 0x1A, 8,
            0x1B, 8, 0x12, 8, 0x13, 8, 0x14, 8, 0x15, 8, 0x16, 8, 0x17, 8, 0x28, 8,
            0x29, 8, 0x2A, 8, 0x2B, 8, 0x2C, 8, 0x2D, 8, 0x4, 8, 0x5, 8, 0xA, 8,
            0xB, 8, 0x52, 8, 0x53, 8, 0x54, 8, 0x55, 8, 0x24, 8, 0x25, 8, 0x58, 8,
            0x59, 8, 0x5A, 8, 0x5B, 8, 0x4A, 8, 0x4B, 8, 0x32, 8, 0x33, 8, 0x34, 8
        };

        private static readonly int[] WhiteMakeupCodes = new int[]
        {
            0x1B, 5, 0x12, 5, 0x17, 6, 0x37, 7, 0x36, 8, 0x37, 8, 0x64, 8, 0x65, 8,
            0x68, 8, 0x67, 8, 0xCC, 9, 0xCD, 9, 0xD2, 9, 0xD3, 9, 0xD4, 9, 0xD5, 9,
            0xD6, 9, 0xD7, 9, 0xD8, 9, 0xD9, 9, 0xDA, 9, 0xDB, 9, 0x98, 9, 0x99, 9,
            0x9A, 9, 0x18, 6, 0x9B, 9
        };

        private static readonly int[] BlackTerminatingCodes = new int[]
        {
            0x37, 10, 0x2, 3, 0x3, 2, 0x2, 2, 0x3, 3, 0x3, 4, 0x2, 4, 0x3, 5,
            0x5, 6, 0x4, 6, 0x4, 7, 0x5, 7, 0x7, 7, 0x4, 8, 0x7, 8, 0x18, 9,
            0x17, 10, 0x18, 10, 0x8, 10, 0x67, 11, 0x68, 11, 0x6C, 11, 0x37, 11, 0x28, 11,
            0x17, 11, 0x18, 11, 0xCA, 12, 0xCB, 12, 0xCC, 12, 0xCD, 12, 0x68, 12, 0x69, 12,
            0x6A, 12, 0x6B, 12, 0xD2, 12, 0xD3, 12, 0xD4, 12, 0xD5, 12, 0xD6, 12, 0xD7, 12,
            0x6C, 12, 0x6D, 12, 0xDA, 12, 0xDB, 12, 0x54, 12, 0x55, 12, 0x56, 12, 0x57, 12,
            0x64, 12, 0x65, 12, 0x52, 12, 0x53, 12, 0x24, 12, 0x37, 12, 0x38, 12, 0x27, 12,
            0x28, 12, 0x58, 12, 0x59, 12, 0x2B, 12, 0x2C, 12, 0x5A, 12, 0x66, 12, 0x67, 12
        };

        private static readonly int[] BlackMakeupCodes = new int[]
        {
            0xF, 10, 0xC8, 12, 0xC9, 12, 0x5B, 12, 0x33, 12, 0x34, 12, 0x35, 12, 0x6C, 13,
            0x6D, 13, 0x4A, 13, 0x4B, 13, 0x4C, 13, 0x4D, 13, 0x72, 13, 0x73, 13, 0x74, 13,
            0x75, 13, 0x76, 13, 0x77, 13, 0x52, 13, 0x53, 13, 0x54, 13, 0x55, 13, 0x5A, 13,
            0x5B, 13, 0x64, 13, 0x65, 13
        };

        private static readonly int[] ExtendedMakeupCodes = new int[]
        {
            0x8, 11, 0xC, 11, 0xD, 11, 0x12, 12, 0x13, 12, 0x14, 12, 0x15, 12, 0x16, 12,
            0x17, 12, 0x1C, 12, 0x1D, 12, 0x1E, 12, 0x1F, 12
        };


        private int width;
        private int height;
        private Stream input;
        private bool blackIs1;

        private PdfBlockStream output;
        private int bitBuffer;
        private int bitCount;

        /// <summary>
        /// An encoder for rows where 1 bits are black.
        /// </summary>
        internal CcittEncoder(int width, int height, Stream input)
            : this(width, height, input, true)
        {
        }

        /// <summary>
        /// An encoder for rows where 1 bits are black (blackIs1) or white.
        /// </summary>
        public CcittEncoder(int width, int height, Stream input, bool blackIs1)
        {
            this.width = width;
            this.height = height;
            this.input = input;
            this.blackIs1 = blackIs1;
        }

        /// <summary>
        /// Encodes the rows; the stream returned is positioned at its start.
        /// </summary>
        public PdfStream Encode()
        {
            output = new PdfBlockStream();
            bitBuffer = 0;
            bitCount = 0;

            int rowBytes = (width + 7) / 8;
            byte[] row = new byte[rowBytes];
            // Changing elements of the reference and coding lines: the positions where the
            // colour changes, ending with width twice.
            int[] reference = new int[width + 3];
            int[] coding = new int[width + 3];
            reference[0] = width;
            reference[1] = width;

            if (input.CanSeek)
            {
                input.Position = 0;
            }

            for (int y = 0; y < height; y++)
            {
                ReadRow(row);
                FindChanges(row, coding);
                EncodeRow(reference, coding);

                int[] swap = reference;
                reference = coding;
                coding = swap;
            }

            // EOFB: two EOL codes.
            WriteBits(1, 12);
            WriteBits(1, 12);
            if (bitCount > 0)
            {
                output.WriteByte((byte)(bitBuffer << (8 - bitCount)));
            }
            output.Position = 0;
            return output;
        }

        private void ReadRow(byte[] row)
        {
            int read = 0;
            while (read < row.Length)
            {
                int n = input.Read(row, read, row.Length - read);
                if (n <= 0)
                {
                    // A short image is completed with white rows.
                    for (int i = read; i < row.Length; i++)
                    {
                        row[i] = (byte)(blackIs1 ? 0x00 : 0xFF);
                    }
                    break;
                }
                read += n;
            }
        }

        private bool IsBlack(byte[] row, int x)
        {
            bool bit = ((row[x >> 3] >> (7 - (x & 7))) & 1) != 0;
            return bit == blackIs1;
        }

        /// <summary>
        /// Fills changes with the positions where the colour differs from the pixel before
        /// (white before the row), then width twice.
        /// </summary>
        private void FindChanges(byte[] row, int[] changes)
        {
            int count = 0;
            bool black = false;
            for (int x = 0; x < width; x++)
            {
                bool pixel = IsBlack(row, x);
                if (pixel != black)
                {
                    changes[count++] = x;
                    black = pixel;
                }
            }
            changes[count] = width;
            changes[count + 1] = width;
        }

        private void EncodeRow(int[] reference, int[] coding)
        {
            int a0 = -1;
            bool color = false;
            int codingIndex = 0;
            while (true)
            {
                // a1: the next change on the coding line after a0; a2 the one after it.
                while (coding[codingIndex] <= a0 && coding[codingIndex] < width)
                {
                    codingIndex++;
                }
                int a1 = coding[codingIndex];
                int a2 = coding[codingIndex + 1];

                // b1: the first change on the reference line right of a0 of the opposite colour
                // to a0's; changes alternate white-to-black (even index) and black-to-white.
                int b = 0;
                while (reference[b] <= a0 && reference[b] < width)
                {
                    b++;
                }
                if (((b & 1) == 1) != color)
                {
                    if (reference[b] < width)
                    {
                        b++;
                    }
                }
                int b1 = reference[b];
                int b2 = b1 < width ? reference[b + 1] : width;

                if (b2 < a1)
                {
                    // Pass mode.
                    WriteBits(0x1, 4);
                    a0 = b2;
                }
                else if (a1 - b1 >= -3 && a1 - b1 <= 3)
                {
                    WriteVertical(a1 - b1);
                    a0 = a1;
                    color = !color;
                    codingIndex++;
                }
                else
                {
                    // Horizontal mode: the runs a0a1 and a1a2.
                    WriteBits(0x1, 3);
                    int start = a0 < 0 ? 0 : a0;
                    WriteRun(a1 - start, color);
                    WriteRun(a2 - a1, !color);
                    a0 = a2;
                    codingIndex += 2;
                }

                if (a0 >= width)
                {
                    break;
                }
            }
        }

        private void WriteVertical(int delta)
        {
            switch (delta)
            {
                case 0:
                    WriteBits(0x1, 1);
                    break;
                case 1:
                    WriteBits(0x3, 3);
                    break;
                case 2:
                    WriteBits(0x3, 6);
                    break;
                case 3:
                    WriteBits(0x3, 7);
                    break;
                case -1:
                    WriteBits(0x2, 3);
                    break;
                case -2:
                    WriteBits(0x2, 6);
                    break;
                default:
                    WriteBits(0x2, 7);
                    break;
            }
        }

        private void WriteRun(int length, bool black)
        {
            int[] terminating = black ? BlackTerminatingCodes : WhiteTerminatingCodes;
            int[] makeup = black ? BlackMakeupCodes : WhiteMakeupCodes;
            while (length >= 2624)
            {
                // The longest makeup code, 2560, repeated as often as needed.
                WriteBits(ExtendedMakeupCodes[24], ExtendedMakeupCodes[25]);
                length -= 2560;
            }
            if (length >= 64)
            {
                int index = length / 64 - 1;
                if (index < 27)
                {
                    WriteBits(makeup[index * 2], makeup[index * 2 + 1]);
                }
                else
                {
                    int extended = index - 27;
                    WriteBits(ExtendedMakeupCodes[extended * 2], ExtendedMakeupCodes[extended * 2 + 1]);
                }
                length %= 64;
            }
            WriteBits(terminating[length * 2], terminating[length * 2 + 1]);
        }

        private void WriteBits(int code, int length)
        {
            for (int i = length - 1; i >= 0; i--)
            {
                bitBuffer = (bitBuffer << 1) | ((code >> i) & 1);
                bitCount++;
                if (bitCount == 8)
                {
                    output.WriteByte((byte)bitBuffer);
                    bitBuffer = 0;
                    bitCount = 0;
                }
            }
        }
    }
}
