using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core
{
    /// <summary>
    /// An image as it travels through the render list: the surface that supplies its pixels.
    /// </summary>
    public class GraphicImage
    {
        private PdfRenderingSurface image;

        public GraphicImage(PdfRenderingSurface image)
        {
            this.image = image;
        }

        public PdfRenderingSurface Image
        {
            get { return image; }
        }
    }
}
