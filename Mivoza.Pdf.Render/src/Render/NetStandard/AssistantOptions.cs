/*
 * Keeps decoded PDF streams by integer index so they can be fetched later. CopyPciture fills the
 * map from a PDF dictionary, using the names in the base class's valuesInstance array as keys, and
 * ClearServer reads it back. JoinControl maps an index to itself, ReplaceTemplate returns -1 for
 * any name, and EditContext returns no GlyphDefinition. A matrix and a four-number array start at
 * fixed defaults and can be replaced through properties.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class AssistantOptions : DockingPaneScope
    {
        private Mivoza.Pdf.Graphics.PdfMatrix logDisposed;
        private double[] nodeToken;
        private Mivoza.Pdf.Graphics.Fonts.TrueType.EncodingRecord[] childWrapper; 
        private Dictionary<int, PdfStream> previousName;

        internal AssistantOptions()
        {
            base.currentSession = AddinService.addressCollection;
            this.logDisposed = new Mivoza.Pdf.Graphics.PdfMatrix();
            // Starts as 0, 0, 1, 1. DisposePage returns this same array, so element writes by a
            // caller change it here too.
            this.nodeToken = new double[4]
            {
                0.0,
                0.0,
                1.0,
                1.0
            };
            this.previousName = new Dictionary<int, PdfStream>();
            // A one-element array whose only entry stays null unless someone writes into the array
            // returned by BatchBuildTreeNode.
            this.childWrapper = new Mivoza.Pdf.Graphics.Fonts.TrueType.EncodingRecord[1]; 
        }

        internal Mivoza.Pdf.Graphics.PdfMatrix ReduceStub
        {
            get
            {
                return this.logDisposed;
            }
            set
            {
                this.logDisposed = value;
            }
        }

        internal double[] DisposePage
        {
            get
            {
                return this.nodeToken;
            }
            set
            {
                this.nodeToken = value;
            }
        }

        internal override Mivoza.Pdf.Graphics.Fonts.TrueType.EncodingRecord[] BatchBuildTreeNode
        {
            get
            {
                return this.childWrapper;
            }
        }

        /// <summary>
        /// Returns null for any index that CopyPciture has not stored.
        /// </summary>
        internal PdfStream ClearServer(int idLength)
        {
            PdfStream result = null;
            if (this.previousName.ContainsKey(idLength))
            {
                result = this.previousName[idLength];
            }
            return result;
        }

        internal override int JoinControl(int idLength)
        {
            return idLength;
        }

        protected override Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition EditContext(int idLength)
        {
            return null;
        }

        internal override int ReplaceTemplate(string idLength)
        {
            return -1;
        }

        /// <summary>
        /// For each non-null name at index i, looks up "/" + name, so "A" at index 65 is read from
        /// key "/A". The stream's DecodedStream is stored under 65; missing keys and non-stream
        /// values leave that index as it was.
        /// </summary>
        internal void CopyPciture(PdfCosDictionary idLength) 
        {
            for (int i = 0; i < this.valuesInstance.Length; i++)
            {
                if (this.valuesInstance[i] != null)
                {
                    PdfCosStream val = idLength["/" + this.valuesInstance[i]] as PdfCosStream;
                    if (val != null)
                    {
                        // A later call overwrites only the indices it finds, so entries from an
                        // earlier dictionary survive.
                        this.previousName[i] = val.DecodedStream;
                    }
                }
            }
        }
    }
}
