/*
 * Walks a content stream in one of two modes chosen by Unregister. In collecting mode AttachImage
 * gathers the Contents text of marked-content sections whose property list has Subtype /BatesN,
 * descends into Form XObjects through child parsers and skips over inline image data. In filtering
 * mode UnregisterDrive copies each operator's raw source bytes to the output stream, except those
 * inside a /BatesN section, including its opening and closing operators. Child parsers share the
 * openForms list with their parent, so a form already being parsed is not entered again.
 */
namespace Mivoza.Pdf.NetStandard
{
    using System.Collections.Generic;
    using Mivoza.Pdf.Content;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Graphics.Operators;

    /// <summary>
    ///     Class used to find and filter out Bates numbering marked content.
    /// </summary>
    internal class PaneCollection : PdfContentParser
    {
        /// <summary>
        /// Receives the copied operator bytes in filtering mode; it can be replaced through
        /// DeployBookmark before parsing.
        /// </summary>
        private PdfBlockStream outputStream;
        private bool filterBatesContent;
        /// <summary>
        /// Copy buffer of 16384 bytes; longer operators are copied in several reads.
        /// </summary>
        private byte[] copyBuffer;
        private List<string> batesTexts;
        /// <summary>
        /// Nesting depth inside a Bates section: 0 outside, 1 after its opening BDC, and one more
        /// for each BDC or BMC nested within it.
        /// </summary>
        private int markedContentDepth;
        /// <summary>
        /// Start offset of the open Bates section's opening operator, or -1 when none is open; it
        /// tells the EMC closing that section apart from an ordinary EMC.
        /// </summary>
        private long batesStartIndex;
        /// <summary>
        /// Forms currently being parsed along the nesting chain, compared by reference; the same
        /// list object is handed to child parsers.
        /// </summary>
        private List<object> openForms;

        /// <summary>
        ///     Creates new instance of the class.
        /// </summary>
        internal PaneCollection()
        {
            this.openForms = new List<object>();
            this.batesTexts = new List<string>();
            this.outputStream = new PdfBlockStream();
            this.copyBuffer = new byte[16384];
            this.markedContentDepth = 0;
            this.batesStartIndex = -1;
        }

        /// <summary>
        ///     Gets or sets the value indicating whether Bates numbering content is filtered out of the output stream.
        /// </summary>
        internal bool Unregister
        {
            get { return this.filterBatesContent; }
            set { this.filterBatesContent = value; }
        }

        /// <summary>
        ///     Gets or sets the output stream.
        /// </summary>
        internal PdfBlockStream DeployBookmark
        {
            get { return this.outputStream; }
            set { this.outputStream = value; }
        }

        /// <summary>
        ///     Gets the collection of encountered Bates numbering texts.
        /// </summary>
        internal List<string> ResolveBookmark
        {
            get { return this.batesTexts; }
        }

        /// <summary>
        ///     Handles operator.
        /// </summary>
        /// <param name="op">The operator to handle.</param>
        /// <param name="doubleOperands">Operators operands.</param>
        /// <param name="objectOperands">Operators operands.</param>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // The mode is checked on every operator, so changing Unregister during parsing
            // switches behaviour from the next operator on.
            if (this.filterBatesContent)
            {
                this.UnregisterDrive(op, doubleOperands, objectOperands);
            }
            else
            {
                this.AttachImage(op, doubleOperands, objectOperands);
            }
        }

