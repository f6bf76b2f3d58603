/*
 * Unpacks indexed image samples of 1, 2, 4 or 8 bits into pairs of a palette index and an alpha
 * byte; the index is not looked up in the palette here. Each CopyStream call seeks to the first
 * packed byte of the run in its row and reads only the bytes the run covers. Alpha is 0 when the
 * index falls within the image's color key range and 255 otherwise.
 */
using Mivoza.Pdf.Rendering.Core.PixelProviders;
using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.Render.NetStandard
{
    class IndexedPixelProvider : PixelProvider
    {
        /// <summary>
        /// Packed row length; for any other depth it stays 0.
        /// </summary>
        int bytesPerRow;
        int streamPosition;

        internal IndexedPixelProvider(PdfVisualImage image)
            : base(image)
        {
            switch (image.BitsPerComponent)
            {
                case 1:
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
                default:
                    break;
            }
        }

        internal override void UpdateAspect(int col, int row, byte[] row_buffer,
            int dst)
        {
            CopyStream(col, row, 1, row_buffer, dst);
        }

        internal override void CopyStream(int x0, int y0, int count, byte[] row_buffer,
            int dst)
        {
            int[] chromaKey = image.ChromaKeyMask;

            // Without a color key, the range -1 to -1 contains no byte value, so every pixel gets
            // alpha 255.
            if (chromaKey == null) chromaKey = new int[] { -1, -1 };

            // 1 bit depth
            if (image.BitsPerComponent == 1)
            {
                // Counts the bytes the run spans, including the bit offset in its first byte. With
                // x0 13 and count 5 the run covers row bits 13 to 17, so (5 + 5 + 7) / 8 = 2 bytes
                // are read, starting at byte 1.
                int bytesrow = (x0 % 8 + count + 7) / 8;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0 / 8;

                image.ImageStream.Position = streamPosition;
                int read_bytes = image.ImageStream.Read(input, 0, bytesrow);

                for (int i = 0; i < count; ++i)
                {
                    // (i + x0 % 8) / 8 is the pixel's byte within input and 7 - (i + x0) % 8 is
                    // its bit, most significant first; the index stays 0 or 1 and is not scaled.
                    row_buffer[dst + 2 * i] = (byte)((input[(i + x0 % 8) / 8] >> (7 - (i + x0) % 8)) & 0x01);
                    // A pixel is transparent only when its index lies between chromaKey[0] and
                    // chromaKey[1], both ends included.
                    row_buffer[dst + 2 * i + 1] = (byte)((row_buffer[dst + 2 * i] >= chromaKey[0] && row_buffer[dst + 2 * i] <= chromaKey[1]) ? 0 : 255);
                }
            }
            // 2 bits depth
            else if (image.BitsPerComponent == 2)
            {
                int bytesrow = (x0 % 4 + count + 3) / 4;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0 / 4;

                image.ImageStream.Position = streamPosition;
                int read_bytes = image.ImageStream.Read(input, 0, bytesrow);

                for (int i = 0; i < count; ++i)
                {
                    row_buffer[dst + 2 * i] = (byte)((((input[(i + x0 % 4) / 4] >> (2 * (3 - ((i + x0) % 4)))) &
                        0x03)));
                    row_buffer[dst + 2 * i + 1] = (byte)((row_buffer[dst + 2 * i] >= chromaKey[0] && row_buffer[dst + 2 * i] <= chromaKey[1]) ? 0 : 255);
                }
            }
            // 4 bits depth
            else if (image.BitsPerComponent == 4)
            {
                int bytesrow = (x0 % 2 + count + 1) / 2;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0 / 2;

                image.ImageStream.Position = streamPosition;
                int read_bytes = image.ImageStream.Read(input, 0, bytesrow);

                for (int i = 0; i < count; ++i)
                {
                    // Even pixels take the high nibble with shift 4, and odd pixels take the low
                    // nibble with shift 0.
                    row_buffer[dst + 2 * i] = (byte)((((input[(i + x0 % 2) / 2] >> (4 - 4 * ((i + x0) % 2))) &
                        0x0F)));
                    row_buffer[dst + 2 * i + 1] = (byte)((row_buffer[dst + 2 * i] >= chromaKey[0] && row_buffer[dst + 2 * i] <= chromaKey[1]) ? 0 : 255);
                }
            }
            // 8 bits depth
            else if (image.BitsPerComponent == 8)
            {
                int bytesrow = count;
                byte[] input = new byte[bytesrow];
                streamPosition = y0 * bytesPerRow + x0;

                image.ImageStream.Position = streamPosition;
                int read_bytes = image.ImageStream.Read(input, 0, bytesrow);

                for (int i = 0; i < count; ++i)
                {
                    // 8-bit indices are copied directly; a depth matched by none of the branches
                    // leaves the buffer untouched.
                    row_buffer[dst + 2 * i] = input[i];
                    row_buffer[dst + 2 * i + 1] = (byte)((row_buffer[dst + 2 * i] >= chromaKey[0] && row_buffer[dst + 2 * i] <= chromaKey[1]) ? 0 : 255);
                }
            }
        }
    }
}
