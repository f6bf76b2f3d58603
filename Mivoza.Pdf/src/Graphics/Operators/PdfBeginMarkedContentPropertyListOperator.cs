/*
 * Carries the tag and property-list operands of the BeginMarkedContentPropertyList operator type
 * and writes them, in that order, ahead of the base class output. Both operands serialize
 * themselves through their own Save method, using one PdfSaveContext created per ProcessPackage
 * call.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfBeginMarkedContentPropertyListOperator : PdfContentStreamOperator
    {
        private PdfCosName tag;

        /// <summary>
        /// The Properties setter restricts this to a COS name or dictionary, but the two-argument
        /// constructor stores its argument unchecked, null included.
        /// </summary>
        private PdfCosObject properties;

        public PdfBeginMarkedContentPropertyListOperator()
            : base(PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
        {
        }

        public PdfBeginMarkedContentPropertyListOperator(PdfCosName tag, PdfCosObject properties)
            : base(PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
        {
            this.tag = tag;
            this.properties = properties;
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

        public PdfCosObject Properties
        {
            get
            {
                return properties;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("Properties");
                if (value.Type != PdfCosObjectType.Name && value.Type != PdfCosObjectType.Dictionary) throw new ArgumentOutOfRangeException("Properties", "Properties must be either a COS name or a COS dictionary.");
                properties = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The same context serves both Save calls below.
            PdfSaveContext writer = new PdfSaveContext(0, stream, new PassThroughSecurityHandler(), false);

            // Each operand is written only when non-null and is followed by a space, so a missing
            // tag or properties value simply drops out of the output.
            if (tag != null)
            {
                tag.Save(writer, 0);
                stream.WriteByte((byte)' ');
            }

            if (properties != null)
            {
                properties.Save(writer, 0);
                stream.WriteByte((byte)' ');
            }

            base.ProcessPackage(stream);
        }
    }
}
