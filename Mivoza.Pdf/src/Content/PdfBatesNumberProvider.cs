using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System.Globalization;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Allows to specify Bates pagination number starting point, format and prefix and suffix to be added.
    /// </summary>
    public class PdfBatesNumberProvider
    {
        private int mediaType;
        private int isValid;
        private string stackImpl;
        private string deltaValue;

        /// <summary>
        /// Initializes a new instance of the PdfBatesNumberProvider class.
        /// </summary> 
        public PdfBatesNumberProvider()
        {
            // Defaults are start number 1 and six digits, so page index 0 gives "000001".
            mediaType = 1;
            isValid = 6;
            stackImpl = "";
            deltaValue = "";
        }

        /// <summary>
        /// Gets or sets Bates page numbering start page number.
        /// </summary>
        public int StartNumber
        {
            get
            {
                return mediaType;
            }
            set
            {
                mediaType = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of digits in Bates number. This parameter is not used if number occupies more digits than specified.
        /// Unused digits are padded with zeros to match specified number of digits.
        /// </summary>
        public int NumberOfDigits
        {
            get
            {
                return isValid;
            }
            set
            {
                isValid = value;
            }
        }

        /// <summary>
        /// Gets or sets character prefix for Bates number.
        /// </summary>
        public string Prefix
        {
            get
            {
                return stackImpl;
            }
            set
            {
                // Null is stored as an empty string so concatenation in GetBatesNumber always
                // works.
                stackImpl = value ?? "";
            }
        }

        /// <summary>
        /// Gets or sets character suffix for Bates number.
        /// </summary>
        public string Suffix
        {
            get
            {
                return deltaValue;
            }
            set
            {
                deltaValue = value ?? "";
            }
        }

        internal string SearchPartition()
        {
            // Settings as a Bates XML element; the invariant culture keeps the numbers free of
            // culture-specific formatting. Prefix and suffix are XML-escaped.
            return string.Format(CultureInfo.InvariantCulture, "<Bates start=\"{0}\" ndigits=\"{1}\" prefix=\"{2}\" suffix=\"{3}\"/>", mediaType, isValid, System.Security.SecurityElement.Escape(stackImpl), System.Security.SecurityElement.Escape(deltaValue));
        }

        /// <summary>
        /// Override this method to create Bates number based on PDF page number with custom algorithm (e.g. not incrememntal).
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public virtual string GetBatesNumber(int pageIndex)
        {
            // The number is StartNumber + pageIndex, padded with leading zeros to NumberOfDigits
            // and never cut. Example: start 100, index 5, 6 digits gives "000105"; with 2 digits
            // it stays "105".
            string number = string.Format(CultureInfo.InvariantCulture, "{0}", mediaType + pageIndex).PadLeft(isValid, '0');
            return stackImpl + number + deltaValue;
        } 
    }
}
