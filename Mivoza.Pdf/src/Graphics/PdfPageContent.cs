/*
 * Wraps a source page dictionary as a form XObject so the page can be drawn as content inside
 * other content. The internal constructor marks the stream as a Form with a unique name, then
 * SaveComponent copies the page's content streams, crop box, group and resources into it and
 * builds a matrix that undoes the page's /Rotate. Width and Height read back the source size that
 * SaveComponent stores, already swapped for quarter-turn rotations.
 */
using System;
using System.Runtime.InteropServices;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Core.Resources;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a source PDF page as a content.
	/// </summary>
	public class PdfPageContent : PdfFormXObject
	{
		PdfSeparationInfo separationInfo;

		internal PdfPageContent(PdfCosDictionary pageContainer) : base(new PdfCosStream())
		{

			Guid guid = Guid.NewGuid();
			// The "N" format gives the 32 hex digits without hyphens, so each instance gets a
			// distinct name.
			string guidString = guid.ToString("N").ToUpper();

			this.ContentStreamContainer[PdfNames.Subtype] = PdfNames.Form;
			this.ContentStreamContainer[PdfNames.Name] = new PdfCosName("/PageContent_" + guidString);

			this.SaveComponent(pageContainer);
		}

		private void SaveComponent(PdfCosDictionary pageContainer)
		{
			// Contents is normalized to an array: a single stream is wrapped, an array is used as
			// is, and a missing entry becomes one empty stream, so later code always sees at least
			// one element.
			PdfCosArray contentsSrc = null;
			PdfCosStream contentSrc = pageContainer[PdfNames.Contents] as PdfCosStream;

			if (contentSrc != null)
			{
				contentsSrc = new PdfCosArray();
				contentsSrc.Add(contentSrc);
			}
			else
			{
				contentsSrc = pageContainer[PdfNames.Contents] as PdfCosArray;

				if (contentsSrc == null)
				{
					contentsSrc = new PdfCosArray();
					contentsSrc.Add(new PdfCosStream());
				}
			}

			PdfCosArray mediaBoxSrc = pageContainer[PdfNames.MediaBox] as PdfCosArray;
			PdfCosArray cropBoxSrc = pageContainer[PdfNames.CropBox] as PdfCosArray;
			// Without a crop box the media box defines the visible area.
			if (cropBoxSrc == null)
				cropBoxSrc = mediaBoxSrc;

			PdfCosStream contentDest = this.ContentStreamContainer as PdfCosStream;

			contentDest[PdfNames.Type] = PdfNames.XObject;
			contentDest[PdfNames.Subtype] = PdfNames.Form;

			contentDest[PdfNames.BBox] = cropBoxSrc;
			contentDest[PdfNames.Group] = pageContainer[PdfNames.Group];

			// Several streams are decoded and joined with a space after each, so an operator
			// ending one stream cannot merge with the first token of the next; the joined data
			// goes through Filter.QuoteResource and is tagged FlateDecode.
			if (contentsSrc.Length > 1)
			{
				contentDest.InternalStream = new PdfBlockStream();

				for (int i = 0; i < contentsSrc.Length; i++)
				{
					contentSrc = contentsSrc[i] as PdfCosStream;

					contentSrc.DecodedStream.WriteTo(contentDest.InternalStream);
					contentDest.InternalStream.WriteByte((byte)' ');
				}

				contentDest.InternalStream = Filter.QuoteResource(contentDest.InternalStream);
				contentDest[PdfNames.Filter] = PdfNames.FlateDecode;
			}
			else
			{
				// A single stream keeps its undecoded data together with its own Filter entry, so
				// the two still match.
				contentDest.InternalStream = (contentsSrc[0] as PdfCosStream).InternalStream;
				contentDest[PdfNames.Filter] = (contentsSrc[0] as PdfCosStream)[PdfNames.Filter];
			}

			PdfCosDictionary resourcesSrc = pageContainer[PdfNames.Resources] as PdfCosDictionary;

			if (resourcesSrc != null)
				contentDest[PdfNames.Resources] = resourcesSrc;

			double xMin = cropBoxSrc.GetElementAsNumber(0);
			double yMin = cropBoxSrc.GetElementAsNumber(1);
			double xMax = cropBoxSrc.GetElementAsNumber(2);
			double yMax = cropBoxSrc.GetElementAsNumber(3);

			double[] bbox = new double[4] { xMin, yMin, xMax, yMax };
			double[] matrix = null;
			
			int rotate = pageContainer.InsertDrive("/Rotate", 0);
			// C# % keeps the sign, so -90 stays -90, which is why negative angles have their own
			// cases; a value such as 45 matches no case and leaves matrix null.
			rotate %= 360;

			switch (rotate)
			{
				case 0:
					contentDest["/XFSPDF:SourceWidth"] = new PdfCosNumber(Math.Abs(xMax - xMin));
					contentDest["/XFSPDF:SourceHeight"] = new PdfCosNumber(Math.Abs(yMax - yMin));
					// Shifts the crop box corner to the origin: for a crop box of 10 20 110 220,
					// the point (10,20) maps to (0,0) and the size is 100 by 200.
					matrix = new double[] { 1, 0, 0, 1, -xMin, -yMin };
					break;
				case 90:
				case -270:
					contentDest["/XFSPDF:SourceWidth"] = new PdfCosNumber(Math.Abs(yMax - yMin));
					contentDest["/XFSPDF:SourceHeight"] = new PdfCosNumber(Math.Abs(xMax - xMin));
					// Maps (x,y) to (y - yMin, xMax - x): with the box 10 20 110 220, (110,20)
					// goes to (0,0) and (10,220) to (200,100), matching the swapped size.
					matrix = new double[] { 0, -1, 1, 0, -yMin, xMax };
					break;
				case 180:
				case -180:
					contentDest["/XFSPDF:SourceWidth"] = new PdfCosNumber(Math.Abs(xMax - xMin));
					contentDest["/XFSPDF:SourceHeight"] = new PdfCosNumber(Math.Abs(yMax - yMin));
					// Maps (x,y) to (xMax - x, yMax - y), so the upper-right corner becomes the
					// origin.
					matrix = new double[] { -1, 0, 0, -1, xMax, yMax };
					break;
				case 270:
				case -90:
					contentDest["/XFSPDF:SourceWidth"] = new PdfCosNumber(Math.Abs(yMax - yMin));
					contentDest["/XFSPDF:SourceHeight"] = new PdfCosNumber(Math.Abs(xMax - xMin));
					// Maps (x,y) to (yMax - y, x - xMin), so (xMin,yMax) becomes the origin.
					matrix = new double[] { 0, 1, -1, 0, yMax, -xMin };
					break;
			}

			// BBox stays in the source page's coordinates; the matrix moves it into place.
			contentDest[PdfNames.BBox] = new PdfCosArray(bbox);
			contentDest[PdfNames.Matrix] = new PdfCosArray(matrix);
		}

		/// <summary>
		/// Gets the width of the page.
		/// </summary>
		/// <value>
		/// The width of the page.
		/// </value>
		public override double Width
		{
			get
			{
				// Returns the width stored by SaveComponent, or the fallback 0 when it is absent.
				return contentStreamContainer.DeployNode("/XFSPDF:SourceWidth", 0);
			}
		}

		/// <summary>
		/// Gets the height of the page.
		/// </summary>
		/// <value>
		/// The height of the page.
		/// </value>
		public override double Height
		{
			get
			{
				return contentStreamContainer.DeployNode("/XFSPDF:SourceHeight", 0);
			}
		}

		/// <summary>
		/// Gets separation information associated with the current page.
		/// </summary>
		/// <value>
		/// The separation information.
		/// </value>
		public PdfSeparationInfo SeparationInfo
		{
			get
			{
				return separationInfo;
			}
			internal set
			{
				separationInfo = value;
			}
		}
	}
}
