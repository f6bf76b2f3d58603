namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Supplies an image encoder with the pixel rows of an image one at a time, so the whole
    /// image need not be held in memory.
    /// </summary>
    public interface IImageDataProvider
    {
        /// <summary>
        /// Copies row y of the image, as the encoder's pixel format lays it out, into buffer
        /// from offset on; count is the length of the buffer.
        /// </summary>
        void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count);
    }
}
