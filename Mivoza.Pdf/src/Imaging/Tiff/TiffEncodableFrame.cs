using System;

namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// Which parts of the file a frame writes.
    /// </summary>
    [Flags]
    public enum TiffEncodableFrame
    {
        HeaderFirstFrame = 1,
        EndFrame = 2
    }
}
