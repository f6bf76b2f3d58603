/*
 * Event data for image-replacement handlers. The old image and its resource name go in, and a
 * handler sets a new image or a new name to ask for a change. Setting either property marks the
 * arguments as changed, and the transform checks that flag after the handlers run.
 */
using System;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Transforms
{
    public class PdfReplaceImageEventArgs : EventArgs
    {
        PdfVisualImage _oldImage;
        PdfCosName _oldImageID;
        bool _imageChanged;
        PdfImage _newImage;
        PdfCosName _newImageID;

        internal PdfReplaceImageEventArgs(PdfVisualImage oldImage, PdfCosName oldImageID)
        {
            _oldImage = oldImage;
            _oldImageID = oldImageID;
            // The new name starts as the old one, so setting only NewImage replaces the image
            // under its existing name.
            _newImageID = oldImageID;
            _imageChanged = false;
        }

        public PdfVisualImage OldImage { get { return _oldImage; } }

        public PdfCosName OldImageID { get { return _oldImageID; } }

        internal bool ImageChanged { get { return _imageChanged; } set { _imageChanged = value; } }

        /// <summary>
        /// Setting null still counts as a change, which makes the transform drop the draw and clear
        /// the old entry.
        /// </summary>
        public PdfImage NewImage { get { return _newImage; } set { _newImage = value; _imageChanged = true; } }

        public PdfCosName NewImageID
        {
            get { return _newImageID; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("NewImageID");
                }

                _newImageID = value;

                _imageChanged = true;
            }
        }
    }
}
