/*
 * Holds eight byte values fixed at construction and returns them through read-only properties, one
 * of which is computed from three others rather than stored. Nothing in the class writes the
 * fields after the constructor, so each property returns the same value for the life of an
 * instance.
 */
namespace Mivoza.Pdf.NetStandard
{
    class BitmapManager
    {
        /// <summary>
        /// Each argument is copied into the field of the same name with no range checks, so any
        /// byte value is accepted.
        /// </summary>
        public BitmapManager(byte lastVariable, byte valuesPosition, byte variableCache, byte variableLength, byte userDataID, byte categoryDisposed, byte parentColor, byte nodePosition)
        {
            this.lastVariable = lastVariable;
            this.valuesPosition = valuesPosition;
            this.variableCache = variableCache;
            this.variableLength = variableLength;
            this.userDataID = userDataID;
            this.categoryDisposed = categoryDisposed;
            this.parentColor = parentColor;
            this.nodePosition = nodePosition;
        }

        public byte SplitControl
        {
            get
            {
                return lastVariable;
            }
        }

        public byte QuoteResource
        {
            get
            {
                return valuesPosition;
            }
        }

        public byte SplitQueue
        {
            get
            {
                // The byte operands are promoted to int, so the arithmetic itself cannot overflow.
                // In the default unchecked context the cast then keeps only the low eight bits:
                // 20*20-10 = 390 gives 134, and 1*1-5 = -4 gives 252.
                return (byte)(lastVariable * valuesPosition - variableCache);
            }
        }

        public byte PublishServer
        {
            get
            {
                return variableCache;
            }
        }

        public byte ChangePlugin
        {
            get
            {
                return variableLength;
            }
        }

        public byte JoinSymbol
        {
            get
            {
                return userDataID;
            }
        }

        public byte SortConnection
        {
            get
            {
                return categoryDisposed;
            }
        }

        public byte DisconnectServer
        {
            get
            {
                return parentColor;
            }
        }

        public byte SearchOutline
        {
            get
            {
                return nodePosition;
            }
        }

        /// <summary>
        /// These fields back the properties above; SplitQueue has no field of its own and is
        /// recomputed on each read.
        /// </summary>
        private byte lastVariable;
        private byte valuesPosition;
        private byte variableCache;
        private byte variableLength;
        private byte userDataID;
        private byte categoryDisposed;
        private byte parentColor;
        private byte nodePosition;
    }
}
