/*
 * Holds settings with no behavior of its own: two strings, a PdfCosArray and six long values. Each
 * is read and written through a property whose name differs from its field, so map property to
 * field by the accessors below.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class NetworkSettings
    {
        /// <summary>
        /// revocationstring and validation start as null while ocspsupportstring starts empty. As a
        /// result, OpenTreeNode and SearchServer return null until assigned, but OpenEmulator
        /// returns an empty string.
        /// </summary>
        private string revocationstring;
        private PdfCosArray validation;
        private string ocspsupportstring = "";
        /// <summary>
        /// Each long field starts at long.MaxValue and keeps it until its setter runs, so a reader
        /// sees long.MaxValue for any value not yet assigned.
        /// </summary>
        private long digestSize = long.MaxValue;
        private long blockSize = long.MaxValue;
        private long outputTag = long.MaxValue;
        private long sharedIVJumpMultiplier = long.MaxValue;
        private long globalFlags = long.MaxValue;
        private long encodingOptions = long.MaxValue;

        internal NetworkSettings()
        {
        }

        /// <summary>
        /// The getter is public but the setter internal, so outside the assembly this string is
        /// read-only; OpenEmulator below works the same way.
        /// </summary>
        public string OpenTreeNode
        {
            get => revocationstring;
            internal set => revocationstring = value;
        }

        public string OpenEmulator
        {
            get => ocspsupportstring;
            internal set => ocspsupportstring = value;
        }

        internal long ListWindow
        {
            get => digestSize;

            set => digestSize = value;
        }

        internal long DeleteSelection
        {
            get => blockSize;

            set => blockSize = value;
        }

        internal long FormatMenuItem
        {
            get => outputTag;

            set => outputTag = value;
        }

        internal long SplitStore
        {
            get => sharedIVJumpMultiplier;

            set => sharedIVJumpMultiplier = value;
        }

        internal long RebuildContext
        {
            get => globalFlags;

            set => globalFlags = value;
        }

        internal long RemoveActivator
        {
            get => encodingOptions;

            set => encodingOptions = value;
        }

        internal PdfCosArray SearchServer
        {
            get => validation;
            set => validation = value;
        }
    }
}
