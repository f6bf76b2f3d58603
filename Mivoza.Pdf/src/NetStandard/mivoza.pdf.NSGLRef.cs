using Mivoza.Pdf.Core.Cos;
using System.Globalization;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Indirect object reference made of an object number and generation.
    /// </summary>
    internal class GroupScope : PdfCosObject
    {
        private long number;
        private int generation;
        public GroupScope() { wrapperInstance = PdfCosObjectType.IndirectReference; }

        public GroupScope(int number, int generation) : this() { this.number = number; this.generation = generation; }

        public long DeployPartition
        {
            get { return number; }
            set { number = value; }
        }

        public int RebuildStream
        {
            get { return generation; }
            set { generation = value; }
        }

        /// <summary>
        /// Example: number 12, generation 0 gives "12 0 R", with invariant digits whatever the
        /// current culture.
        /// </summary>
        public virtual string DetachComponent() => string.Format(CultureInfo.InvariantCulture, "{0} {1} R", number, generation);

        internal override void Save(DirectoryDictionary saveContext, long objectNumber)
        {
            StoreCollection.DisconnectBuilder(saveContext.QuoteResource, number, generation);
            StoreCollection.ConnectPage(saveContext.QuoteResource, "R");
        }

        /// <summary>
        /// Two references match only when both object number and generation are equal.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            GroupScope other = objectToMatch as GroupScope;
            if (other == null)
            {
                return false;
            }
            if (other.DeployPartition != DeployPartition)
            {
                return false;
            }
            return other.RebuildStream == RebuildStream;
        }
    }
}
