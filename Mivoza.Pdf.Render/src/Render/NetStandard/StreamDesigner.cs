namespace Mivoza.Pdf.Render.NetStandard
{
    using Mivoza.Pdf;

    internal class StreamDesigner
    {
        internal StreamDesigner()
        {
            // Every row is allocated up front, so callers can index any of the 4 rows and 32 slots
            // without a null check; values start at zero.
            valuesPosition = new double[4][];
            for (int i = 0; i < 4; i++)
            {
                valuesPosition[i] = new double[32];
            }
            lastVariable = new MethodAttribute[4][];
            for (int i = 0; i < lastVariable.Length; i++)
            {
                lastVariable[i] = new MethodAttribute[4];
                for (int j = 0; j < lastVariable[i].Length; j++)
                {
                    // Each cell gets its own instance, so changing one entry never affects
                    // another.
                    lastVariable[i][j] = new MethodAttribute();
                }
            }
        }
        internal MethodAttribute[][] lastVariable;
        internal double[][] valuesPosition;
    }
}
