/*
 * Reads DeviceN pixels stored as one byte per colorant in the decoded image stream. A single pixel
 * goes through the color space's RGB conversion, while a run is copied as raw colorant bytes
 * followed by an opaque alpha byte. The components array is reused between calls to hold the
 * normalized values.
 */
using System.Collections.Generic;

using Mivoza.Pdf.Rendering.Core.PixelProviders;
using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.Render.NetStandard
{
    class DeviceNPixelProvider : PixelProvider
    {
        Dictionary<byte, int> cache;
        double[] components;
        int componentCount;

        internal DeviceNPixelProvider(PdfVisualImage image)
            : base(image)
        {
            cache = new Dictionary<byte, int>();
            componentCount = image.ColorSpace.ColorComponentCount;
            components = new double[componentCount];
        }

        internal override void UpdateAspect(int col, int row, byte[] row_buffer, int dst)
        {
            byte[] input = new byte[componentCount];
            int src_index = (row * image.Width + col) * componentCount;

            image.ImageStream.Position = src_index;
            int read = image.ImageStream.Read(input, 0, input.Length);

            // Scales each byte to 0..1 for ConvertToRgb, so 128 becomes about 0.502; the converted
            // color is expected to fill three bytes, because alpha goes at dst + 3.
            for (int i = 0; i < input.Length; ++i)
                components[i] = input[i] / 255.0;

            image.ColorSpace.ConvertToRgb(components, 0, row_buffer, dst);
            row_buffer[dst + 3] = 255; // alpha
        }

        internal override void CopyStream(int x0, int y0, int count, byte[] row_buffer, int off)
        {
            // Clamps the run so that its componentCount + 1 bytes per pixel fit after off. With a
            // 20-byte buffer, off 0 and four colorants, at most four pixels are copied.
            int fit = (row_buffer.Length - off) / (componentCount + 1);
            if (fit < 0)
                fit = 0;
            if (count > fit)
                count = fit;

            byte[] input = new byte[count * componentCount];

            image.ImageStream.Position = (y0 * image.Width + x0) * componentCount;
            int read_bytes = image.ImageStream.Read(input, 0, input.Length);

            int j = 0;
            for (int i = 0; i < count; ++i)
            {
                j = 0;
                for (; j < componentCount; ++j)
                {
                    row_buffer[off + i * (componentCount + 1) + j] = input[i * componentCount + j];
                }

                row_buffer[off + i * (componentCount + 1) + j] = 255; // alpha
            }
        }
    }

}
