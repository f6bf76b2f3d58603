/*
 * Expands gray image samples of 1, 2, 4, 8 or 16 bits into 8-bit values in a caller's row buffer.
 * The constructor works out the packed row length once. Each CopyStream call then seeks to the
 * run's first byte, reads only the bytes the run spans and unpacks them. For ordinary images each
 * pixel becomes a gray byte plus an opaque alpha byte, while for image masks each pixel becomes
 * one byte with no alpha. UpdateAspect is CopyStream for a single pixel.
 */
using Mivoza.Pdf.Rendering.Core.PixelProviders;
using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.Render.NetStandard
{
    class GrayPixelProvider : PixelProvider
    {
        /// <summary>
        /// Packed bytes per image row, used to find where row y0 starts; it stays 0 for depths
        /// other than those listed.
        /// </summary>
        int bytesPerRow;
        /// <summary>
        /// Byte offset of the run's first sample, rewritten by each CopyStream call.
        /// </summary>
        int streamPosition;

        internal GrayPixelProvider(PdfVisualImage image, bool IsMask) :
            base(image)
        {
            // Calculate how many bytes per row there are in the decoded stream
            switch (image.BitsPerComponent)
            {
                case 1:
                    // Rows are padded to whole bytes, so a width of 10 at 1 bit needs (10 + 7) / 8
                    // = 2 bytes.
                    bytesPerRow = (image.Width + 7) / 8;
                    break;
                case 2:
                    bytesPerRow = (image.Width + 3) / 4;
                    break;
                case 4:
                    bytesPerRow = (image.Width + 1) / 2;
                    break;
                case 8:
                    bytesPerRow = image.Width;
                    break;
                case 16:
                    bytesPerRow = 2 * image.Width;
                    break;
                default:
                    break;
            }

            isMask = IsMask;
        }

        internal override void UpdateAspect(int col, int row, byte[] row_buffer, int dst)
        {
            CopyStream(col, row, 1, row_buffer, dst);
        }

        internal override void CopyStream(int x0, int y0, int count, byte[] row_buffer, int off)
        {
            if (image.BitsPerComponent == 1)
            {
                // Reads one byte more than count alone needs, which covers a run that starts in
                // the middle of a byte.
                int bytesrow = (count + 7) / 8 + 1;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0 / 8;

                image.ImageStream.Position = streamPosition;
                int read = image.ImageStream.Read(input, 0, bytesrow);

                if (!isMask)
                {
                    int j = 0;
                    for (int i = 0; i < count; ++i)
                    {
                        // Bits are read most significant first: the shift 7 - x0 % 8 picks pixel
                        // x0's bit, and 0 or 1 becomes 0 or 255. j moves to the next input byte
                        // once x0 reaches a multiple of 8.
                        row_buffer[off + 2 * i] = (byte)(255 * ((input[j] >> (7 - x0 % 8)) & 0x01));
                        row_buffer[off + 2 * i + 1] = 255;

                        x0++;
                        if ((x0 % 8 == 0) && (x0 != 0))
                            j++;
                    }
                }
                else
                {
                    int j = 0;
                    for (int i = 0; i < count; ++i)
                    {
                        // Mask output is one byte per pixel at off + i, not a pair.
                        row_buffer[off + i] = (byte)(255 * ((input[j] >> (7 - x0 % 8)) & 0x01));

                        x0++;
                        if ((x0 % 8 == 0) && (x0 != 0))
                            j++;
                    }
                }
            }
            else if (image.BitsPerComponent == 2)
            {
                // Counts the bytes the run touches, including its offset inside the first byte.
                // With x0 5 and count 6 the run spans pixels 5 to 10, so (1 + 6 + 3) / 4 = 2 bytes
                // are read, starting at byte 1 of the row.
                int bytesrow = (x0 % 4 + count + 3) / 4;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0 / 4;

                image.ImageStream.Position = streamPosition;
                int read = image.ImageStream.Read(input, 0, bytesrow);

                if (!isMask)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // The pixel's two bits sit at shift 2 * (3 - position in byte), and
                        // multiplying by 85 maps 0..3 onto 0, 85, 170 and 255.
                        row_buffer[off + 2 * i] = (byte)(85 * ((input[(x0 % 4 + i) / 4] >> (2 * (3 - (x0 + i) % 4))) & 0x03));
                        row_buffer[off + 2 * i + 1] = 255;
                    }
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                    {
                        row_buffer[off + i] = (byte)(85 * ((input[(x0 % 4 + i) / 4] >> (2 * (3 - (x0 + i) % 4))) & 0x03));
                    }
                }
            }
            else if (image.BitsPerComponent == 4)
            {
                int bytesrow = (x0 % 2 + count + 1) / 2;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0 / 2;

                image.ImageStream.Position = streamPosition;
                int read = image.ImageStream.Read(input, 0, bytesrow);

                if (!isMask)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // The even pixel takes the high nibble. The next line copies the nibble
                        // into both halves, so 0xA becomes 0xAA, which spreads 0..15 evenly over
                        // 0..255.
                        row_buffer[off + 2 * i] = (byte)(((input[(x0 % 2 + i) / 2] >> (4 - 4 * ((x0 + i) % 2))) & 0x0F));
                        row_buffer[off + 2 * i] = (byte)(row_buffer[off + 2 * i] << 4 | row_buffer[off + 2 * i]);
                        row_buffer[off + 2 * i + 1] = 255;
                    }
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                    {
                        row_buffer[off + i] = (byte)(((input[(x0 % 2 + i) / 2] >> (4 - 4 * ((x0 + i) % 2))) & 0x0F));
                        row_buffer[off + i] = (byte)(row_buffer[off + i] << 4 | row_buffer[off + i]);
                    }
                }
            }
            else if (image.BitsPerComponent == 8)
            {
                int bytesrow = count;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0;

                image.ImageStream.Position = streamPosition;
                int read = image.ImageStream.Read(input, 0, bytesrow);

                if (!isMask)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        row_buffer[off + 2 * i] = input[i];
                        row_buffer[off + 2 * i + 1] = 255;
                    }
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                    {
                        row_buffer[off + i] = input[i];
                    }
                }
            }
            else if (image.BitsPerComponent == 16)
            {
                int bytesrow = 2 * count;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0 * 2;

                image.ImageStream.Position = streamPosition;
                int read = image.ImageStream.Read(input, 0, bytesrow);

                if (!isMask)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // Samples are big-endian, and dividing the 16-bit value by 256 keeps only
                        // the high byte: 0x12 followed by 0x34 gives 0x12.
                        row_buffer[off + 2 * i] = (byte)(((input[2 * i] * 256 + input[2 * i + 1]) / 256));
                        row_buffer[off + 2 * i + 1] = 255;
                    }
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                    {
                        row_buffer[off + i] = (byte)(((input[2 * i] * 256 + input[2 * i + 1]) / 256));
                    }
                }
            }
        }
    }
}
