/*
 * Mutable width and height in floats; the parameterless constructor gives a zero size.
 */
namespace DrabeRia.Common.PdfGenerator.Core.Models
{
    public class SizeF
    {
        public SizeF()
        {
        }

        public SizeF(float w, float h)
        {
            this.W = w;
            this.H = h;
        }

        public float W { get; set; }
        public float H { get; set; }
    }
}
