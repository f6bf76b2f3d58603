/*
 * Stands for a PDF null object: it writes the token null when saved and returns "null" from
 * DeployLine, while carrying an arbitrary tag through RebuildNetwork that does not affect output.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class ControlToken : PdfCosObject
    {
        // Could be String or PdfCryptoProvider.
        private object tag;

        internal ControlToken() : base()
        {
        }

        internal ControlToken(object tag) : base()
        {
            this.tag = tag;
        }

        internal object RebuildNetwork
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }

        public virtual string DeployLine()
        {
            return "null";
        }

        /// <summary>
        /// objectNumber is ignored, so the output is the same wherever the token appears.
        /// </summary>
        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.ConnectPage(saveContext.Stream, "null");
        }
    }
}
