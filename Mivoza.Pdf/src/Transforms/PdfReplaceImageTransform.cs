/*
 * A page transform that lets subscribers swap or remove images drawn by XObject operators in
 * content streams. For each image-drawing operator, it looks up the named stream in the Resources
 * XObject dictionary of the stream's container. It can decode that image, and then it raises
 * ReplaceImage. Depending on the handler's answer, it writes the new image into the dictionary and
 * emits a rewritten operator, or it drops both the operator and the entry.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.Transforms
{
    public class PdfReplaceImageTransform : PdfPageTransform
    {
        EventHandler<PdfReplaceImageEventArgs> _replaceImage;
        /// <summary>
        /// When false, handlers receive a null OldImage and nothing is decoded.
        /// </summary>
        bool _decodeOldImage;

        public PdfReplaceImageTransform() : base()
        {
            _decodeOldImage = false;
        }

        public event EventHandler<PdfReplaceImageEventArgs> ReplaceImage
        {
            add { _replaceImage += value; }
            remove { _replaceImage -= value; }
        }

        public bool DecodeOldImage { get { return _decodeOldImage; } set { _decodeOldImage = value; } }

        protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
        {
            PdfDisplayImageXObjectOperator displayImage = input as PdfDisplayImageXObjectOperator;

            if (displayImage != null)
            {
                // If the Resources or XObject dictionary is missing, the operator is passed
                // through untouched.
                PdfCosDictionary resourceDictionary = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;

                if (resourceDictionary != null)
                {
                    PdfCosDictionary xObject = resourceDictionary[PdfNames.XObject] as PdfCosDictionary;

                    if (xObject != null)
                    {
                        PdfCosStream imageStream = xObject[displayImage.ImageID] as PdfCosStream;

                        // A name with no stream behind it drops the draw. Handlers are still
                        // raised with a null old image and can put an image back.
                        if (imageStream == null)
                        {
                            input = null;
                        }

                        PdfVisualImage currentImage = imageStream != null ? (_decodeOldImage ? PdfImageDecoder.RebuildControl(imageStream) : null) : null;

                        // With no subscribers, resolved image operators pass through unchanged.
                        if (_replaceImage != null)
                        {
                            PdfReplaceImageEventArgs args = new PdfReplaceImageEventArgs(currentImage, displayImage.ImageID);
                            _replaceImage(this, args);

                            if (args.ImageChanged)
                            {
                                if (args.NewImage != null)
                                {
                                    // NewImageID defaults to the old name, so the old entry is
                                    // overwritten. If a handler chose another name, the old entry
                                    // stays alongside the new one.
                                    xObject[args.NewImageID] = args.NewImage.CosBase;

                                    input = new PdfDisplayImageXObjectOperator(args.NewImageID);
                                }
                                else
                                {
                                    // With no new image, both the draw and the old resource entry
                                    // are cleared.
                                    input = null;
                                    xObject[displayImage.ImageID] = null;
                                }
                            }
                        }
                    }
                }
            }

            // A null input here means the operator was dropped.
            if (input != null)
            {
                output.Add(input);
            }
        }
    }
}
