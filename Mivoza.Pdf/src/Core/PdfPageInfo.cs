namespace Mivoza.Pdf.Core
{
	using System;

	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Graphics;
	using Mivoza.Pdf.NetStandard;

	/// <summary>Information about PDF page.</summary>
	public class PdfPageInfo {
        /// <summary>
        /// A box stays null when the page and its inherited attributes do not define it.
        /// </summary>
        private PdfStandardRectangle mediaBox;
        private PdfStandardRectangle cropBox;
        private PdfStandardRectangle artBox;
        private PdfStandardRectangle trimBox;
        private PdfStandardRectangle bleedBox;
        private int rotation;
        private PdfSeparationInfo separationInfo;

        internal PdfPageInfo(PdfCosDictionary pageDictionary) {
			var mediaBox = PageHelper.CopyStream(pageDictionary, PdfNames.MediaBox) as PdfCosArray;

			if (mediaBox != null) {
                this.mediaBox = new PdfStandardRectangle(mediaBox);
            }

            var cropBox = PageHelper.CopyStream(pageDictionary, PdfNames.CropBox) as PdfCosArray;

			if (cropBox != null) {
                this.cropBox = new PdfStandardRectangle(cropBox);
            }

            var artBox = PageHelper.CopyStream(pageDictionary, PdfNames.ArtBox) as PdfCosArray;

			if (artBox != null) {
                this.artBox = new PdfStandardRectangle(artBox);
            }

            var trimBox = PageHelper.CopyStream(pageDictionary, PdfNames.TrimBox) as PdfCosArray;

			if (trimBox != null) {
                this.trimBox = new PdfStandardRectangle(trimBox);
            }

            var bleedBox = PageHelper.CopyStream(pageDictionary, PdfNames.BleedBox) as PdfCosArray;

			if (bleedBox != null) {
                this.bleedBox = new PdfStandardRectangle(bleedBox);
            }

			var rotate = PageHelper.CopyStream(pageDictionary, PdfNames.Rotate) as PdfCosNumber;

			if (rotate != null) {
                // This stores the raw value; the normalising setter is bypassed here.
                this.rotation = (int)rotate.Value;
            }
        }

		/// <summary> Gets the rectangle, expressed in default user space units that defines MediaBox.
		/// It determines the maximum size  of the page. </summary>
		public PdfStandardRectangle MediaBox {
			get {
				return this.mediaBox;
			}
		}

		/// <summary> Gets the rectangle, expressed in default user space units that defines CropBox.
		/// It determines the region the page is clipped to  when it is displayed or printed. </summary>
		public PdfStandardRectangle CropBox {
			get {
				return this.cropBox;
			}
		}

		/// <summary> Gets the rectangle, expressed in default user space units that defines ArtBox.
		/// It determines the extent of the page’s meaningful content  as intended by the page’s creator. </summary>
		public PdfStandardRectangle ArtBox {
			get {
				return this.artBox;
			}
		}

		/// <summary> Gets the rectangle, expressed in default user space units that defines TrimBox.
		/// It determines the intended dimensions of the finished page after trimming. </summary>
		public PdfStandardRectangle TrimBox {
			get {
				return this.trimBox;
			}
		}

		/// <summary> Gets the rectangle, expressed in default user space units that defines BleedBox.
		/// It determines the region to which the contents of the page should be clipped when output in a production environment. </summary>
		public PdfStandardRectangle BleedBox {
			get {
				return this.bleedBox;
			}
		}

		/// <summary> Gets the visible page width (depends on page crop box and rotation). </summary>
		public double Width {
			get {
				// Any rotation other than 0 or 180 swaps width and height; for example, 90 or 270
				// on a 612x792 box gives a width of 792.
				var rot = Math.Abs(this.Rotation);

				var box = this.CropBox;

				// Falls back to MediaBox when CropBox is missing; returns 0 when neither box
				// exists.
				if (box == null) {
                    box = this.MediaBox;
				}

				if (box != null) {
					switch (rot) {
					case 0:
					case 180: return box.Width;
					default: return box.Height;
					}
				}

				return 0;
			}
		}

		/// <summary> Gets the visible page height (depends on page crop box and rotation). </summary>
		public double Height {
			get {
				var rot = Math.Abs(this.Rotation);

				var box = this.CropBox;

				if (box == null) {
                    box = this.MediaBox;
				}

				if (box != null) {
					switch (rot) {
					case 0:
					case 180: return box.Height;
					default: return box.Width;
					}
				}

				return 0;
			}
		}

		/// <summary> Gets the page rotation in degrees. </summary>
		public int Rotation
		{
            get {
				return this.rotation;
            }
            // The value is normalised into 0..359; for example, -90 becomes 270 and 450 becomes
            // 90.
            internal set {
				this.rotation = value;

                while (this.rotation < 0) {
					this.rotation = this.rotation + 360;
				}

                while (this.rotation >= 360) {
					this.rotation = this.rotation - 360;
				}
			}
		}

		/// <summary> Gets the page separation information. </summary>
		public PdfSeparationInfo SeparationInfo
		{
            get {
				return this.separationInfo;
            }
            internal set {
				this.separationInfo = value;
			}
		}
	}
}
