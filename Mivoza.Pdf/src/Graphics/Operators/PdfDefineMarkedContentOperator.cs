/*
 * Carries the tag operand of the DefineMarkedContent operator type and writes it, followed by a
 * space, before the base class output.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfDefineMarkedContentOperator : PdfContentStreamOperator
    {
        private PdfCosName tag;

        public PdfDefineMarkedContentOperator()
            : base(PdfContentStreamOperatorType.DefineMarkedContent)
        { 
        }

        /// <summary>
        /// Accepts null, unlike the Tag setter; ProcessPackage then writes only the base output.
        /// </summary>
        public PdfDefineMarkedContentOperator(PdfCosName tag)
            : base(PdfContentStreamOperatorType.DefineMarkedContent)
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
                // tag.Value goes to ConnectPage exactly as stored, with no EscapeName step, and
                // the space that follows separates it from the base output.
                NetStandard.PdfTokenWriter.ConnectPage(stream, tag.Value);
                stream.WriteByte((byte)' ');
            }

            base.ProcessPackage(stream);
        }
    }
}
