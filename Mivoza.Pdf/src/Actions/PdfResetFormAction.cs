/*
 * Holds a ResetForm action's list of field names alongside its /Fields array, together with a flag
 * that says whether that list names the fields to reset or the fields to leave out. Only string
 * entries of /Fields are loaded into the list.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfResetFormAction : PdfAction
    {
        protected List<string> fields;

        public PdfResetFormAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.ResetForm;
            fields = new List<string>();
        }

        internal PdfResetFormAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
            fields = new List<string>();
            PdfCosArray fieldsArray = cosDictionary.ListCommand("/Fields", null);

            if (fieldsArray != null)
            {
                for (int i = 0; i < fieldsArray.Length; i++)
                {
                    PdfCosString fieldName = fieldsArray.SortPath(i) as PdfCosString;
                    if (fieldName != null)
                    {
                        fields.Add(fieldName.Value);
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns the live list. Adding to it does not touch /Fields, which is rebuilt
        /// only when a list is assigned.
        /// </summary>
        public List<string> Fields
        {
            get { return fields; }

            set
            {
                if (value == null)
                {
                    this.CosAction[PdfNames.Fields] = null;
                }
                else
                {
                    fields = value;

                    PdfCosArray fieldsArray = this.CosAction[PdfNames.Fields] as PdfCosArray;
                    if (fieldsArray == null)
                    {
                        fieldsArray = new PdfCosArray();
                        this.CosAction[PdfNames.Fields] = fieldsArray;
                    }

                    // The existing array is cleared and refilled in list order, so duplicates in
                    // the list become duplicate strings in /Fields.
                    fieldsArray.Clear();

                    for (int i = 0; i < fields.Count; i++)
                    {
                        PdfCosString fieldName = new PdfCosString(fields[i]);
                        fieldsArray.Add(fieldName);
                    }
                }
            }
        }

        public bool ResetFields
        {
            // Only bit 1 of /Flags counts. For example, /Flags 3 has it set and reads as false,
            // while /Flags 2 does not and reads as true. The setter writes 0 or 1, dropping any
            // other bits.
            get { return !((this.CosAction.InsertDrive("/Flags", 0) & 1) == 1); }

            set
            {
                int flags = (value) ? 0 : 1;
                this.CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }
    }
}
