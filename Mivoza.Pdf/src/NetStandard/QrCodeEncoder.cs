using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// QR Code (ISO/IEC 18004) encoder: the data go in byte mode into the smallest version that
    /// holds them at the error correction level, are split into Reed-Solomon blocks and placed
    /// around the function patterns, and the mask with the lowest penalty is kept. The symbol
    /// returned includes the quiet zones; dark modules hold 0 and light modules 1.
    /// </summary>
    internal class QrCodeEncoder
    {
        // Error correction codewords per block and number of blocks, by level (L, M, Q, H) and
        // version (index 0 unused).
        private static readonly int[][] EccCodewordsPerBlock = new int[][]
        {
            new int[] { -1, 7, 10, 15, 20, 26, 18, 20, 24, 30, 18, 20, 24, 26, 30, 22, 24, 28, 30, 28, 28, 28, 28, 30, 30, 26, 28, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 },
            new int[] { -1, 10, 16, 26, 18, 24, 16, 18, 22, 22, 26, 30, 22, 22, 24, 24, 28, 28, 26, 26, 26, 26, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28 },
            new int[] { -1, 13, 22, 18, 26, 18, 24, 18, 22, 20, 24, 28, 26, 24, 20, 30, 24, 28, 28, 26, 30, 28, 30, 30, 30, 30, 28, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 },
            new int[] { -1, 17, 28, 22, 16, 22, 28, 26, 26, 24, 28, 24, 28, 22, 24, 24, 30, 28, 28, 26, 28, 30, 24, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 }
        };

        /// <summary>
        /// Block count times codewords per block is the ECC total. Version 1 at level L has 26
        /// codewords: 7 for ECC and 19 for data.
        /// </summary>
        private static readonly int[][] ErrorCorrectionBlocks = new int[][]
        {
            new int[] { -1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 4, 4, 4, 4, 4, 6, 6, 6, 6, 7, 8, 8, 9, 9, 10, 12, 12, 12, 13, 14, 15, 16, 17, 18, 19, 19, 20, 21, 22, 24, 25 },
            new int[] { -1, 1, 1, 1, 2, 2, 4, 4, 4, 5, 5, 5, 8, 9, 9, 10, 10, 11, 13, 14, 16, 17, 17, 18, 20, 21, 23, 25, 26, 28, 29, 31, 33, 35, 37, 38, 40, 43, 45, 47, 49 },
            new int[] { -1, 1, 1, 2, 2, 4, 4, 6, 6, 8, 8, 8, 10, 12, 16, 12, 17, 16, 18, 21, 20, 23, 23, 25, 27, 29, 34, 34, 35, 38, 40, 43, 45, 48, 51, 53, 56, 59, 62, 65, 68 },
            new int[] { -1, 1, 1, 2, 4, 4, 4, 5, 6, 8, 8, 11, 11, 16, 16, 18, 16, 19, 21, 25, 25, 25, 34, 30, 32, 35, 37, 40, 42, 45, 48, 51, 54, 57, 60, 63, 66, 70, 74, 77, 81 }
        };

        // The two format bits of each level, in the order L, M, Q, H.
        private static readonly int[] FormatBits = new int[] { 1, 0, 3, 2 };

        /// <summary>
        /// modules holds 1 for dark and 0 for light, indexed [y][x]. isFunction marks the modules
        /// that masking and data placement skip.
        /// </summary>
        private int size;
        private sbyte[][] modules;
        private bool[][] isFunction;

        internal QrCodeEncoder()
        {
        }

        /// <summary>
        /// Encodes text in the given character set.
        /// </summary>
        internal ByteMatrix UpdateRegistry(string data, PdfQrBarcodeErrorCorrectionLevel level, PdfQrBarcodeCharacterSet characterSet, int quietLeft, int quietRight, int quietTop, int quietBottom)
        {
            // A null string is encoded as empty; any character set other than UTF8 uses Latin-1.
            byte[] bytes = characterSet == PdfQrBarcodeCharacterSet.UTF8 ? Encoding.UTF8.GetBytes(data ?? "") : Encoding.Latin1.GetBytes(data ?? "");
            return UpdateRegistry(bytes, level, quietLeft, quietRight, quietTop, quietBottom);
        }

        /// <summary>
        /// Encodes bytes.
        /// </summary>
        internal ByteMatrix UpdateRegistry(byte[] data, PdfQrBarcodeErrorCorrectionLevel level, int quietLeft, int quietRight, int quietTop, int quietBottom)
        {
            // The numeric value of the level picks the table row, so it must be 0..3 in the order
            // L, M, Q, H.
            int ecl = (int)level;
            if (ecl < 0 || ecl > 3)
                throw new ArgumentOutOfRangeException("level");

            int version = 1;
            int dataCapacityBits = 0;
            // Needs 4 mode bits, the count and 8 bits per byte. At level L, 17 bytes take 148 of
            // the 152 bits of version 1; 18 bytes need 156 and move to version 2.
            for (; version <= 40; version++)
            {
                dataCapacityBits = GetNumDataCodewords(version, ecl) * 8;
                if (4 + CharCountBits(version) + data.Length * 8 <= dataCapacityBits)
                    break;
            }
            if (version > 40)
                throw new ArgumentException("The data are too long for a QR Code.");

            // Mode indicator (byte mode), character count, data, terminator, padding.
            List<bool> bits = new List<bool>();
            AppendBits(bits, 4, 4);
            AppendBits(bits, data.Length, CharCountBits(version));
            for (int i = 0; i < data.Length; i++)
                AppendBits(bits, data[i], 8);
            // Up to four zero bits, fewer when the capacity is nearly full.
            AppendBits(bits, 0, Math.Min(4, dataCapacityBits - bits.Count));
            AppendBits(bits, 0, (8 - bits.Count % 8) % 8);
            // The XOR toggles the pad byte between 0xEC and 0x11.
            for (int pad = 0xEC; bits.Count < dataCapacityBits; pad ^= 0xEC ^ 0x11)
                AppendBits(bits, pad, 8);

            // Bits are packed most significant first.
            byte[] dataCodewords = new byte[bits.Count / 8];
            for (int i = 0; i < bits.Count; i++)
            {
                if (bits[i])
                    dataCodewords[i >> 3] |= (byte)(1 << (7 - (i & 7)));
            }

            byte[] allCodewords = AddEccAndInterleave(dataCodewords, version, ecl);

            // Side length: 21 modules for version 1, 177 for version 40.
            size = version * 4 + 17;
            modules = new sbyte[size][];
            isFunction = new bool[size][];
            for (int i = 0; i < size; i++)
            {
                modules[i] = new sbyte[size];
                isFunction[i] = new bool[size];
            }

            DrawFunctionPatterns(version, ecl);
            DrawCodewords(allCodewords);

            // The mask with the lowest penalty is kept; the first wins a tie.
            int bestMask = 0;
            int bestPenalty = int.MaxValue;
            // ApplyMask is an XOR, so the second call undoes the first. Format bits are redrawn
            // for each mask because they count toward the penalty.
            for (int mask = 0; mask < QrMaskPattern.MaskPatternCount; mask++)
            {
                ApplyMask(mask);
                DrawFormatBits(ecl, mask);
                // Scored without quiet zones, with dark as 1.
                ByteMatrix candidate = ToSymbol(0, 0, 0, 0, false);
                int penalty = QrMaskPenalty.RebuildControl(candidate) + QrMaskPenalty.UpdateRegistry(candidate) + QrMaskPenalty.BuildBuilder(candidate) + QrMaskPenalty.SearchPlugin(candidate);
                if (penalty < bestPenalty)
                {
                    bestMask = mask;
                    bestPenalty = penalty;
                }
                ApplyMask(mask);
            }

            ApplyMask(bestMask);
            DrawFormatBits(ecl, bestMask);
            return ToSymbol(quietLeft, quietRight, quietTop, quietBottom, true);
        }

        /// <summary>
        /// The modules with the quiet zones around them. For rendering, dark modules become 0
        /// and light ones 1; for scoring, dark modules are 1.
        /// </summary>
        private ByteMatrix ToSymbol(int quietLeft, int quietRight, int quietTop, int quietBottom, bool forRendering)
        {
            ByteMatrix symbol = new ByteMatrix(size + quietLeft + quietRight, size + quietTop + quietBottom);
            // The quiet zones take the light value.
            symbol.Clear(forRendering ? (sbyte)1 : (sbyte)0);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int dark = modules[y][x];
                    symbol.Set(x + quietLeft, y + quietTop, forRendering ? 1 - dark : dark);
                }
            }
            return symbol;
        }

        /// <summary>
        /// Byte-mode count field: 8 bits up to version 9, 16 bits above.
        /// </summary>
        private static int CharCountBits(int version)
        {
            return version <= 9 ? 8 : 16;
        }

        private static void AppendBits(List<bool> bits, int value, int length)
        {
            for (int i = length - 1; i >= 0; i--)
                bits.Add(((value >> i) & 1) != 0);
        }

        /// <summary>
        /// Modules left for data after the function patterns. Version 1 gives 208; version 2 gives
        /// 384 minus 25 for its alignment pattern, so 359. From version 7, 36 more go to the
        /// version bits.
        /// </summary>
        private static int GetNumRawDataModules(int version)
        {
            int result = (16 * version + 128) * version + 64;
            if (version >= 2)
            {
                int alignmentCount = version / 7 + 2;
                result -= (25 * alignmentCount - 10) * alignmentCount - 55;
                if (version >= 7)
                    result -= 36;
            }
            return result;
        }

        private static int GetNumDataCodewords(int version, int ecl)
        {
            return GetNumRawDataModules(version) / 8 - EccCodewordsPerBlock[ecl][version] * ErrorCorrectionBlocks[ecl][version];
        }

        /// <summary>
        /// Version 5 level Q has 134 codewords in 4 blocks of 33. Two short blocks carry 15 data
        /// bytes and two long ones 16, each followed by 18 ECC bytes.
        /// </summary>
        private static byte[] AddEccAndInterleave(byte[] data, int version, int ecl)
        {
            int blockCount = ErrorCorrectionBlocks[ecl][version];
            int eccLength = EccCodewordsPerBlock[ecl][version];
            int rawCodewords = GetNumRawDataModules(version) / 8;
            int shortBlockCount = blockCount - rawCodewords % blockCount;
            int shortBlockLength = rawCodewords / blockCount;

            byte[][] blocks = new byte[blockCount][];
            byte[] generator = ReedSolomonGenerator(eccLength);
            for (int i = 0, k = 0; i < blockCount; i++)
            {
                int dataLength = shortBlockLength - eccLength + (i < shortBlockCount ? 0 : 1);
                byte[] blockData = new byte[dataLength];
                Array.Copy(data, k, blockData, 0, dataLength);
                k += dataLength;
                byte[] ecc = ReedSolomonRemainder(blockData, generator);

                // Short blocks get a placeholder byte so every block has the same length.
                byte[] block = new byte[shortBlockLength + 1];
                Array.Copy(blockData, 0, block, 0, dataLength);
                // ECC goes at the end, so in short blocks the placeholder sits just after the
                // data.
                Array.Copy(ecc, 0, block, shortBlockLength + 1 - eccLength, eccLength);
                blocks[i] = block;
            }

            byte[] result = new byte[rawCodewords];
            int position = 0;
            for (int i = 0; i < shortBlockLength + 1; i++)
            {
                for (int j = 0; j < blockCount; j++)
                {
                    // Skips the placeholder of the short blocks.
                    if (i != shortBlockLength - eccLength || j >= shortBlockCount)
                        result[position++] = blocks[j][i];
                }
            }
            return result;
        }

        /// <summary>
        /// Inputs must be 0..255, and the result stays in that range.
        /// </summary>
        private static int Multiply(int x, int y)
        {
            // Russian peasant multiplication in GF(2^8) modulo x^8 + x^4 + x^3 + x^2 + 1.
            int z = 0;
            for (int i = 7; i >= 0; i--)
            {
                z = (z << 1) ^ ((z >> 7) * 0x11D);
                z ^= ((y >> i) & 1) * x;
            }
            return z;
        }

        /// <summary>
        /// degree must be at least 1. Coefficients run from the highest degree to the lowest.
        /// </summary>
        private static byte[] ReedSolomonGenerator(int degree)
        {
            // The product of (x - r^i) for i from 0 to degree - 1, r = 2, leading term dropped.
            byte[] result = new byte[degree];
            result[degree - 1] = 1;
            int root = 1;
            for (int i = 0; i < degree; i++)
            {
                for (int j = 0; j < result.Length; j++)
                {
                    result[j] = (byte)Multiply(result[j], root);
                    if (j + 1 < result.Length)
                        result[j] ^= result[j + 1];
                }
                root = Multiply(root, 0x02);
            }
            return result;
        }

        /// <summary>
        /// Remainder of polynomial division, with one byte per ECC codeword.
        /// </summary>
        private static byte[] ReedSolomonRemainder(byte[] data, byte[] generator)
        {
            byte[] result = new byte[generator.Length];
            for (int i = 0; i < data.Length; i++)
            {
                int factor = data[i] ^ result[0];
                Array.Copy(result, 1, result, 0, result.Length - 1);
                result[result.Length - 1] = 0;
                for (int j = 0; j < result.Length; j++)
                    result[j] ^= (byte)Multiply(generator[j], factor);
            }
            return result;
        }

        private void SetFunctionModule(int x, int y, bool dark)
        {
            modules[y][x] = (sbyte)(dark ? 1 : 0);
            isFunction[y][x] = true;
        }

        private void DrawFunctionPatterns(int version, int ecl)
        {
            // Timing patterns.
            for (int i = 0; i < size; i++)
            {
                // Drawn first, so the finders overwrite the modules where they cross.
                SetFunctionModule(6, i, i % 2 == 0);
                SetFunctionModule(i, 6, i % 2 == 0);
            }

            // Finder patterns with their separators.
            DrawFinderPattern(3, 3);
            DrawFinderPattern(size - 4, 3);
            DrawFinderPattern(3, size - 4);

            // Alignment patterns, except where they would overlap the finders.
            int[] positions = GetAlignmentPatternPositions(version);
            for (int i = 0; i < positions.Length; i++)
            {
                for (int j = 0; j < positions.Length; j++)
                {
                    if (!(i == 0 && j == 0 || i == 0 && j == positions.Length - 1 || i == positions.Length - 1 && j == 0))
                        DrawAlignmentPattern(positions[i], positions[j]);
                }
            }

            // Placeholders for the format bits, then the version bits.
            DrawFormatBits(ecl, 0);
            DrawVersion(version);
        }

        /// <summary>
        /// A 9×9 block centred on (x, y). Rings at distance 2 and 4 are light, the outer one being
        /// the separator; parts outside the symbol are clipped.
        /// </summary>
        private void DrawFinderPattern(int x, int y)
        {
            for (int dy = -4; dy <= 4; dy++)
            {
                for (int dx = -4; dx <= 4; dx++)
                {
                    int distance = Math.Max(Math.Abs(dx), Math.Abs(dy));
                    int xx = x + dx;
                    int yy = y + dy;
                    if (0 <= xx && xx < size && 0 <= yy && yy < size)
                        SetFunctionModule(xx, yy, distance != 2 && distance != 4);
                }
            }
        }

        private void DrawAlignmentPattern(int x, int y)
        {
            for (int dy = -2; dy <= 2; dy++)
            {
                for (int dx = -2; dx <= 2; dx++)
                    SetFunctionModule(x + dx, y + dy, Math.Max(Math.Abs(dx), Math.Abs(dy)) != 1);
            }
        }

        /// <summary>
        /// The first centre is 6 and the last is size - 7, spaced by an even step, except 26 for
        /// version 32. Version 7 gives 6, 22, 38.
        /// </summary>
        private int[] GetAlignmentPatternPositions(int version)
        {
            if (version == 1)
                return new int[0];

            int count = version / 7 + 2;
            int step = version == 32 ? 26 : (version * 4 + count * 2 + 1) / (count * 2 - 2) * 2;
            int[] result = new int[count];
            result[0] = 6;
            for (int i = count - 1, position = size - 7; i >= 1; i--, position -= step)
                result[i] = position;
            return result;
        }

        private void DrawFormatBits(int ecl, int mask)
        {
            // 15 bits: 5 data bits plus a BCH remainder over 0x537, XORed with 0x5412. Level M
            // with mask 0 has data 0, so the bits are 0x5412.
            int data = FormatBits[ecl] << 3 | mask;
            int remainder = data;
            for (int i = 0; i < 10; i++)
                remainder = (remainder << 1) ^ ((remainder >> 9) * 0x537);
            int bits = (data << 10 | remainder) ^ 0x5412;

            // First copy, around the top left finder.
            for (int i = 0; i <= 5; i++)
                SetFunctionModule(8, i, GetBit(bits, i));
            // (8, 6) is skipped because it belongs to the timing pattern.
            SetFunctionModule(8, 7, GetBit(bits, 6));
            SetFunctionModule(8, 8, GetBit(bits, 7));
            SetFunctionModule(7, 8, GetBit(bits, 8));
            for (int i = 9; i < 15; i++)
                SetFunctionModule(14 - i, 8, GetBit(bits, i));

            // Second copy, split between the other two finders, and the dark module.
            for (int i = 0; i < 8; i++)
                SetFunctionModule(size - 1 - i, 8, GetBit(bits, i));
            for (int i = 8; i < 15; i++)
                SetFunctionModule(8, size - 15 + i, GetBit(bits, i));
            // Always dark, in column 8 beside the bottom left finder.
            SetFunctionModule(8, size - 8, true);
        }

        private void DrawVersion(int version)
        {
            if (version < 7)
                return;

            // 18 bits: the version plus a 12-bit remainder over 0x1F25. One copy goes near each of
            // the other finders, the second transposed.
            int remainder = version;
            for (int i = 0; i < 12; i++)
                remainder = (remainder << 1) ^ ((remainder >> 11) * 0x1F25);
            int bits = version << 12 | remainder;

            for (int i = 0; i < 18; i++)
            {
                bool bit = GetBit(bits, i);
                int a = size - 11 + i % 3;
                int b = i / 3;
                SetFunctionModule(a, b, bit);
                SetFunctionModule(b, a, bit);
            }
        }

        private void DrawCodewords(byte[] data)
        {
            // Two-module columns from the right, upwards and downwards in turn, skipping the
            // vertical timing pattern.
            int i = 0;
            // Column 6 holds the vertical timing pattern, so the pairs left of it shift by one.
            for (int right = size - 1; right >= 1; right -= 2)
            {
                if (right == 6)
                    right = 5;
                for (int vertical = 0; vertical < size; vertical++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        int x = right - j;
                        // The rightmost pair goes upward, and the direction alternates with each
                        // pair.
                        bool upward = ((right + 1) & 2) == 0;
                        int y = upward ? size - 1 - vertical : vertical;
                        // Modules left after all codewords stay 0 before masking, such as the 7
                        // remainder bits of version 2.
                        if (!isFunction[y][x] && i < data.Length * 8)
                        {
                            modules[y][x] = (sbyte)(GetBit(data[i >> 3], 7 - (i & 7)) ? 1 : 0);
                            i++;
                        }
                    }
                }
            }
        }

        private void ApplyMask(int mask)
        {
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Only data modules are flipped, where QrMaskPenalty.SearchPartition holds for
                    // this mask.
                    if (!isFunction[y][x] && QrMaskPenalty.SearchPartition(mask, x, y))
                        modules[y][x] ^= 1;
                }
            }
        }

        private static bool GetBit(int value, int index)
        {
            return ((value >> index) & 1) != 0;
        }
    }
}
