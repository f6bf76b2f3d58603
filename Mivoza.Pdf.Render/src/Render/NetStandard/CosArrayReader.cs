/*
 * Converts PDF COS arrays of numbers into plain int or double arrays, one element per entry,
 * keeping their order.
 */
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Render.NetStandard
{
    internal class CosArrayReader
    {
        #region LoadMenu

        /// <summary>
        /// Every entry must be a PdfCosNumber, because any other entry makes the as-cast yield null
        /// and the Value access throw. A null array throws on Length.
        /// </summary>
        internal static int[] ToIntArray(PdfCosArray idLength)
        {
            var bitmap = new int[idLength.Length];

            for (var i = 0; i < bitmap.Length; i++)
            {
                var parentGenerator = idLength[i] as PdfCosNumber;
                // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
                bitmap[i] = (int)parentGenerator.Value;
            }

            return bitmap;
        }

        #endregion

        #region ChangeTemplate

        internal static double[] ToDoubleArray(PdfCosArray idLength)
        {
            // A null array yields an empty result instead of throwing, unlike ToIntArray.
            if (idLength != null)
            {
                var bitmap = new double[idLength.Length];
                for (var i = 0; i < bitmap.Length; i++)
                {
                    var parentGenerator = idLength[i] as PdfCosNumber;
                    bitmap[i] = parentGenerator.Value;
                }
                return bitmap;
            }
            else
            {
                return new double[0];
            }
        }

        #endregion
    }
}
