using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Signature dictionary written as an indirect object whose Contents and ByteRange values are
    /// placeholders; it records stream offsets so the signature bytes can be patched in afterwards.
    /// </summary>
    internal class SignaturePlaceholderDictionary : PdfCosDictionaryContainer
    {
        internal SignaturePlaceholderDictionary(PdfBaseDigitalSignature lastVariable)
        {
            this.messageAvailable = lastVariable;
        }

        /// <summary>
        /// Copies every entry through ViewAssistant, then replaces a string Contents with a raw
        /// string built from its binary value so it is written verbatim.
        /// </summary>
        internal SignaturePlaceholderDictionary(PdfCosDictionary lastVariable)
        {
            foreach (string key in lastVariable.Keys)
                this[key] = lastVariable[key].ViewAssistant();

            PdfCosString pdfCosString = lastVariable[PdfNames.Contents] as PdfCosString;
            if (pdfCosString != null)
            {
                string newString = PdfValueConverter.ToHexString(pdfCosString.BinaryValue);
                this[PdfNames.Contents] = new PdfCosRawString(newString);
            }
        }

        /// <summary>
        /// Stream position just before the Contents value is written.
        /// </summary>
        internal long ProcessPackage
        {
            get { return previousMessage; }
            set { previousMessage = value; }
        }

        /// <summary>
        /// Stream position just after the Contents value is written; together with the start offset
        /// this bounds the reserved signature area.
        /// </summary>
        internal long ClearProject
        {
            get { return rootData; }
            set { rootData = value; }
        }

        /// <summary>
        /// Stream position where the ByteRange value begins, so the real range can overwrite the
        /// padded placeholder later.
        /// </summary>
        internal long UncheckCommand
        {
            get { return activeColor; }
            set { activeColor = value; }
        }
        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            this.WriteNoCheck(saveContext, objectNumber);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void WriteNoCheck(object saveContextObj, long objectNumber)
        {
            // The estimated signature length sets how many zero bytes are reserved in Contents; a
            // real signature longer than this will not fit the space.
            int estimatedSigLength = this.messageAvailable != null ? this.messageAvailable.SearchPlugin() : 0;

            PdfSaveContext saveContext = saveContextObj as PdfSaveContext;

            if (this.messageAvailable != null)
            {
                // Contents and ByteRange are replaced here when a signature is attached; otherwise
                // the values copied in by the constructor are kept on save.
                string newString = PdfValueConverter.ToHexString(new byte[estimatedSigLength]);
                this[PdfNames.Contents] = new PdfCosRawString(newString);
                // Fixed-width placeholder of 32 spaces inside brackets; the real ByteRange must fit
                // this width, because the bytes are overwritten in place and no offset may shift.
                this[PdfNames.ByteRange] = new PdfCosRawString("[" + "                                " + "]");
            }

            // Records this object's start offset under its object number for the cross-reference
            // table.
            saveContext.ObjectOffsets[ExtractDeployment] = saveContext.Stream.Position;

            PdfTokenWriter.WriteIntegers(saveContext.Stream, new long[] { ExtractDeployment });

            PdfTokenWriter.ConnectPage(saveContext.Stream, "0 obj\n");
            PdfTokenWriter.ConnectPage(saveContext.Stream, "<<\n");

            // Container values are written as indirect references "N 0 R"; all other values are
            // written inline.
            foreach (KeyValuePair<PdfCosName, PdfCosObject> kvp in this.DeleteDisk)
            {
                PdfCosDictionaryContainer pdfCosObjectContainer = kvp.Value as PdfCosDictionaryContainer;
                if (pdfCosObjectContainer != null)
                {
                    PdfTokenWriter.ConnectPage(saveContext.Stream, kvp.Key.Value + " ");
                    PdfTokenWriter.WriteIntegers(saveContext.Stream, new long[] { pdfCosObjectContainer.ExtractDeployment });
                    PdfTokenWriter.ConnectPage(saveContext.Stream, "0 R\n");
                }
                else
                {
                    PdfTokenWriter.ConnectPage(saveContext.Stream, kvp.Key.Value + " ");

                    // Offsets are captured right after the key and its space, so they point at the
                    // first byte of the value.
                    if (kvp.Key.Equals(PdfNames.ByteRange) && this.messageAvailable != null)
                    {
                        this.activeColor = saveContext.Stream.Position;
                    }
                    if (kvp.Key.Equals(PdfNames.Contents))
                        this.previousMessage = saveContext.Stream.Position;

                    kvp.Value.Save(saveContext, objectNumber);

                    if (kvp.Key.Equals(PdfNames.Contents))
                        this.rootData = saveContext.Stream.Position;
                }
            }
            PdfTokenWriter.ConnectPage(saveContext.Stream, ">>");
            PdfTokenWriter.ConnectPage(saveContext.Stream, "\nendobj\r\n");
        }

        long previousMessage;
        long rootData;
        long activeColor;
        PdfBaseDigitalSignature messageAvailable;
    }
}
