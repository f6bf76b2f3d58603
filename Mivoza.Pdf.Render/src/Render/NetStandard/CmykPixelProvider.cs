/*
 * Copies CMYK pixel bytes from the decoded image stream into a row buffer unchanged, four bytes
 * per pixel, and adds an opaque alpha byte after them, so each output pixel takes five bytes.
 */
using Mivoza.Pdf.Rendering.Core.PixelProviders;
using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.Render.NetStandard
{
    class CmykPixelProvider : PixelProvider
    {
        internal CmykPixelProvider(PdfVisualImage image)
            : base(image)
        {

        }

        internal override void UpdateAspect(int col, int row, byte[] row_buffer,
            int dst)
        {
            int src_index = (row * image.Width + col) * 4;

            image.ImageStream.Position = src_index;
            int read_bytes = image.ImageStream.Read(row_buffer, dst, 4);
            row_buffer[dst + 4] = 255; // alpha

        }

        internal override void CopyStream(int x, int y, int count, byte[] row_buffer,
            int dst)
        {
            int src_index = 0;
            int k = 0;

            while (count-- > 0)
            {
                // The stream is repositioned for every pixel, and output pixel k starts at dst +
                // 5k.
                src_index = (y * image.Width + x) * 4;
                image.ImageStream.Position = src_index;
                int read_bytes = image.ImageStream.Read(row_buffer, dst + 5 * k, 4);
                row_buffer[dst + 5 * k + 4] = 255; // alpha

                k++; x++;
            }

        }

    }
}
