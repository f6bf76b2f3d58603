/*
 * Converts RGB samples of 16, 8 or 4 bits per component into RGBA bytes, four per pixel, in the
 * row buffer. The samples for the run are first gathered into an 8-bit RGB array, and then the
 * color key decides each pixel's alpha.
 */
using Mivoza.Pdf.Rendering.Core.PixelProviders;
using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.Render.NetStandard
{
    class RgbPixelProvider : PixelProvider
    {
        internal RgbPixelProvider(PdfVisualImage image)
            : base(image)
        {

        }

        internal override void UpdateAspect(int col, int row, byte[] row_buffer,
            int dst)
        {
            CopyStream(col, row, 1, row_buffer, dst);
        }

        internal override void CopyStream(int x0, int y0, int count, byte[] row_buffer,
            int dst)
        {
            byte max = 255;
            // Stays all zeros for depths the branches below do not handle, which gives opaque
            // black.
            byte[] input = new byte[3 * count];
            int[] chromaKey;

            // 16 bits per color
            if (image.BitsPerComponent == 16)
            {
                byte[] input16 = new byte[6 * count];
                int src_index = (y0 * image.Width + x0) * 6;

                image.ImageStream.Position = src_index;
                int read_bytes = image.ImageStream.Read(input16, 0, 6 * count);

                for (int i = 0; i < input.Length; ++i)
                {
                    // Each 16-bit big-endian sample keeps only its high byte.
                    input[i] = (byte)(((input16[2 * i] * 256 + input16[2 * i + 1]) / 256));
                }
            }
            // 8 bits per color
            else if (image.BitsPerComponent == 8)
            {
                int src_index = (y0 * image.Width + x0) * 3;

                image.ImageStream.Position = src_index;
                int read_bytes = image.ImageStream.Read(input, 0, 3 * count);
            }
            // 4 bits per color
            else if (image.BitsPerComponent == 4)
            {
                // A 4-bit RGB pixel takes 12 bits and each row is padded to a whole byte; x0 * 3 /
                // 2 is the byte that holds pixel x0's first nibble.
                int rows_bytes = (image.Width * 3 * image.BitsPerComponent + 7) / 8;
                int src_index = x0 * 3 / 2;
                image.ImageStream.Position = y0 * rows_bytes + src_index;

                bool readNext = true;
                int shift = 4;
                int b = 0;
                // For an odd x0 the pixel starts in the low nibble, so the loop starts at -1 to
                // read that byte and discard its high nibble. After that a byte is read every
                // second step, high nibble first, and each nibble is scaled by 255 / 15, so 8
                // becomes 136.
                for (int i = (x0 % 2 == 1) ? -1 : 0; i < input.Length; ++i)
                {
                    if (readNext)
                    {
                        b = image.ImageStream.ReadByte();
                        shift = 4;
                    }

                    if (i >= 0)
                        input[i] = (byte)(255 * ((b >> shift) & 0x0F) / 15);

                    readNext = !readNext;
                    shift = 0;
                }
            }

            chromaKey = image.ChromaKeyMask;

            for (int i = 0; i < count; ++i)
            {
                max = 255;

                // The key needs six entries, a minimum and a maximum for each channel, and a pixel
                // is transparent only when all three channels fall inside their ranges.
                if (
                    chromaKey != null && chromaKey.Length >= 6 &&
                    input[3 * i] >= chromaKey[0] && input[3 * i] <= chromaKey[1] &&
                    input[3 * i + 1] >= chromaKey[2] && input[3 * i + 1] <= chromaKey[3] &&
                    input[3 * i + 2] >= chromaKey[4] && input[3 * i + 2] <= chromaKey[5]
                    )
                    max = 0;

                row_buffer[dst + 4 * i] = input[3 * i];
                row_buffer[dst + 4 * i + 1] = input[3 * i + 1];
                row_buffer[dst + 4 * i + 2] = input[3 * i + 2];
                row_buffer[dst + 4 * i + 3] = max;
            }
        }
    }
}
