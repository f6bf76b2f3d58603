/*
 * Reads single-component separation tint samples. UpdateAspect seeks to one 8-bit sample and runs
 * it through the color space's RGB conversion. CopyStream instead copies 1-bit or 8-bit tints as
 * raw gray values, each followed by an opaque alpha byte, two bytes per pixel, and other depths
 * leave the buffer untouched.
 */
using Mivoza.Pdf.Rendering.Core.PixelProviders;

using System.Collections.Generic;

using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.Render.NetStandard
{
    class SeparationPixelProvider : PixelProvider
    {
        Dictionary<byte, int> dictionary;
        double[] components;

        internal SeparationPixelProvider(PdfVisualImage image)
            : base(image)
        {
            dictionary = new Dictionary<byte, int>();
            // Holds the one normalized tint passed to ConvertToRgb and is reused across calls.
            components = new double[1];
        }

        internal override void UpdateAspect(int col, int row, byte[] row_buffer,
            int dst)
        {
            int src_index = row * image.Width + col;

            image.ImageStream.Position = src_index;

            // Read only 1 byte because the component can have values only in range [0, 255]
            byte input = (byte)image.ImageStream.ReadByte();
            // A byte of 255 becomes 1.0 and 0 becomes 0.0; the converted color fills the three
            // bytes before the alpha at dst + 3.
            components[0] = input / 255.0;
            image.ColorSpace.ConvertToRgb(components, 0, row_buffer, dst);
            row_buffer[dst + 3] = 255; // alpha
        }

        internal override void CopyStream(int x0, int y0, int count, byte[] row_buffer,
            int dst)
        {
            byte[] input = null;
            int rows_bytes;

            switch (image.BitsPerComponent)
            {
                case 1:
                    {
                        int bit_offset = x0 % 8;
                        // Bytes covered by the run with its bit offset: x0 6 and count 4 cover
                        // bits 6 to 9, so (6 + 4 + 7) / 8 = 2 bytes are read.
                        input = new byte[(bit_offset + count + 7) / 8];
                        rows_bytes = (image.Width + 7) / 8;

                        image.ImageStream.Position = y0 * rows_bytes + x0 / 8;
                        int read = image.ImageStream.Read(input, 0, input.Length);

                        for (int i = 0; i < count; ++i)
                        {
                            int bit = i + bit_offset;
                            // bit counts from the start of input, most significant first. A 0 or 1
                            // becomes 0 or 255, and dst advances two bytes per pixel.
                            row_buffer[dst] = (byte)(255 * ((input[bit / 8] >> (7 - bit % 8)) &
                                0x01));
                            row_buffer[dst + 1] = 255;
                            dst += 2;
                        }
                    }
                    break;
                case 8:
                    {
                        input = new byte[count];
                        int src_index = y0 * image.Width + x0;

                        image.ImageStream.Position = src_index;
                        int read_bytes = image.ImageStream.Read(input, 0, input.Length);

                        for (int i = 0; i < count; ++i)
                        {
                            row_buffer[dst] = input[i];
                            row_buffer[dst + 1] = 255;
                            dst += 2;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
