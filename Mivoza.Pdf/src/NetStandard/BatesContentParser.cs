using System;
using System.Collections.Generic;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Validation;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Common;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Content.Fields;
using Mivoza.Pdf.Forms.Fields;
using Mivoza.Pdf.Annotations.WidgetAnnotations;
using Mivoza.Pdf.ExternalContent;


namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Defines the <see cref="BatesContentParser" />
    /// </summary>
    internal class BatesContentParser : PdfContentParser
    {
        /// <summary>
        /// When true, operators are routed to CopyOperator, which copies content while dropping
        /// Bates marked-content blocks, instead of only collecting Bates text.
        /// </summary>
        private bool copyMode;
        /// <summary>
        /// Scratch buffer for copying operator bytes from the source stream into the output in
        /// chunks of at most 16384 bytes.
        /// </summary>
        private byte[] copyBuffer;
        private PdfBlockStream output;
        /// <summary>
        /// Marked-content nesting depth inside a Bates block; zero means the current operator is
        /// outside any Bates block and gets copied.
        /// </summary>
        private int batesDepth;
        /// <summary>
        /// Start offset of the Bates block being skipped, or -1 when none is open; used to swallow
        /// the EMC that closes it.
        /// </summary>
        private long batesStart;
        /// <summary>
        /// Collects the /Contents text of every Bates marked-content block found, including those
        /// inside nested form XObjects.
        /// </summary>
        private List<string> batesNumbers;

        /// <summary>
        /// Initializes a new instance of the <see cref="BatesContentParser"/> class.
        /// </summary>
        /// <param name="beforeProperty">The beforeProperty<see cref="PdfContentStreamContainer"/></param>
        internal BatesContentParser(PdfContentStreamContainer beforeProperty) : base(beforeProperty)
        {
            batesNumbers = new List<string>();
            output = new PdfBlockStream();
            copyBuffer = new byte[16384];
            batesDepth = 0;
            batesStart = -1;
        }

        /// <summary>
        /// Gets or sets a value indicating whether CopyMode
        /// </summary>
        internal bool CopyMode
        {
            get
            {
                return copyMode;
            }
            set
            {
                copyMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the Output
        /// </summary>
        internal PdfBlockStream Output
        {
            get
            {
                return output;
            }
            set
            {
                output = value;
            }
        }

        /// <summary>
        /// Gets the BatesNumbers
        /// </summary>
        internal List<string> BatesNumbers
        {
            get
            {
                return batesNumbers;
            }
        }

        /// <summary>
        /// The HandleOperator
        /// </summary>
        /// <param name="op">The op<see cref="PdfContentStreamOperatorType"/></param>
        /// <param name="doubleOperands">The doubleOperands<see cref="double[]"/></param>
        /// <param name="objectOperands">The objectOperands<see cref="List{PdfCosObject}"/></param>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Copy mode and scan mode are exclusive; in copy mode no Bates text is collected.
            if (copyMode)
            {
                CopyOperator(op, doubleOperands, objectOperands);
                return;
            }
            
            ScanOperator(op, doubleOperands, objectOperands);
        }

        /// <summary>
        /// The ScanOperator
        /// </summary>
        /// <param name="op">The op<see cref="PdfContentStreamOperatorType"/></param>
        /// <param name="doubleOperands">The doubleOperands<see cref="double[]"/></param>
        /// <param name="objectOperands">The objectOperands<see cref="List{PdfCosObject}"/></param>
        internal void ScanOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                PdfCosName cosName = objectOperands[0] as PdfCosName;
                // The XObject name is resolved through the current resource context, so nested
                // forms resolve names in their own resources.
                PdfCosStream cosStream = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.XObject, cosName) as PdfCosStream;
                if (cosStream != null)
                {
                    // Only form XObjects carry content to scan; image XObjects are skipped.
                    if (cosStream.SelectSolution("/Subtype", "") == "/Form")
                    {
                        BatesContentParser ds = new BatesContentParser(contentStreamContainer);
                        // Parent is set so the child parser can fall back to the outer resources,
                        // and it is cleared after parsing so the stream keeps no extra key.
                        cosStream[PdfNames.Parent] = context as PdfCosDictionary;
                        ds.Context = cosStream;
                        // The child parser copies the copy-mode flag, but only Bates texts are
                        // merged back into this parser.
                        ds.CopyMode = copyMode;
                        ds.ParseContent(cosStream.DecodedStream, false, true);
                        cosStream[PdfNames.Parent] = null;

                        for (int n = 0; n < ds.BatesNumbers.Count; n++)
                        {
                            batesNumbers.Add(ds.BatesNumbers[n]);
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // The inline image dictionary is consumed here, so the raw sample bytes after ID
                // must be skipped by hand up to EI.
                PdfCosDictionary imageProperties = nameAvailable.ReadDictionary(workBuffer, 0L, 0);
                int b = nameAvailable.Stream.ReadByte();

                // A CR LF pair after ID counts as one separator, so the LF is not taken as the
                // first data byte.
                if (b == 13)
                {
                    if (nameAvailable.Stream.Peek() == 10)
                    {
                        b = nameAvailable.Stream.ReadByte();
                    }
                }

                int t = 0;
                while (b != -1)
                {
                    // 69 and 73 are 'E' and 'I'. EI counts as the end only when the byte after it
                    // and the byte before the E are delimiters, or the byte before is '>' or '~'
                    // (the end of a hex or ASCII85 stream), so EI inside binary samples does not
                    // end the image early.
                    if (b == 69)
                    {
                        b = nameAvailable.Stream.ReadByte();

                        if (b == 73 && PdfSyntaxHelper.IsWhitespace(nameAvailable.Stream.Peek()) && (PdfSyntaxHelper.IsWhitespace(t) || t == 62 || t == 126))
                        {
                            break;
                        }
                    }

                    // t holds the byte before the next one read, so it is the byte before a
                    // possible 'E'.
                    t = b;
                    b = nameAvailable.Stream.ReadByte();
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                if (objectOperands.Count > 1)
                {
                    PdfCosDictionary props = objectOperands[1] as PdfCosDictionary;
                    // Only BDC blocks whose property dictionary has /Subtype /BatesN count; blocks
                    // with empty /Contents are ignored.
                    if (props != null && props.SelectSolution("/Subtype", "") == "/BatesN")
                    {
                        string content = props.SelectSolution("/Contents", "");
                        if (content != "")
                        {
                            batesNumbers.Add(content);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The CopyOperator
        /// </summary>
        /// <param name="op">The op<see cref="PdfContentStreamOperatorType"/></param>
        /// <param name="doubleOperands">The doubleOperands<see cref="double[]"/></param>
        /// <param name="objectOperands">The objectOperands<see cref="List{PdfCosObject}"/></param>
        internal void CopyOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Byte length of the current operator with its operands in the source stream; the span
            // copied when the operator is kept.
            long distance = operatorEndIndex - operatorStartIndex;
            if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                // Inside a Bates block every BDC and BMC adds a level, so the EMC that closes an
                // inner block does not end the skip early.
                if (batesDepth > 0)
                {
                    batesDepth++;
                }
                else if (objectOperands.Count > 1)
                {
                    PdfCosDictionary props = objectOperands[1] as PdfCosDictionary;
                    if (props != null)
                    {
                        if (props.SelectSolution("/Subtype", "") == "/BatesN")
                        {
                            batesDepth++;
                            // Remembers that a Bates block is open, so its closing EMC is also
                            // left out after the depth falls back to zero.
                            batesStart = operatorStartIndex;
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
            {
                if (batesDepth > 0)
                {
                    batesDepth++;
                }
            }
            else if (op == PdfContentStreamOperatorType.EndMarkedContent)
            {
                if (batesDepth > 0)
                {
                    batesDepth--;
                }
            }

            if (batesDepth == 0)
            {
                // An EMC at depth zero is copied only when it does not close a Bates block;
                // otherwise the EMC of the removed block would stay unbalanced in the output.
                if (op != PdfContentStreamOperatorType.EndMarkedContent || (op == PdfContentStreamOperatorType.EndMarkedContent && batesStart < 0))
                {
                    base.HandleOperator(op, doubleOperands, objectOperands);
                    // The stream is rewound to the operator start so its original bytes are copied
                    // unchanged rather than written again from parsed operands.
                    nameAvailable.Stream.Position = operatorStartIndex;
                    while (distance > 0)
                    {
                        int count = (int)Math.Min(distance, copyBuffer.Length);
                        // Read may return fewer bytes than asked for, so the remaining length goes
                        // down by the bytes actually read.
                        count = nameAvailable.Stream.Read(copyBuffer, 0, count);
                        output.Write(copyBuffer, 0, count);
                        distance -= count;
                    }
                }

                // Clearing after the closing EMC lets later EMCs at depth zero be copied again.
                if (op == PdfContentStreamOperatorType.EndMarkedContent && batesStart >= 0)
                {
                    batesStart = -1;
                }
            }
        }
    }
}
