/*
 * A mutable rectangle of floats: position X, Y and size W, H. The parameterless constructor leaves
 * all four at zero.
 */
namespace DrabeRia.Common.PdfGenerator.Core.Models
{
    public class RectF
    {

        public RectF() { }
        
        public RectF(float x, float y, float w, float h)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
        }

        public float X { get; set; }
       
        public float Y { get; set; }

        public float W { get; set; }
     
        public float H { get; set; }
    }
}
