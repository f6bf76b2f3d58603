/*
 * Groups six double arrays, four doubles, nine ints and one uint as internal fields with no logic
 * of its own. The constructor sets nothing, so the arrays start as null and the numbers as zero
 * until other code assigns them.
 */
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class VectorScope
    {
        internal double[] idLength;

        internal double[] parentGenerator;

        internal double[] previousKeywords;

        internal double[] childKeywords;

        internal double addressCollection;

        internal int versionPosition;

        internal int windowHandle;

        internal int handlerLength;

        internal int timerLength;

        internal double[] valuesDisposed;

        internal double[] previousPropStore;

        internal double idCollection;

        internal double colorCount;

        internal int generatorInstance;

        internal int dataSet;

        internal double nextQuery;

        internal int childWrapper;

        internal uint firstOptions;

        internal int currentSession;

        internal int syncObjectToken;

        /// <summary>
        /// Initializes new instance of VectorScope class.
        /// </summary>
        internal VectorScope()
        {
        }
    }
}
