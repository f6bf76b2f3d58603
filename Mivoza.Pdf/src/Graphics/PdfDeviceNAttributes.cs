using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents PDF DeviceN Attributes dictionary. 
    /// </summary>
    public class PdfDeviceNAttributes
    {
        private PdfCosDictionary attributesDictionary;

        /// <summary>
        /// Gets attributed dictionary.
        /// </summary>
        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return attributesDictionary;
            }

            set
            {
                attributesDictionary = value;
            }
        }

        internal PdfDeviceNAttributes(PdfCosDictionary attributesDictionary)
        {
            this.attributesDictionary = attributesDictionary;
        }

        /// <summary>
        /// Creates new <see cref="PdfDeviceNAttributes"/> instance. 
        /// </summary>
        public PdfDeviceNAttributes()
            : this(new PdfCosDictionaryContainer())
        {

        }

    }
}
