/*
 * Wraps one PDF stream object and reads and writes the entries the PDF standard defines for an
 * embedded file stream: its data, /Subtype, and the /Params size and dates. Setting HideDisk
 * replaces the data, sets /Filter and /DL, and writes /Params /Size. It then stamps /ModDate
 * through RegisterFunction, so reading RegisterFunction afterwards reflects the last data write.
 * The two date properties follow one pattern: a write creates /Params when it is missing, and a
 * read yields DateTime.MinValue when /Params or the date string is absent.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	internal class ComponentTable
    {
        /// <summary>
        /// Every property reads and writes this stream, and OpenDockingPane exposes it directly.
        /// </summary>
        private PdfCosStream lastNames;

        internal ComponentTable()
        {
            lastNames = new PdfCosStream();
        }

        internal ComponentTable(PdfCosStream lastNames)
        {
            this.lastNames = lastNames;
        }

        internal PdfCosStream OpenDockingPane
        {
            get
            {
                return lastNames;
            }
        }

        internal byte[] HideDisk
        {
            get
            {
                return (lastNames.DecodedStream as PdfBlockStream).ClearTreeNode();
            }

            set
            {
                // A null array is rejected before any entry is touched, so a failed call leaves
                // the stream as it was.
                if (value == null)
                {
                    throw new ArgumentNullException("fileData", "fileData cannot be null.");
                }

                lastNames.InternalStream = MemoryLoader.ProcessControl(new System.IO.MemoryStream(value));
                lastNames[PdfNames.Filter] = PdfNames.FlateDecode;
                // /DL and /Params /Size both take the length of the bytes passed in, measured
                // before they are handed to MemoryLoader.ProcessControl; for a 1,000-byte array
                // both become 1000.
                lastNames[PdfNames.DL] = new PdfCosNumber((double)value.Length);
                var paramsDictionary = lastNames[PdfNames.Params] as PdfCosDictionary;
                if (paramsDictionary == null)
                {
                    paramsDictionary = new PdfCosDictionary();
                    lastNames[PdfNames.Params] = paramsDictionary;
                }

                paramsDictionary[PdfNames.Size] = new PdfCosNumber((double)value.Length);
                // Each data write also resets /ModDate to the current local time.
                RegisterFunction = DateTime.Now;
            }
        }

        internal string ClearDialog
        {
            get
            {
                // /Subtype is read as text with an empty default, so a missing entry returns ""
                // without any decoding.
                string stringValue = lastNames.SelectSolution("/Subtype", "");
                // A non-empty value has its first character dropped before decoding, which undoes
                // the "/" that the setter prefixes.
                if (stringValue.Length > 0)
                {
                    stringValue = AddinCollection.DecodeNameToText(stringValue.Substring(1));
                }

                return stringValue;
            }

            set
            {
                string newValue = AddinCollection.EncodeTextToName(value);
                // The name is built from the converted result on the line above.
                lastNames[PdfNames.Subtype] = new PdfCosName("/" + newValue);
            }
        }

        internal DateTime EditClient
        {
            get
            {
                // DateTime.MinValue is what callers get when no creation date is stored.
                DateTime dateTimeValue = DateTime.MinValue;
                var paramsDictionary = lastNames[PdfNames.Params] as PdfCosDictionary;
                if (paramsDictionary != null)
                {
                    string value = paramsDictionary.SelectSolution("/CreationDate", "");
                    if (value != "")
                    {
                        dateTimeValue = OutlineSerializer.RegisterBookmark(value);
                    }
                }

                return dateTimeValue;
            }

            set
            {
                // A write creates /Params if it is absent, as the data setter does, so dates can
                // be set before any data.
                var paramsDictionary = lastNames[PdfNames.Params] as PdfCosDictionary;
                if (paramsDictionary == null)
                {
                    paramsDictionary = new PdfCosDictionary();
                    lastNames[PdfNames.Params] = paramsDictionary;
                }

                paramsDictionary[PdfNames.CreationDate] = new PdfCosString(OutlineSerializer.RegisterFunction(value));
            }
        }

        public DateTime RegisterFunction
        {
            get
            {
                DateTime dateTimeValue = DateTime.MinValue;
                var paramsDictionary = lastNames[PdfNames.Params] as PdfCosDictionary;
                if (paramsDictionary != null)
                {
                    string value = paramsDictionary.SelectSolution("/ModDate", "");
                    if (value != "")
                    {
                        dateTimeValue = OutlineSerializer.RegisterBookmark(value);
                    }
                }

                return dateTimeValue;
            }

            set
            {
                var paramsDictionary = lastNames[PdfNames.Params] as PdfCosDictionary;
                if (paramsDictionary == null)
                {
                    paramsDictionary = new PdfCosDictionary();
                    lastNames[PdfNames.Params] = paramsDictionary;
                }

                paramsDictionary[PdfNames.ModDate] = new PdfCosString(OutlineSerializer.RegisterFunction(value));
            }
        }
    }
}
