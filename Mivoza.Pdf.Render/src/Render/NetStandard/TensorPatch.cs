namespace Mivoza.Pdf.Render.NetStandard
{
    using Mivoza.Pdf;

    internal class TensorPatch
    {
        internal TensorPatch()
        {
            // Every row is allocated up front, so callers can index any of the 4 rows and 32 slots
            // without a null check; values start at zero.
            cornerColors = new double[4][];
            for (int i = 0; i < 4; i++)
            {
                cornerColors[i] = new double[32];
            }
            points = new PatchPoint[4][];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new PatchPoint[4];
                for (int j = 0; j < points[i].Length; j++)
                {
                    // Each cell gets its own instance, so changing one entry never affects
                    // another.
                    points[i][j] = new PatchPoint();
                }
            }
        }
        internal PatchPoint[][] points;
        internal double[][] cornerColors;
    }
}
