/*
 * Runs a page-level content transform that walks a page's content streams and records every
 * operator it meets into the collection exposed as NavigatePackage. SplitControl sets up a fresh
 * output stream and operator list. It then lets a ReferenceEditor parse each content stream and
 * pass the operators to TransformOperator, and finally calls CleanUp. Only form XObject display
 * operators reach the output list.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Transforms;

namespace Mivoza.Pdf.NetStandard
{
    internal class ControlProvider : PdfPageTransform
    {
		
        /// <summary>
        /// Collects operators across every SplitControl call on this instance; nothing here clears
        /// it, so a second run appends after the first.
        /// </summary>
        private PdfContentStreamOperatorCollection variableInitialized;

        internal ControlProvider()
        {
            variableInitialized = new PdfContentStreamOperatorCollection();
        }

        internal PdfContentStreamOperatorCollection NavigatePackage
        {
            get
            {
                return variableInitialized;
            }
        }

        internal override void SplitControl()
        {
            // A new output stream and list are set up before Setup runs, so each call starts with
            // empty output.
            transformedStreams.Push(new PdfBlockStream());
            outputOperators = new List<PdfContentStreamOperator>();
            Setup();
            // An array-valued Contents is parsed entry by entry and a single stream Contents is parsed
            // directly; any other kind of Contents is skipped, leaving the collection empty.
            var contentsEntry = context.ContentStreamContainer[PdfNames.Contents];
            PdfCosArray contents = contentsEntry as PdfCosArray;
            if (contents != null)
            {
                ReferenceEditor parser = new ReferenceEditor(this);
                parser.Context = context;
                // One parser serves all array entries, and HandleEndParsing runs once after the
                // last one, so parsing state carries from one stream into the next; entries that
                // are not streams are skipped.
                for (int i = 0; i < contents.Length; i++)
                {
                    var stream = contents[i] as PdfCosStream;
                    if (stream != null)
                    {
                        parser.ParseContent(stream.DecodedStream, false, false);
                    }
                }

                parser.HandleEndParsing();
            }
            else
            {
                var singleStream = contentsEntry as PdfCosStream;
                if (singleStream != null)
                {
                    ReferenceEditor singleParser = new ReferenceEditor(this);
                    singleParser.Context = context;
                    singleParser.ParseContent(singleStream.DecodedStream, false, false);
                    singleParser.HandleEndParsing();
                }
            }

            CleanUp();
        }

        protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
        {
            // Every operator is recorded before filtering, so the collection holds all parsed
            // operators while the output keeps only form drawing.
            variableInitialized.Add(input);
            PdfDisplayFormXObjectOperator displayFormOperator = input as PdfDisplayFormXObjectOperator;
            if (displayFormOperator != null)
            {
                output.Add(displayFormOperator);
            }
        }
    }
}
