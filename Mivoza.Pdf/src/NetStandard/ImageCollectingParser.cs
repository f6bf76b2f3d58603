using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Walks a content stream and collects every image drawn by Do or by an inline BI, with its
	/// corners in page space. Only q, Q and cm are tracked, because the image placement depends on
	/// nothing else.
	/// </summary>
	internal class ImageCollectingParser: Mivoza.Pdf.Content.PdfContentParser
	{

		
		// Constructors
		internal ImageCollectingParser(Mivoza.Pdf.PdfContentStreamContainer lastVariable, Mivoza.Pdf.Graphics.PdfGraphicsState valuesPosition):base(lastVariable, valuesPosition)
		{
			// formsInProgress is replaced by the parent's set when this parser is created for a
			// nested form, so recursion guards span the whole chain.
			fontHeader = new List<PdfVisualImage>();
			formsInProgress = new HashSet<PdfCosStream>();
		}

		internal ImageCollectingParser(Mivoza.Pdf.PdfContentStreamContainer lastVariable):base(lastVariable)
		{
			fontHeader = new List<PdfVisualImage>();
			formsInProgress = new HashSet<PdfCosStream>();
		}



		// Attributes
		private bool firstCategory;
		private List<PdfVisualImage> fontHeader;
		private HashSet<PdfCosStream> formsInProgress;
		
		// Properties
		internal List<Mivoza.Pdf.Content.PdfVisualImage> Images
		{
			get {return fontHeader;}
		}
		
		/// <summary>
		/// When true, images are fully decoded through PdfImageDecoder. Otherwise only the size,
		/// colour space, bit depth and mask flag are read from the dictionary.
		/// </summary>
		internal bool IncludeImageData
		{
			get {return firstCategory;}
			set {firstCategory = value;}
		}



		// Methods
		public override void HandleOperator(Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType op, System.Double[] doubleOperands, List<Mivoza.Pdf.Core.Cos.PdfCosObject> objectOperands)
		{
			if (op == PdfContentStreamOperatorType.SaveGraphicsState)
			{
				// Pushes a copy, so a cm inside the q/Q pair does not change the outer state.
				PdfGraphicsState valuesPosition = graphicsState.Peek();
				graphicsState.Push(new PdfGraphicsState(valuesPosition));
				return;
			}
			if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				// An unbalanced Q never pops the base state, so Peek always has something to
				// return.
				if (graphicsState.Count > 1)
					graphicsState.Pop();
				return;
			}
			if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
			{
				// The six matrix values are taken from doubleOperands[1] to [6]. Index 0 is not
				// read here.
				PdfMatrix pdfMatrix = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
				graphicsState.Peek().CTM.Multiply(pdfMatrix);
				return;
			}
			if (op == PdfContentStreamOperatorType.DisplayXObject)
			{
				PdfCosName key = objectOperands[0] as PdfCosName;
				// The name is looked up in the XObject resources of the current context. A missing
				// entry, or one that is not a stream, is ignored.
				PdfCosStream pdfCosStream = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.XObject, key) as PdfCosStream;
				if (pdfCosStream != null)
				{
					PdfGraphicsState pdfGraphicsState = graphicsState.Peek();
					string text = pdfCosStream.SelectSolution("/Subtype", "");
					if (text == "/Image")
					{
						PdfVisualImage pdfVisualImage = null;
						PdfCosObject pdfCosObject;
						if (firstCategory)
						{
							pdfVisualImage = PdfImageDecoder.Decode(pdfCosStream, false, true, false, null);
						}
						else
						{
							pdfVisualImage = new PdfVisualImage();
							// Missing keys give 0 here, and in the Width and Height reads below.
							pdfVisualImage.BitsPerComponent = pdfCosStream.InsertDrive(PdfNames.BitsPerComponent, 0);
							pdfCosObject = pdfCosStream[PdfNames.ColorSpace];
							if (pdfCosObject != null)
							{
								pdfVisualImage.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(pdfCosObject);
							}
							pdfVisualImage.IsImageMask = pdfCosStream.GetKeyValueAsBool(PdfNames.ImageMask, false);
							pdfVisualImage.CosStream = pdfCosStream;
						}
						pdfVisualImage.ImageID = key.Value;
						// An image occupies the unit square of its user space. Mapping the
						// square's corners through the CTM gives where it lands on the page.
						PdfPoint[] array = new PdfPoint[]
						{
							new PdfPoint(0.0, 0.0),
							new PdfPoint(1.0, 0.0),
							new PdfPoint(1.0, 1.0),
							new PdfPoint(0.0, 1.0)
						};
						pdfGraphicsState.CTM.TransformPoints(array);
						pdfVisualImage.ImageCorners = array;
						pdfVisualImage.Width = pdfCosStream.InsertDrive("/Width", 0);
						pdfVisualImage.Height = pdfCosStream.InsertDrive("/Height", 0);
						// DPI is pixels per 72 points. For example, 600 pixels across 144 points
						// gives 300. A zero display size is skipped to avoid dividing by zero.
						if (pdfVisualImage.DisplayWidth != 0.0)
						{
							pdfVisualImage.DpiX = pdfVisualImage.Width * 72 / pdfVisualImage.DisplayWidth;
						}
						if (pdfVisualImage.DisplayHeight != 0.0)
						{
							pdfVisualImage.DpiY = pdfVisualImage.Height * 72 / pdfVisualImage.DisplayHeight;
						}
						// The mask gets the image's display size, so its DPI comes from its own
						// pixel count.
						if (pdfVisualImage.Mask != null)
						{
							pdfVisualImage.Mask.DisplayWidth = pdfVisualImage.DisplayWidth;
							pdfVisualImage.Mask.DisplayHeight = pdfVisualImage.DisplayHeight;
							pdfVisualImage.ImageCorners = array;
							if (pdfVisualImage.Mask.DisplayWidth != 0.0)
							{
								pdfVisualImage.Mask.DpiX = pdfVisualImage.Mask.Width * 72 / pdfVisualImage.Mask.DisplayWidth;
							}
							if (pdfVisualImage.Mask.DisplayHeight != 0.0)
							{
								pdfVisualImage.Mask.DpiY = pdfVisualImage.Mask.Height * 72 / pdfVisualImage.Mask.DisplayHeight;
							}
						}
						fontHeader.Add(pdfVisualImage);
						return;
					}
					if (text == "/Form")
					{
						// A form already being parsed further up the chain is skipped, which stops
						// forms that draw themselves from recursing forever.
						if (formsInProgress.Contains(pdfCosStream))
						{
							return;
						}
						PdfCosArray pdfCosArray = pdfCosStream[PdfNames.Matrix] as PdfCosArray;
						if (pdfCosArray != null)
						{
							PdfMatrix pdfMatrix2 = new PdfMatrix(pdfCosArray.ReplaceContext());
							// The state is copied before /Matrix is applied, so the caller's CTM
							// stays unchanged.
							pdfGraphicsState = new PdfGraphicsState(pdfGraphicsState);
							pdfGraphicsState.CTM.Multiply(pdfMatrix2);
						}
						ImageCollectingParser pdfVisualImageCollector = new ImageCollectingParser(contentStreamContainer, pdfGraphicsState);
						// /Parent is set only while the form is parsed and is reset to null
						// afterwards.
						pdfCosStream[PdfNames.Parent] = (context as PdfCosDictionary);
						pdfVisualImageCollector.Context = pdfCosStream;
						pdfVisualImageCollector.IncludeImageData = firstCategory;
						pdfVisualImageCollector.formsInProgress = formsInProgress;
						// The form is marked before parsing and unmarked in finally. Later,
						// separate uses of the same form are still collected, even if parsing
						// throws.
						formsInProgress.Add(pdfCosStream);
						try
						{
							pdfVisualImageCollector.ParseContent(pdfCosStream.DecodedStream, false, true);
						}
						finally
						{
							formsInProgress.Remove(pdfCosStream);
						}
						pdfCosStream[PdfNames.Parent] = null;
						int i = 0;
						// Images from the form are appended in the order they were drawn.
						while (i < pdfVisualImageCollector.Images.Count)
						{
							fontHeader.Add(pdfVisualImageCollector.Images[i]);
							i++;
						}
						return;
					}
				}
			}
			else
			{
				if (op == PdfContentStreamOperatorType.BeginImage)
				{
					// The inline image dictionary, between BI and ID, is read from the work
					// buffer.
					PdfCosDictionary pdfCosDictionary = nameAvailable.ReadDictionary(workBuffer, 0L, 0);
					PdfVisualImage pdfVisualImage2 = new PdfVisualImage();
					// Inline images have no resource name.
					pdfVisualImage2.ImageID = null;
					PdfPoint[] array2 = new PdfPoint[]
					{
						new PdfPoint(0.0, 0.0),
						new PdfPoint(1.0, 0.0),
						new PdfPoint(1.0, 1.0),
						new PdfPoint(0.0, 1.0)
					};
					graphicsState.Peek().CTM.TransformPoints(array2);
					pdfVisualImage2.ImageCorners = array2;
					pdfVisualImage2.Width = pdfCosDictionary.InsertDrive("/Width", 0);
					// Inline dictionaries may use the abbreviated keys /W, /H, /CS and /BPC. The
					// full names are tried first.
					if (pdfVisualImage2.Width == 0)
					{
						pdfVisualImage2.Width = pdfCosDictionary.InsertDrive("/W", 0);
					}
					pdfVisualImage2.Height = pdfCosDictionary.InsertDrive("/Height", 0);
					if (pdfVisualImage2.Height == 0)
					{
						pdfVisualImage2.Height = pdfCosDictionary.InsertDrive("/H", 0);
					}
					if (pdfVisualImage2.DisplayWidth != 0.0)
					{
						pdfVisualImage2.DpiX = pdfVisualImage2.Width * 72 / pdfVisualImage2.DisplayWidth;
					}
					if (pdfVisualImage2.DisplayHeight != 0.0)
					{
						pdfVisualImage2.DpiY = pdfVisualImage2.Height * 72 / pdfVisualImage2.DisplayHeight;
					}
					// Skips the single whitespace byte after ID, or a CR LF pair, so the data read
					// starts at the first image byte.
					if (nameAvailable.Stream.ReadByte() == 13)
					{
						if (nameAvailable.Stream.Peek() == 10)
						{
							int irp = nameAvailable.Stream.ReadByte();
						}
					}
					// When this returns null, colour space and bit depth are taken straight from
					// the inline dictionary.
					PdfVisualImage pdfVisualImage = HandleInlineImage(new PdfContentStreamContainer(context as PdfCosDictionaryContainer), pdfCosDictionary, firstCategory, null);
					if (pdfVisualImage != null)
					{
						pdfVisualImage2.ImageStream = pdfVisualImage.ImageStream;
						pdfVisualImage2.ColorSpace = pdfVisualImage.ColorSpace;
						pdfVisualImage2.BitsPerComponent = pdfVisualImage.BitsPerComponent;
					}
					else
					{
						PdfCosObject pdfCosObject2 = pdfCosDictionary[PdfNames.ColorSpace];
						if (pdfCosObject2 == null)
						{
							pdfCosObject2 = pdfCosDictionary["/CS"];
						}
						if (pdfCosObject2 != null)
						{
							pdfVisualImage2.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(pdfCosObject2);
						}
						pdfVisualImage2.BitsPerComponent = pdfCosDictionary.InsertDrive(PdfNames.BitsPerComponent, 0);
						if (pdfVisualImage2.BitsPerComponent == 0)
						{
							pdfVisualImage2.BitsPerComponent = pdfCosDictionary.InsertDrive("/BPC", 0);
						}
					}
					fontHeader.Add(pdfVisualImage2);
				}
			}
		}

	}
}
