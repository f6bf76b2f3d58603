using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Builds a rendition action: /R holds the rendition, /AN the screen annotation, /OP the
    /// operation code.
    /// </summary>
    internal class PdfRenditionAction : PdfAction
    {
        protected PdfMediaRendition parentColor;

        /// <summary>
        /// New instances start with an empty rendition and operation 0; /Next is cleared.
        /// </summary>
        internal PdfRenditionAction() : this(new PdfCosDictionaryContainer())
        {
            this.CosAction[PdfNames.Type] = PdfNames.Action;
            this.CosAction[PdfNames.S] = PdfNames.Rendition;
            SplitControl = new PdfMediaRendition();
            SplitQueue = 0;
            this.CosAction[PdfNames.Next] = null;
        }

        internal PdfRenditionAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
            // Only a container-typed /R is wrapped, so another dictionary type leaves the
            // rendition null.
            PdfCosDictionaryContainer rendition = cosDictionary[PdfNames.R] as PdfCosDictionaryContainer;
            if (rendition != null)
            {
                parentColor = new PdfMediaRendition(rendition);
            }
        }

        internal PdfMediaRendition SplitControl
        {
            get { return parentColor; }

            set
            {
                parentColor = value;

                if (parentColor != null)
                {
                    this.CosAction[PdfNames.R] = parentColor.BuildBuilder;
                }
                else
                {
                    this.CosAction[PdfNames.R] = null;
                }
            }
        }

        internal PdfScreenAnnotation QuoteResource
        {
            set
            {
                // A null value throws here, because there is no null branch.
                this.CosAction[PdfNames.AN] = value.DisposeToolbar;
            }
        }

        internal int SplitQueue
        {
            get
            {
                // Returns 0 when /OP is missing.
                return this.CosAction.InsertDrive("/OP", 0);
            }

            set
            {
                this.CosAction[PdfNames.OP] = new PdfCosNumber(value);
            }
        }
    }
}
