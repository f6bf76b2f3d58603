/*
 * Walks a PDF content stream and records whether it sets any device RGB, CMYK or gray color,
 * either by naming a device color space or by using the direct RGB, CMYK or gray color operators.
 * Form XObjects drawn by the DisplayXObject operator are parsed by a child parser, and its flags
 * are ORed into this one's, so nested use counts. Parent and child share one list of open forms,
 * which keeps a form from being re-entered while it is being parsed. Inline image data is skipped
 * byte by byte, so image bytes are never read as operators. Read the three bool properties after
 * ParseContent has finished.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.NetStandard
{
    internal class TemplateInvoker : PdfContentParser
    {
        private bool usesRgb;

        private bool usesCmyk;

        private bool usesGray;

        /// <summary>
        /// Forms being parsed along the current chain of nested parsers, innermost last; one
        /// instance is shared by every level.
        /// </summary>
        private List<PdfCosStream> formsInProgress = new List<PdfCosStream>();

        internal bool DeployDockingPane
        {
            get
            {
                return usesRgb;
            }
        }

        internal bool Search
        {
            get
            {
                return usesCmyk;
            }
        }

        internal bool ClearPlugin
        {
            get
            {
                return usesGray;
            }
        }

        internal TemplateInvoker()
        {
        }

        /// <summary>
        /// Matches by reference identity, so a distinct stream object with identical content does
        /// not count as open.
        /// </summary>
        private bool IsFormInProgress(PdfCosStream form)
        {
            foreach (PdfCosStream open in this.formsInProgress)
            {
                if (object.ReferenceEquals(open, form))
                {
                    return true;
                }
            }
            return false;
        }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                PdfCosName key = objectOperands[0] as PdfCosName;
                PdfCosStream pdfCosStream = FindXObjectInResources(base.context as PdfCosDictionary, key);
                if (pdfCosStream != null)
                {
                    // Only forms that are not already open are descended into; a missing /Subtype
                    // reads as an empty string and is skipped, as are image XObjects.
                    if (pdfCosStream.SelectSolution("/Subtype", string.Empty) == "/Form" && !this.IsFormInProgress(pdfCosStream))
                    {
                        TemplateInvoker templateInvoker = new TemplateInvoker();
                        // Giving the child the same list means forms it opens are visible to this
                        // parser and to deeper levels.
                        templateInvoker.formsInProgress = this.formsInProgress;
                        // Pushed before parsing and popped in finally, so the list is restored
                        // even if the child throws; removing the last entry is correct because
                        // nesting pushes and pops in LIFO order.
                        this.formsInProgress.Add(pdfCosStream);
                        try
                        {
                            pdfCosStream[PdfNames.Parent] = (base.context as PdfCosDictionary);
                            templateInvoker.Context = pdfCosStream;
                            templateInvoker.ParseContent(pdfCosStream.DecodedStream, false, true);
                            pdfCosStream[PdfNames.Parent] = null;
                        }
                        finally
                        {
                            this.formsInProgress.RemoveAt(this.formsInProgress.Count - 1);
                        }
                        // Example: if this stream uses only gray and the form uses RGB, both the
                        // RGB and gray flags end up true here.
                        this.usesRgb = (this.usesRgb || templateInvoker.DeployDockingPane);
                        this.usesCmyk = (this.usesCmyk || templateInvoker.Search);
                        this.usesGray = (this.usesGray || templateInvoker.ClearPlugin);
                        return;
                    }
                }
            }
            else
            {
                if (op == PdfContentStreamOperatorType.BeginImage)
                {
                    PdfCosDictionary dictionary = base.handlerLength.CloneServer(base.workBuffer, 0L, 0);
                    // A 13 byte directly followed by 10 is consumed as one separator before the
                    // data begins.
                    int num = base.handlerLength.ProcessView.ReadByte();
                    if (num == 13)
                    {
                        if (base.handlerLength.ProcessView.Peek() == 10)
                        {
                            num = base.handlerLength.ProcessView.ReadByte();
                        }
                    }
                    int num2 = 0;
                    int num3;
                    // Scans until end of input (-1) or an end marker: 69 followed by 73, where
                    // RegistryInfo.CloseAspect accepts the byte after the 73, and the byte before
                    // the 69 either passes the same test or is 62 or 126.
                    for (; num != -1; num = num3)
                    {
                        if (num == 69)
                        {
                            num = base.handlerLength.ProcessView.ReadByte();
                            if (num == 73)
                            {
                                if (RegistryInfo.CloseAspect(base.handlerLength.ProcessView.Peek()))
                                {
                                    if (RegistryInfo.CloseAspect(num2) || num2 == 62 || num2 == 126)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // After a 69 that does not start a marker, the byte read after it becomes
                        // the previous byte and is not itself checked as a new 69.
                        num2 = num;
                        num3 = base.handlerLength.ProcessView.ReadByte();
                    }
                    return;
                }
                if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
                {
                    PdfCosName pdfCosName = objectOperands[0] as PdfCosName;
                    // Any color space name other than these three device names leaves every flag
                    // unchanged.
                    this.usesRgb = (this.usesRgb || pdfCosName.Value == "/DeviceRGB");
                    this.usesCmyk = (this.usesCmyk || pdfCosName.Value == "/DeviceCMYK");
                    this.usesGray = (this.usesGray || pdfCosName.Value == "/DeviceGray");
                    return;
                }
                if (op == PdfContentStreamOperatorType.SetFillColorSpace)
                {
                    PdfCosName pdfCosName = objectOperands[0] as PdfCosName;
                    this.usesRgb = (this.usesRgb || pdfCosName.Value == "/DeviceRGB");
                    this.usesCmyk = (this.usesCmyk || pdfCosName.Value == "/DeviceCMYK");
                    this.usesGray = (this.usesGray || pdfCosName.Value == "/DeviceGray");
                    return;
                }
                // The direct color operators imply their device space, so no operand needs to be
                // checked.
                if (op == PdfContentStreamOperatorType.SetRgbStroke || op == PdfContentStreamOperatorType.SetRgbFill)
                {
                    this.usesRgb = true;
                    return;
                }
                if (op == PdfContentStreamOperatorType.SetCmykStroke || op == PdfContentStreamOperatorType.SetCmykFill)
                {
                    this.usesCmyk = true;
                    return;
                }
                if (op == PdfContentStreamOperatorType.SetGrayStroke || op == PdfContentStreamOperatorType.SetGrayFill)
                {
                    this.usesGray = true;
                }
            }
        }
    }
}
