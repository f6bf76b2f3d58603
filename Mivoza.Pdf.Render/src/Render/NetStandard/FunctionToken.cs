/*
 * Holds one item's data: a DockingPaneScope built from a stream, several flags, a coordinate
 * array, bounding boxes and an int array, all exposed through plain properties. SearchServer is
 * the factory that builds the DockingPaneScope and records a flag. RemoveActivator maps the stored
 * coordinates through a PdfMatrix into a fresh array. PcitureSerializer reaches this object
 * through its ExtractDirectory property and reads DetachBitmap from it.
 */
using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class FunctionToken
    {
        private DockingPaneScope idLength;

        private bool parentGenerator;

        private bool previousKeywords;

        private bool childKeywords;

        private double[] addressCollection;

        private bool versionPosition;

        private BoundingBox[] windowHandle;

        private int[] handlerLength;

        public FunctionToken()
        {
        }

        internal DockingPaneScope DetachBitmap
        {
            get
            {
                return this.idLength;
            }
            set
            {
                this.idLength = value;
            }
        }

        internal bool OpenTreeNode
        {
            get
            {
                return this.parentGenerator;
            }
            set
            {
                this.parentGenerator = value;
            }
        }

        internal bool OpenEmulator
        {
            get
            {
                return this.previousKeywords;
            }
            set
            {
                this.previousKeywords = value;
            }
        }

        internal bool ListWindow
        {
            get
            {
                return this.childKeywords;
            }
            set
            {
                this.childKeywords = value;
            }
        }

        internal double[] DeleteSelection
        {
            get
            {
                return this.addressCollection;
            }
            set
            {
                this.addressCollection = value;
            }
        }

        internal bool FormatMenuItem
        {
            get
            {
                return this.versionPosition;
            }
            set
            {
                this.versionPosition = value;
            }
        }

        internal BoundingBox[] SplitStore
        {
            get
            {
                return this.windowHandle;
            }
            set
            {
                this.windowHandle = value;
            }
        }

        internal int[] RebuildContext
        {
            get
            {
                return this.handlerLength;
            }
            set
            {
                this.handlerLength = value;
            }
        }

        /// <summary>
        /// Returns a new array holding DeleteSelection's coordinates transformed by the matrix. The
        /// incoming values of the first and third arguments are not read, and DeleteSelection must
        /// be set first or the Clone call throws.
        /// </summary>
        internal double[] RemoveActivator(int idLength, PdfMatrix parentGenerator, double[] previousKeywords)
        {
            // Cloning leaves the stored coordinates untouched, so repeated calls with different
            // matrices each start from the same points.
            previousKeywords = (double[])this.addressCollection.Clone();
            parentGenerator.TransformPoints(previousKeywords);
            return previousKeywords;
        }

        /// <summary>
        /// Builds a token whose DetachBitmap comes from the stream, the two strings, the int and
        /// the last flag; the fifth argument only sets FormatMenuItem.
        /// </summary>
        internal static FunctionToken SearchServer(Stream idLength, string parentGenerator, string previousKeywords, int childKeywords, bool addressCollection, bool versionPosition)
        {
            FunctionToken functionToken = new FunctionToken();
            // Any failure while building is swallowed and leaves DetachBitmap null.
            // PcitureSerializer.NavigateClient then returns codes unchanged.
            try
            {
                functionToken.DetachBitmap = DockingPaneScope.RebuildDatabase(idLength, parentGenerator, previousKeywords, childKeywords, versionPosition);
            }
            catch
            {
            }
            // This is set after the try, so the flag is kept even when the build failed.
            functionToken.FormatMenuItem = addressCollection;
            return functionToken;
        }
    }
}
