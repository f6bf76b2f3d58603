/*
 * Carries the single tag name operand of the BeginMarkedContent operator type and serializes it:
 * ProcessPackage writes the escaped tag and a space, then hands the stream to the base class's
 * ProcessPackage.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfBeginMarkedContentOperator : PdfContentStreamOperator
    {
        private PdfCosName tag;

        public PdfBeginMarkedContentOperator()
            : base(PdfContentStreamOperatorType.BeginMarkedContent)
        {
        }

        /// <summary>
        /// Unlike the Tag setter, this constructor accepts null, and a null tag makes
        /// ProcessPackage skip the operand entirely.
        /// </summary>
        public PdfBeginMarkedContentOperator(PdfCosName tag)
            : base(PdfContentStreamOperatorType.BeginMarkedContent)
        {
            this.tag = tag;
        }

        public PdfCosName Tag
        {
            get
            {
                return tag;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("Tag");
                tag = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            if (tag != null)
            {
                // EscapeName is applied to tag.Value before it reaches ConnectPage, and the
                // trailing space keeps the operand apart from whatever the base writes next.
                NetStandard.PdfTokenWriter.ConnectPage(stream, NetStandard.PdfSyntaxHelper.EscapeName(tag.Value, true));
                stream.WriteByte((byte)' ');
            }

            base.ProcessPackage(stream);
        }
    }
}
