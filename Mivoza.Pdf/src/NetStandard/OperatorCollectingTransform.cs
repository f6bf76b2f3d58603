using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using System.Collections.Generic;
using Mivoza.Pdf.Transforms;
namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents the transformation of a PDF page to collect its content stream operators.
    /// </summary>
    class OperatorCollectingTransform : PdfPageTransform
    {
        private PdfContentStreamOperatorCollection _testStream;

        internal OperatorCollectingTransform()
        {
            _testStream = new PdfContentStreamOperatorCollection();
        }
        /// <summary>
        /// Gets the test stream operators.
        /// </summary>
        /// <value>The test operators.</value>
        internal PdfContentStreamOperatorCollection TestStream { get { return _testStream; } }

        /// <summary>
        /// Only collects operators, writing nothing back to the page; both an array /Contents and
        /// a single content stream are parsed.
        /// </summary>
        internal override void SplitControl()
        {
            transformedStreams.Push(new PdfBlockStream());
            outputOperators = new List<PdfContentStreamOperator>();
            Setup();

            PdfCosArray contents = context.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
            PdfCosStream singleContents = context.ContentStreamContainer[PdfNames.Contents] as PdfCosStream;

            if (contents != null || singleContents != null)
            {
                PageTransformParser parser = new PageTransformParser(null, this);
                parser.Context = context;

                for (int i = 0; contents != null && i < contents.Length; i++)
                {
                    PdfCosStream stream = contents[i] as PdfCosStream;
                    if (stream != null)
                    {
                        // Each stream is parsed on its own, so an operator split across two
                        // streams is not joined.
                        parser.ParseContent(stream.DecodedStream, false, false);
                    }
                }

                if (singleContents != null)
                {
                    parser.ParseContent(singleContents.DecodedStream, false, false);
                }

                parser.HandleEndParsing();
            }

            CleanUp();
        }

        /// <summary>
        /// Transforms the pdf operator.
        /// </summary>
        /// <param name="input">The input operator.</param>
        /// <param name="output">The collection of output operators.</param>
        protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
        {
            // Every operator is recorded; only form operators go to output, so DeployMenuItem
            // walks into forms and records their operators as well.
            _testStream.Add(input);

            PdfDisplayFormXObjectOperator form = input as PdfDisplayFormXObjectOperator;
            if (form != null)
            {
                output.Add(form);
            }
        }
    }
}
