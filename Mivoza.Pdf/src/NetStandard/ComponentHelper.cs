/*
 * Stateless integer helpers: a rounded multiply-and-divide-by-255, and a linear mapping from one
 * range to another.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    internal class ComponentHelper
    {
        internal static int MultiplyDiv255(int value, int factor)
        {
            value = value * factor + 128;
            // The shift binds looser than the addition, so this is (v + (v >> 8)) >> 8; for
            // 255*255, the value 65153 becomes (65153 + 254) >> 8 = 255.
            return value + (value >> 8) >> 8;
        }

        internal static double MapRange(double value, double sourceStart, double sourceEnd, double targetStart, double targetEnd)
        {
            if (sourceStart == sourceEnd)
            {
                return targetStart;
            }
            if (targetStart == targetEnd)
            {
                return targetStart;
            }
            return targetStart + (value - sourceStart) * (targetEnd - targetStart) / (sourceEnd - sourceStart);
        }
    }
}
