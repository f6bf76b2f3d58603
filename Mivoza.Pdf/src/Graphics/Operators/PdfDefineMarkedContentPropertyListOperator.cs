/*
 * Carries the tag and property-list operands of the DefineMarkedContentPropertyList operator type
 * and writes whichever are non-null, tag first and each followed by a space, ahead of the base
 * class output. The tag goes out through ConnectPage as its raw value, while the properties object
 * serializes itself through Save.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfDefineMarkedContentPropertyListOperator : PdfContentStreamOperator
    {
        private PdfCosName tag;

        /// <summary>
        /// The setter allows only a COS name or dictionary, while the two-argument constructor
        /// stores any value, null included.
        /// </summary>
        private PdfCosObject properties;

        public PdfDefineMarkedContentPropertyListOperator()
            : base(PdfContentStreamOperatorType.DefineMarkedContentPropertyList)
        { 
        }

        public PdfDefineMarkedContentPropertyListOperator(PdfCosName tag, PdfCosObject properties)
            : base(PdfContentStreamOperatorType.DefineMarkedContentPropertyList)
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
            if (tag != null)
            {
                NetStandard.PdfTokenWriter.ConnectPage(stream, tag.Value);
                stream.WriteByte((byte)' ');
            }

            if (properties != null)
            {
                // The save context is built only when there is a properties object to save, so a
                // tag-only operator never creates one.
                PdfSaveContext writer = new PdfSaveContext(0, stream, new PassThroughSecurityHandler(), false);
                properties.Save(writer, 0);
                stream.WriteByte((byte)' ');
            }

            base.ProcessPackage(stream);
        }
    }
}
