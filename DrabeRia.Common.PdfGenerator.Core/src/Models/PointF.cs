/*
 * Mutable 2D point holding float X and Y; the parameterless constructor leaves both at zero.
 */
namespace DrabeRia.Common.PdfGenerator.Core.Models
{
    public class PointF
    {
        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }
}
