using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Wraps an embedded file stream: its compressed data, /Subtype type and the size and dates in
    /// /Params.
    /// </summary>
    internal class EmbeddedFileStream
    {
        private PdfCosStream cosStream;

        internal EmbeddedFileStream()
        {
            cosStream = new PdfCosStream();
        }

        internal EmbeddedFileStream(PdfCosStream filePartition)
        {
            this.cosStream = filePartition;
        }

        internal PdfCosStream CosStream { get { return cosStream; } }

        internal byte[] FileData
        {
            get
            {
                return (cosStream.DecodedStream as PdfBlockStream).ToArray();
            }
            set
            {
                if (value is null)
                {
                    throw new ArgumentNullException("fileData", "fileData cannot be null.");
                }

                // The data is always compressed here, whatever its size, and /DL together with
                // /Params /Size record the uncompressed length.
                cosStream.InternalStream = Filter.QuoteResource(new MemoryStream(value));

                cosStream[PdfNames.Filter] = PdfNames.FlateDecode;
                cosStream[PdfNames.DL] = new PdfCosNumber(value.Length);

                var paramsDict = cosStream[PdfNames.Params] as PdfCosDictionary;
                if (paramsDict is null)
                {
                    paramsDict = new PdfCosDictionary();
                    cosStream[PdfNames.Params] = paramsDict;
                }
                paramsDict[PdfNames.Size] = new PdfCosNumber(value.Length);
                // Replacing the data also stamps the modification date with local time.
                ModificationDate = DateTime.Now;
            }
        }

        internal string MimeType
        {
            get
            {
                string fileType = cosStream.SelectSolution("/Subtype", "");
                if (fileType.Length > 0)
                {
                    // /Subtype is stored as a name, so the leading slash is removed before the
                    // type is converted.
                    fileType = fileType.Substring(1);
                    fileType = PdfSyntaxHelper.UnescapeName(fileType);
                }
                return fileType;
            }
            set
            {
                string fileType = PdfSyntaxHelper.EscapeName(value);
                // The raw value is written here, not the converted fileType.
                cosStream[PdfNames.Subtype] = new PdfCosName("/" + value);
            }
        }

        internal DateTime CreationDate
        {
            get
            {
                // DateTime.MinValue stands for "no date": it is returned when /Params or the date
                // entry is missing or empty.
                DateTime date = DateTime.MinValue;
                var paramsDict = cosStream[PdfNames.Params] as PdfCosDictionary;
                if (!(paramsDict is null))
                {
                    string curDate = paramsDict.SelectSolution("/CreationDate", "");
                    if (curDate != "")
                    {
                        date = PdfValueConverter.ParsePdfDate(curDate);
                    }
                }
                return date;
            }
            set
            {
                var paramsDict = cosStream[PdfNames.Params] as PdfCosDictionary;
                if (paramsDict is null)
                {
                    paramsDict = new PdfCosDictionary();
                    cosStream[PdfNames.Params] = paramsDict;
                }
                paramsDict[PdfNames.CreationDate] = new PdfCosString(PdfValueConverter.FormatPdfDate(value));
            }
        }

        public DateTime ModificationDate
        {
            get
            {
                DateTime date = DateTime.MinValue;
                var paramsDict = cosStream[PdfNames.Params] as PdfCosDictionary;
                if (!(paramsDict is null))
                {
                    string curDate = paramsDict.SelectSolution("/ModDate", "");
                    if (curDate != "")
                    {
                        date = PdfValueConverter.ParsePdfDate(curDate);
                    }
                }
                return date;
            }
            set
            {
                var paramsDict = cosStream[PdfNames.Params] as PdfCosDictionary;
                if (paramsDict is null)
                {
                    paramsDict = new PdfCosDictionary();
                    cosStream[PdfNames.Params] = paramsDict;
                }
                paramsDict[PdfNames.ModDate] = new PdfCosString(PdfValueConverter.FormatPdfDate(value));
            }
        }
    }
}