        /// <summary>
        ///     Collects Bates numbering texts.
        /// </summary>
        /// <param name="op">Operator.</param>
        /// <param name="doubleOperands">Operators double operands.</param>
        /// <param name="objectOperands">Operators object operands.</param>
        internal void AttachImage(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                var name = objectOperands[0] as PdfCosName;
                var xobj = this.FindXObjectInResources(this.context as PdfCosDictionary, name);
                if (xobj != null)
                {
                    // Only forms not already open on the current nesting chain are parsed, which
                    // stops a form that draws itself, directly or through other forms, from
                    // recursing without end.
                    if (xobj.DisableToolbar("/Subtype", string.Empty) == "/Form" && !this.IsFormOpen(xobj))
                    {
                        // The child parser inherits the mode and shares openForms; the form is
                        // pushed before parsing and popped in finally, so the shared list stays
                        // balanced even if parsing throws.
                        var parser = new PaneCollection();
                        parser.openForms = this.openForms;
                        this.openForms.Add(xobj);
                        try
                        {
                            // The form's Parent entry points to the current context only while the
                            // child parses, and is cleared afterwards.
                            xobj[PdfNames.Parent] = this.context as PdfCosDictionary;
                            parser.Context = xobj;
                            parser.Unregister = this.filterBatesContent;
                            parser.ParseContent(xobj.DecodedStream, false, true);
                            xobj[PdfNames.Parent] = null;
                        }
                        finally
                        {
                            this.openForms.RemoveAt(this.openForms.Count - 1);
                        }
                        // Texts found inside the form are appended after those already collected,
                        // keeping the order in which they were met.
                        for (int i = 0; i < parser.ResolveBookmark.Count; i++)
                        {
                            this.batesTexts.Add(parser.ResolveBookmark[i]);
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                var properties = this.handlerLength.CloneServer(this.workBuffer, 0, 0);

                // Skip inline image data
                var ic = this.handlerLength.ProcessView.ReadByte();
                if (ic == 0x0D)
                {
                    // CR
                    if (this.handlerLength.ProcessView.Peek() == 0x0A)
                    {
                        // LF, CRLF
                        ic = this.handlerLength.ProcessView.ReadByte();
                    }
                }

                int previous = 0x00;
                while (ic != -1)
                {
                    if (ic == 0x45)
                    {
                        // E
                        ic = this.handlerLength.ProcessView.ReadByte();
                        if (ic == 0x49)
                        {
                            // I
                            if (RegistryInfo.CloseAspect(this.handlerLength.ProcessView.Peek()))
                            {
                                if (RegistryInfo.CloseAspect(previous) || previous == 0x3E || previous == 0x7E)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    previous = ic;
                    ic = this.handlerLength.ProcessView.ReadByte();
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                if (objectOperands.Count > 1)
                {
                    var properties = objectOperands[1] as PdfCosDictionary;
                    // Only a dictionary operand with Subtype /BatesN counts, and an empty Contents
                    // value is not recorded.
                    if (properties != null && properties.SelectSolution("/Subtype", string.Empty) == "/BatesN")
                    {
                        var batesText = properties.SelectSolution("/Contents", string.Empty);
                        if (batesText != string.Empty)
                        {
                            this.batesTexts.Add(batesText);
                        }
                    }
                }
            }
        }

        private bool IsFormOpen(object form)
        {
            foreach (var open in this.openForms)
            {
                if (object.ReferenceEquals(open, form))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Performs filtering.
        /// </summary>
        /// <param name="op">Operator.</param>
        /// <param name="doubleOperands">Operators double operands.</param>
        /// <param name="objectOperands">Operators object operands.</param>
        internal void UnregisterDrive(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Byte length of the current operator in the source, taken before base handling can
            // move the stream.
            long contentLength = this.operatorEndIndex - this.operatorStartIndex;
            if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                // Inside a Bates section every nested BDC raises the depth whatever its
                // properties, so the matching EMC operators count back down correctly.
                if (this.markedContentDepth > 0)
                {
                    this.markedContentDepth++;
                }
                else if (objectOperands.Count > 1)
                {
                    var properties = objectOperands[1] as PdfCosDictionary;
                    if (properties != null)
                    {
                        if (properties.SelectSolution("/Subtype", string.Empty) == "/BatesN")
                        {
                            this.markedContentDepth++;
                            this.batesStartIndex = this.operatorStartIndex;
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
            {
                if (this.markedContentDepth > 0)
                {
                    this.markedContentDepth++;
                }
            }
            else if (op == PdfContentStreamOperatorType.EndMarkedContent)
            {
                if (this.markedContentDepth > 0)
                {
                    this.markedContentDepth--;
                }
            }

            // Operators are copied only at depth 0, and dropped ones never reach
            // base.HandleOperator. The opening BDC leaves depth at 1 and the closing EMC returns
            // it to 0 while batesStartIndex is still set, so both are dropped with everything
            // between: q, a /BatesN BDC, BT, ET, EMC, Q writes only q and Q.
            if (this.markedContentDepth == 0)
            {
                if (op != PdfContentStreamOperatorType.EndMarkedContent ||
                    op == PdfContentStreamOperatorType.EndMarkedContent && this.batesStartIndex < 0)
                {
                    // The base parser sees the operator first, then the stream is moved back to
                    // the operator's start so the copy reads its own bytes; Read may return fewer
                    // bytes than asked, so only the count actually read is subtracted.
                    base.HandleOperator(op, doubleOperands, objectOperands);
                    this.handlerLength.ProcessView.Position = this.operatorStartIndex;
                    while (contentLength > 0)
                    {
                        int countOfBytesToRead = (int)System.Math.Min(contentLength, this.copyBuffer.Length);
                        countOfBytesToRead = this.handlerLength.ProcessView.Read(this.copyBuffer, 0, countOfBytesToRead);
                        this.outputStream.Write(this.copyBuffer, 0, countOfBytesToRead);
                        contentLength -= countOfBytesToRead;
                    }
                }

                // Closing the Bates section clears the marker, so later ordinary EMC operators at
                // depth 0 are copied again.
                if (op == PdfContentStreamOperatorType.EndMarkedContent && this.batesStartIndex >= 0)
                {
                    this.batesStartIndex = -1;
                }
            }
        }
    }
}
