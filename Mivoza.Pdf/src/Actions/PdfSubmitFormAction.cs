/*
 * Wraps a PDF SubmitForm action dictionary and exposes its target address, field list and /Flags
 * bits as typed properties. Each property except Fields reads the dictionary on every access.
 * Fields returns a string list, which the internal constructor fills from /Fields and which the
 * setter writes back. Each flag setter reads /Flags through InsertDrive, changes only its own bits
 * and stores the whole integer back, so properties can be set in any order without losing each
 * other's bits.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfSubmitFormAction : PdfAction
    {
        /// <summary>
        /// The Fields getter returns this list itself; its contents reach the /Fields array only
        /// when the Fields setter runs.
        /// </summary>
        protected List<string> fields;

        /// <summary>
        /// A new action gets /S SubmitForm. SubmitFields = false then sets bit value 1 (0|1 = 1),
        /// and the FDF format clears bits 4, 32 and 256, leaving /Flags at 1; no /Fields entry is
        /// written.
        /// </summary>
        public PdfSubmitFormAction()
        {
            this.CosAction[PdfNames.S] = PdfNames.SubmitForm;
            this.fields = new List<string>();
            this.SubmitFields = false;
            this.DataFormat = PdfSubmitDataFormat.FDF;
        }

        /// <summary>
        /// Adopts an existing dictionary and copies the string entries of its /Fields array into
        /// the list; when ListCommand yields null the list stays empty.
        /// </summary>
        internal PdfSubmitFormAction(PdfCosDictionary lastVariable)
            : base(lastVariable)
        {
            this.fields = new List<string>();
            PdfCosArray pdfCosArray1 = lastVariable.ListCommand("/Fields", null);
            if (pdfCosArray1 == null)
                return;
            for (int index = 0; index < pdfCosArray1.Length; ++index)
            {
                // Entries that are not PdfCosString are skipped, so the list can be shorter than
                // the array.
                PdfCosString pdfCosString = pdfCosArray1.SortPath(index) as PdfCosString;
                if (pdfCosString != null)
                    this.fields.Add(pdfCosString.Value);
            }
        }

        public string Url
        {
            get
            {
                string str = "";
                // /F may be a file specification dictionary, whose own /F holds the address, or
                // the address may sit in the action's /F directly; both paths fall back to an
                // empty string.
                PdfCosDictionary pdfCosDictionary = this.CosAction[PdfNames.F] as PdfCosDictionary;
                if (pdfCosDictionary != null)
                    str = pdfCosDictionary.SelectSolution("/F", "");
                else
                    str = this.CosAction.SelectSolution("/F", "");
                return str;
            }
            set
            {
                // The setter always writes through a dictionary: when /F is missing or is not a
                // dictionary, a new one tagged /FS /URL replaces it, and the address goes into its
                // /F.
                PdfCosDictionary pdfCosDictionary = this.CosAction[PdfNames.F] as PdfCosDictionary;
                if (pdfCosDictionary == null)
                {
                    pdfCosDictionary = new PdfCosDictionary();
                    pdfCosDictionary[PdfNames.FS] = PdfNames.URL;
                    this.CosAction[PdfNames.F] = pdfCosDictionary;
                }
                pdfCosDictionary[PdfNames.F] = new PdfCosString(value);
            }
        }

        public PdfSubmitDataFormat DataFormat
        {
            get
            {
                PdfSubmitDataFormat dataFormat = PdfSubmitDataFormat.FDF;
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                // Bits are tested in a fixed priority, 256 then 32 then 4, so mixed flags resolve
                // to one format; for example /Flags 36 (32|4) reads as XFDF, and none of the three
                // set reads as FDF.
                if ((flags & 256) == 256)
                    dataFormat = PdfSubmitDataFormat.Pdf;
                else if ((flags & 32) == 32)
                    dataFormat = PdfSubmitDataFormat.XFDF;
                else if ((flags & 4) == 4)
                    dataFormat = PdfSubmitDataFormat.HTML;
                else
                    dataFormat = PdfSubmitDataFormat.FDF;
                return dataFormat;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                // Each case leaves one of the format bits 4, 32 and 256 set, or none for FDF,
                // because -5, -33 and -257 are the complements of 4, 32 and 256. For example,
                // /Flags 6 set to Pdf becomes 6&~4 = 2, then 2|256 = 258. Any other value writes
                // /Flags back unchanged.
                switch (value)
                {
                    case PdfSubmitDataFormat.FDF:
                        flags &= -5;
                        flags &= -33;
                        flags &= -257;
                        break;
                    case PdfSubmitDataFormat.HTML:
                        flags |= 4;
                        flags &= -33;
                        flags &= -257;
                        break;
                    case PdfSubmitDataFormat.Pdf:
                        flags &= -5;
                        flags &= -33;
                        flags |= 256;
                        break;
                    case PdfSubmitDataFormat.XFDF:
                        flags &= -5;
                        flags |= 32;
                        flags &= -257;
                        break;
                }
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public List<string> Fields
        {
            get
            {
                return this.fields;
            }
            set
            {
                // A null value assigns null to the /Fields entry and leaves the cached list as it
                // was.
                if (value == null)
                {
                    this.CosAction[PdfNames.Fields] = null;
                }
                else
                {
                    // The caller's list itself is kept, so later edits to it change what the
                    // getter returns but not /Fields until the setter runs again.
                    this.fields = value;
                    // An existing array is reused and cleared before refilling, so it ends up
                    // holding the new names in list order.
                    PdfCosArray pdfCosArray = this.CosAction[PdfNames.Fields] as PdfCosArray;
                    if (pdfCosArray == null)
                    {
                        pdfCosArray = new PdfCosArray();
                        this.CosAction[PdfNames.Fields] = pdfCosArray;
                    }
                    pdfCosArray.Clear();
                    for (int index = 0; index < this.fields.Count; ++index)
                    {
                        PdfCosString pdfCosString = new PdfCosString(this.fields[index]);
                        pdfCosArray.Add(pdfCosString);
                    }
                }
            }
        }

        public bool SubmitFields
        {
            get
            {
                // Inverted sense: true means bit value 1 is clear, so setting that bit makes this
                // getter return false.
                return (this.CosAction.InsertDrive("/Flags", 0) & 1) != 1;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags &= 65534;
                else
                    flags |= 1;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        /// <summary>
        /// Each boolean from here on maps to one /Flags bit: 2, 8, 16, 64, 128, 512, 1024 and 8192
        /// in order. The getter tests that bit, and the setter ORs it in or ANDs with its
        /// complement (for example -3 is ~2).
        /// </summary>
        public bool IncludeNoValueFields
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 2) == 2;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 2;
                else
                    flags &= -3;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public bool UseHttpGet
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 8) == 8;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 8;
                else
                    flags &= -9;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public bool SubmitCoordinates
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 16) == 16;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 16;
                else
                    flags &= -17;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public bool IncludeAppendSaves
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 64) == 64;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 64;
                else
                    flags &= -65;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public bool IncludeAnnotations
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 128) == 128;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 128;
                else
                    flags &= -129;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public bool UseCanonicalDateTimeFormat
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 512) == 512;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 512;
                else
                    flags &= -513;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public bool ExcludeNonUserAnnotations
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 1024) == 1024;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 1024;
                else
                    flags &= -1025;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }

        public bool EmbedForm
        {
            get
            {
                return (this.CosAction.InsertDrive("/Flags", 0) & 8192) == 8192;
            }
            set
            {
                int flags = this.CosAction.InsertDrive("/Flags", 0);
                if (value)
                    flags |= 8192;
                else
                    flags &= -8193;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber((double)flags);
            }
        }
    }
}
