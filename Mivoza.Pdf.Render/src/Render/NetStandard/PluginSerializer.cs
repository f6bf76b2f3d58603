/*
 * Holds two long values and a long array behind internal get/set properties, with no checks or
 * logic of its own.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    class PluginSerializer
    {
        private long lastVariable;
        private long valuesPosition;
        /// <summary>
        /// The setter keeps the caller's array reference, so later changes to that array show
        /// through UpdateAspect.
        /// </summary>
        private long[] variableCache;

        public PluginSerializer() { }

        internal long SearchPlugin
        {
            get { return lastVariable; }
            set { lastVariable = value; }
        }

        internal long SearchPartition
        {
            get { return valuesPosition; }
            set { valuesPosition = value; }
        }

        internal long[] UpdateAspect
        {
            get { return variableCache; }
            set { variableCache = value; }
        }
    }
}
