namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Rendering surface with one byte channel per pixel, for images with a single colour component.
    /// </summary>
    public class SingleChannelRenderingSurface : NChannelRenderingSurface
    {
        public SingleChannelRenderingSurface(int x, int y, int width, int height)
            : base(x, y, width, height, 1)
        {
        }
    }
}
