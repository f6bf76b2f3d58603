using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents PDF media clip data.
    /// </summary>
	internal class MediaClipData
    {
        private PdfCosDictionaryContainer dictionary;

        private FileSpecification dataFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.NetStandard.MediaClipData"/> class.
        /// </summary>
		internal MediaClipData()
        {
            // A new clip is a media clip data dictionary with a TF parameter already set.
            this.dictionary = new PdfCosDictionaryContainer();
            this.dictionary[PdfNames.S] = PdfNames.MCD;
            PdfCosDictionary parameters = new PdfCosDictionary();
            parameters[PdfNames.TF] = new PdfCosString("TEMPACCESS");
            this.dictionary[PdfNames.P] = parameters;
        }

        internal PdfCosDictionaryContainer BuildBuilder
        {
            get
            {
                return this.dictionary;
            }
            set
            {
                this.dictionary = value;
            }
        }

        internal string SearchPlugin
        {
            get
            {
                // Returns an empty string rather than null when N is absent.
                return this.dictionary.SelectSolution("/N", "");
            }
            set
            {
                this.dictionary[PdfNames.N] = new PdfCosString(value);
            }
        }

        public string SearchPartition
        {
            get
            {
                return this.dictionary.SelectSolution("/CT", "");
            }
            set
            {
                this.dictionary[PdfNames.CT] = new PdfCosString(value);
            }
        }

		internal FileSpecification UpdateAspect
        {
            get
            {
                return this.dataFile;
            }
            // The D entry follows the file specification object; null removes it.
            set
            {
                this.dataFile = value;
                if (this.dataFile != null)
                {
                    this.dictionary[PdfNames.D] = this.dataFile.CosObject;
                }
                else
                {
                    this.dictionary[PdfNames.D] = null;
                }
            }
        }
    }
}
