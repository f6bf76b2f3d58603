/*
 * Writes a signature dictionary with fixed-size placeholder values and records where its Contents
 * and ByteRange values land in the output stream. It is created either from a PdfDigitalSignature,
 * whose Contents placeholder is sized at save time, or by copying an existing dictionary. Save
 * writes the object header, then each entry, then the closing tokens, setting the positions
 * exposed by SplitActivator, PrintPlugin and AttachPciture. Those positions hold meaningful values
 * only after Save has run.
 */
using Mivoza.Pdf.Core.Cos;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using System;
using Mivoza.Pdf.DigitalSignatures;

namespace Mivoza.Pdf.NetStandard
{
    internal class PartitionCollection : PdfCosDictionaryContainer
    {
        private PdfDigitalSignature signature;
        /// <summary>
        /// Stream position just before the Contents value is written; the next field holds the
        /// position just after it.
        /// </summary>
        private long contentsStart;
        private long contentsEnd;
        /// <summary>
        /// Stream position where the ByteRange value starts.
        /// </summary>
        private long byteRangePosition;

        internal PartitionCollection(PdfDigitalSignature signature)
        {
            this.signature = signature;
        }

        /// <summary>
        /// Copies every entry through ViewAssistant, then replaces Contents, when it is a string,
        /// with its bytes hex-encoded as a raw string, and replaces ByteRange with a fixed-width
        /// raw placeholder of spaces in brackets.
        /// </summary>
        internal PartitionCollection(PdfCosDictionary source)
        {
            foreach(string key in source.Keys)
            {
                this[key] = source[key].ViewAssistant();
            }
            if (source[PdfNames.Contents] is PdfCosString contents)
            {
                string hex = OutlineSerializer.HideDisk(contents.BinaryValue);
                this[PdfNames.Contents] = new PdfCosRawString(hex);
            }
            this[PdfNames.ByteRange] = new PdfCosRawString("[                                ]");
        }

        internal long SplitActivator
        {
            get { return contentsStart; }
            set { contentsStart = value; }
        }

        internal long PrintPlugin
        {
            get { return contentsEnd; }
            set { contentsEnd = value; }
        }

        internal long AttachPciture
        {
            get { return byteRangePosition; }
            set { byteRangePosition = value; }
        }

        internal override void Save(DirectoryDictionary saveContext, long objectNumber)
        {
            if (signature != null)
            {
                // Hex-encodes a zero-filled array of EditForm() bytes, so Contents reserves room
                // whose length depends on that count.
                string placeholder = OutlineSerializer.HideDisk(new byte[signature.EditForm()]);
                this[PdfNames.Contents] = new PdfCosRawString(placeholder);
            }
            // The object's starting offset is stored in PublishServer under DeployPartition before
            // the "n 0 obj" header is written.
            saveContext.PublishServer[DeployPartition] = saveContext.QuoteResource.Position;
            StoreCollection.DisconnectBuilder(saveContext.QuoteResource, DeployPartition);
            StoreCollection.ConnectPage(saveContext.QuoteResource, "0 obj\n");
            StoreCollection.ConnectPage(saveContext.QuoteResource, "<<\n");
            foreach(KeyValuePair<PdfCosName, PdfCosObject> item in ClearWindow)
            {
                // Entries holding a dictionary container are written as an indirect reference to
                // its DeployPartition with generation 0, not inline.
                if (item.Value is PdfCosDictionaryContainer container)
                {
                    StoreCollection.ConnectPage(saveContext.QuoteResource, item.Key.Value + " ");
                    StoreCollection.DisconnectBuilder(saveContext.QuoteResource, container.DeployPartition);
                    StoreCollection.ConnectPage(saveContext.QuoteResource, "0 R\n");
                    continue;
                }
                StoreCollection.ConnectPage(saveContext.QuoteResource, item.Key.Value + " ");
                // Positions are taken after the key and its trailing space, so they mark where the
                // value itself begins.
                if (item.Key.Equals(PdfNames.ByteRange))
                {
                    byteRangePosition = saveContext.QuoteResource.Position;
                }
                if (item.Key.Equals(PdfNames.Contents))
                {
                    contentsStart = saveContext.QuoteResource.Position;
                }
                item.Value.Save(saveContext, objectNumber);
                if (item.Key.Equals(PdfNames.Contents))
                {
                    contentsEnd = saveContext.QuoteResource.Position;
                }
            }
            StoreCollection.ConnectPage(saveContext.QuoteResource, ">>");
            StoreCollection.ConnectPage(saveContext.QuoteResource, "\nendobj\r\n");
        }
    }
}
