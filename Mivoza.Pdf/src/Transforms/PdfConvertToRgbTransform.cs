/*
 * Rewrites a page's content operators so that colors are expressed in RGB. Color-space operators
 * are redirected to DeviceRGB, and color operands are converted through the space recorded for the
 * current graphics state. Gray and CMYK shortcuts become RGB shortcuts, and inline and XObject
 * images are re-encoded. The base class passes each parsed operator to TransformOperator and
 * writes out whatever it appends. Nested forms and tiling patterns run through this same instance,
 * so the stacks, the first-operator flag and the color space cache are shared across them.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using System.Collections.Generic;

namespace Mivoza.Pdf.Transforms
{
	/// <summary>Represents the transformation of a PDF page to convert all color spaces to RGB color space.</summary>
	public class PdfConvertToRgbTransform : PdfPageTransform
	{
		/// <summary>
		/// Holds the stroke color space for each q/Q level, with the last element as the current
		/// one. It never becomes empty, because Q stops at one entry.
		/// </summary>
		private List<PdfColorSpace> lastStrokeColorSpaceStack = new List<PdfColorSpace>();

		/// <summary>
		/// Holds the fill color space for each q/Q level, kept exactly like the stroke stack.
		/// </summary>
		private List<PdfColorSpace> lastFillColorSpaceStack = new List<PdfColorSpace>();

		//optimization to avoid resources reread
		private Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>> resourcesColorSpaceCache = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>>();

		/// <summary>
		/// Cleared once the RGB prologue is emitted. Nested forms and patterns reuse this instance,
		/// so only the first operator of the outermost stream gets the prologue.
		/// </summary>
		private bool isFirstOperator = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfConvertToRgbTransform"/> class.
		/// </summary>
		public PdfConvertToRgbTransform()
		{
			// Both stacks start with DeviceGray, the initial stroke and fill space defined by PDF.
			// Color operators that appear before any CS/cs are therefore read as gray.
			lastStrokeColorSpaceStack.Add(new PdfGrayColorSpace());
			lastFillColorSpaceStack.Add(new PdfGrayColorSpace());
		}

		/// <summary>
		/// Transforms the pdf operator.
		/// </summary>
		/// <param name="input">The input operator.</param>
		/// <param name="output">The collection of output operators.</param>
		protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
		{
			if (isFirstOperator)
			{
				// The prologue selects DeviceRGB for stroke and fill with components 0,0,0
				// (black), so every RGB value emitted later lands in an RGB space. The stacks
				// still hold gray, so incoming gray operands keep being converted.
				PdfSetStrokeColorSpaceOperator setStrokeColorSpace = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceRGB);
				output.Add(setStrokeColorSpace);
				PdfSetStrokeColorOperator setStrokeColor = new PdfSetStrokeColorOperator(new double[3]);
				output.Add(setStrokeColor);
				PdfSetFillColorSpaceOperator setFillColorSpace = new PdfSetFillColorSpaceOperator(PdfNames.DeviceRGB);
				output.Add(setFillColorSpace);
				PdfSetFillColorOperator setFillColor = new PdfSetFillColorOperator(new double[3]);
				output.Add(setFillColor);
				isFirstOperator = false;
			}

			if (input.Type == PdfContentStreamOperatorType.SaveGraphicsState)
			{
				// q duplicates the current entry, so a space set inside the saved state is
				// discarded again by the matching Q.
				lastStrokeColorSpaceStack.Add(lastStrokeColorSpaceStack[lastStrokeColorSpaceStack.Count - 1]);
				lastFillColorSpaceStack.Add(lastFillColorSpaceStack[lastFillColorSpaceStack.Count - 1]);
			}
			else if (input.Type == PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				// An unbalanced Q never removes the last entry, which keeps every Count - 1 index
				// below valid.
				if (lastStrokeColorSpaceStack.Count > 1)
				{
					lastStrokeColorSpaceStack.RemoveAt(lastStrokeColorSpaceStack.Count - 1);
				}
				if (lastFillColorSpaceStack.Count > 1)
				{
					lastFillColorSpaceStack.RemoveAt(lastFillColorSpaceStack.Count - 1);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace || input.Type == PdfContentStreamOperatorType.SetFillColorSpace)
			{
				PdfColorSpace cs = null;
				PdfCosName colorSpaceID;
				PdfSetStrokeColorSpaceOperator strokeColorSpaceOperator = input as PdfSetStrokeColorSpaceOperator;
				if (strokeColorSpaceOperator != null)
				{
					colorSpaceID = strokeColorSpaceOperator.ColorSpaceID;
				}
				else
				{
					colorSpaceID = (input as PdfSetFillColorSpaceOperator).ColorSpaceID;
				}

				// The cache is keyed by the current container because the same resource name can
				// map to different spaces in a page and in a nested form.
				if (!resourcesColorSpaceCache.ContainsKey(Context))
				{
					resourcesColorSpaceCache[Context] = new Dictionary<PdfCosName, PdfColorSpace>();
				}
				Dictionary<PdfCosName, PdfColorSpace> containerCache = resourcesColorSpaceCache[Context];

				if (containerCache.ContainsKey(colorSpaceID))
				{
					cs = containerCache[colorSpaceID];
				}
				else if (colorSpaceID.Value == "/DeviceRGB" || colorSpaceID.Value == "/DeviceCMYK" || colorSpaceID.Value == "/DeviceGray" || colorSpaceID.Value == "/Pattern")
				{
					// Device names and Pattern are built from the name itself, without reading
					// resources.
					cs = PdfColorSpace.CreateFromCosColorSpace(colorSpaceID);
				}
				else
				{
					// Any other name is looked up in /Resources /ColorSpace. If the resources,
					// that dictionary or the entry is missing, cs stays null and the operator
					// passes through unchanged with the stack untouched.
					PdfCosDictionary resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resources != null)
					{
						PdfCosDictionary colorSpaceDictionary = resources[PdfNames.ColorSpace] as PdfCosDictionary;
						if (colorSpaceDictionary != null)
						{
							PdfCosObject colorSpaceObject = colorSpaceDictionary[colorSpaceID];
							if (colorSpaceObject != null)
							{
								cs = PdfColorSpace.CreateFromCosColorSpace(colorSpaceObject);
							}
						}
					}
				}

				if (cs != null)
				{
					if (cs.Type == PdfColorSpaceType.Indexed)
					{
						cs.Init();
					}

					if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace)
					{
						// The resolved space is recorded even for Pattern. A Pattern operator is
						// kept as it was so later SCN operands naming a pattern still apply, while
						// any other space is replaced by DeviceRGB.
						lastStrokeColorSpaceStack[lastStrokeColorSpaceStack.Count - 1] = cs;
						if (cs.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceRGB);
						}
					}
					else
					{
						lastFillColorSpaceStack[lastFillColorSpaceStack.Count - 1] = cs;
						if (cs.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetFillColorSpaceOperator(PdfNames.DeviceRGB);
						}
					}

					// Storing the result lets repeated CS/cs with the same name in the same
					// container skip the resource read.
					containerCache[colorSpaceID] = cs;
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColor)
			{
				// For a non-RGB current space, ConvertToRgb writes three bytes into workBuffer,
				// and dividing by 255 maps them back to 0..1 operands. For example, 255, 128, 0
				// becomes 1.0, about 0.502, 0.0. Emitting SC is valid because the stroke space was
				// already switched to DeviceRGB.
				if (lastStrokeColorSpaceStack[lastStrokeColorSpaceStack.Count - 1].Type != PdfColorSpaceType.Rgb)
				{
					PdfSetStrokeColorOperator setStrokeColor = input as PdfSetStrokeColorOperator;
					lastStrokeColorSpaceStack[lastStrokeColorSpaceStack.Count - 1].ConvertToRgb(setStrokeColor.ColorComponents, 0, workBuffer, 0);

					double[] values = new double[3];
					for (int i = 0; i < 3; i++)
					{
						values[i] = workBuffer[i] / 255.0;
					}

					input = new PdfSetStrokeColorOperator(values);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColor)
			{
				if (lastFillColorSpaceStack[lastFillColorSpaceStack.Count - 1].Type != PdfColorSpaceType.Rgb)
				{
					PdfSetFillColorOperator setFillColor = input as PdfSetFillColorOperator;
					lastFillColorSpaceStack[lastFillColorSpaceStack.Count - 1].ConvertToRgb(setFillColor.ColorComponents, 0, workBuffer, 0);

					double[] values = new double[3];
					for (int i = 0; i < 3; i++)
					{
						values[i] = workBuffer[i] / 255.0;
					}

					input = new PdfSetFillColorOperator(values);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorN)
			{
				// SCN in an RGB or Pattern space is kept as is. Otherwise its operands are
				// converted as for SC and emitted as a plain three-component SC.
				if (lastStrokeColorSpaceStack[lastStrokeColorSpaceStack.Count - 1].Type != PdfColorSpaceType.Rgb)
				{
					if (lastStrokeColorSpaceStack[lastStrokeColorSpaceStack.Count - 1].Type != PdfColorSpaceType.Pattern)
					{
						PdfSetStrokeColorNOperator setStrokeColorN = input as PdfSetStrokeColorNOperator;
						lastStrokeColorSpaceStack[lastStrokeColorSpaceStack.Count - 1].ConvertToRgb(setStrokeColorN.ColorComponents, 0, workBuffer, 0);

						double[] values = new double[3];
						for (int i = 0; i < 3; i++)
						{
							values[i] = workBuffer[i] / 255.0;
						}

						input = new PdfSetStrokeColorOperator(values);
					}
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColorN)
			{
				// Mirrors the stroke SCN case for fill, with the Pattern and RGB checks in the
				// other order.
				if (lastFillColorSpaceStack[lastFillColorSpaceStack.Count - 1].Type != PdfColorSpaceType.Pattern)
				{
					if (lastFillColorSpaceStack[lastFillColorSpaceStack.Count - 1].Type != PdfColorSpaceType.Rgb)
					{
						PdfSetFillColorNOperator setFillColorN = input as PdfSetFillColorNOperator;
						lastFillColorSpaceStack[lastFillColorSpaceStack.Count - 1].ConvertToRgb(setFillColorN.ColorComponents, 0, workBuffer, 0);

						double[] values = new double[3];
						for (int i = 0; i < 3; i++)
						{
							values[i] = workBuffer[i] / 255.0;
						}

						input = new PdfSetFillColorOperator(values);
					}
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetGrayStroke)
			{
				PdfSetGrayStrokeOperator setGrayStroke = input as PdfSetGrayStrokeOperator;
				// A gray level becomes equal RGB components; for example, 0.3 G becomes 0.3 0.3
				// 0.3 RG.
				input = new PdfSetRgbStrokeOperator(setGrayStroke.G, setGrayStroke.G, setGrayStroke.G);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetGrayFill)
			{
				PdfSetGrayFillOperator setGrayFill = input as PdfSetGrayFillOperator;
				input = new PdfSetRgbFillOperator(setGrayFill.G, setGrayFill.G, setGrayFill.G);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetCmykStroke)
			{
				PdfSetCmykStrokeOperator setCmykStroke = input as PdfSetCmykStrokeOperator;
				// The four CMYK operands go through a fresh CMYK space, and the byte result is
				// scaled back to 0..1 as in the SC case.
				double[] comp = new double[4] { setCmykStroke.C, setCmykStroke.M, setCmykStroke.Y, setCmykStroke.K };
				PdfCmykColorSpace cs = new PdfCmykColorSpace();
				cs.ConvertToRgb(comp, 0, workBuffer, 0);

				double[] values = new double[3];
				for (int i = 0; i < 3; i++)
				{
					values[i] = workBuffer[i] / 255.0;
				}

				input = new PdfSetRgbStrokeOperator(values[0], values[1], values[2]);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetCmykFill)
			{
				PdfSetCmykFillOperator setCmykFill = input as PdfSetCmykFillOperator;
				double[] comp = new double[4] { setCmykFill.C, setCmykFill.M, setCmykFill.Y, setCmykFill.K };
				PdfCmykColorSpace cs = new PdfCmykColorSpace();
				cs.ConvertToRgb(comp, 0, workBuffer, 0);

				double[] values = new double[3];
				for (int i = 0; i < 3; i++)
				{
					values[i] = workBuffer[i] / 255.0;
				}

				input = new PdfSetRgbFillOperator(values[0], values[1], values[2]);
			}
			else if (input.Type == PdfContentStreamOperatorType.BeginImageData)
			{
				// An inline image is converted unless its space is gray or it carries no data. Its
				// bytes are wrapped in a temporary stream so that ConvertImage can treat it like
				// an XObject.
				PdfBeginImageDataOperator beginImageData = input as PdfBeginImageDataOperator;
				PdfColorSpace cs = PdfColorSpace.CreateFromCosColorSpace(beginImageData.ImageDictionary[PdfNames.ColorSpace]);
				if (cs != null)
				{
					if (cs.Type != PdfColorSpaceType.Gray && beginImageData.ImageData != null)
					{
						PdfCosStream tmp = new PdfCosStream(beginImageData.ImageDictionary.DeleteDisk);
						tmp.InternalStream = new PdfBlockStream();
						tmp.InternalStream.Write(beginImageData.ImageData, 0, beginImageData.ImageData.Length);

						PdfCosStream converted = ConvertImage(tmp, cs, false);
						beginImageData.ImageData = (converted.DecodedStream as PdfBlockStream).ToArray();
						beginImageData.ImageDictionary[PdfNames.ColorSpace] = converted[PdfNames.ColorSpace];
						// A different stream means CreateRgbImage produced raw 8-bit RGB samples,
						// so the bit depth is copied and the filter entry cleared. When tmp itself
						// comes back, only its color space entry is copied.
						if (converted != tmp)
						{
							beginImageData.ImageDictionary[PdfNames.BitsPerComponent] = converted[PdfNames.BitsPerComponent];
							beginImageData.ImageDictionary[PdfNames.Filter] = null;
						}
					}
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.DisplayXObject)
			{
				// Only image XObjects are handled here. Gray and RGB images are left alone, and
				// any other image is replaced in the /XObject dictionary, so later Do operators
				// with that name in this container use the converted stream.
				PdfDisplayImageXObjectOperator op = input as PdfDisplayImageXObjectOperator;
				if (op != null)
				{
					PdfCosDictionary resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resources != null)
					{
						PdfCosDictionary xObjects = resources[PdfNames.XObject] as PdfCosDictionary;
						if (xObjects != null)
						{
							PdfCosStream image = xObjects[op.ImageID] as PdfCosStream;
							if (image != null)
							{
								PdfColorSpace cs = PdfColorSpace.CreateFromCosColorSpace(image[PdfNames.ColorSpace]);
								if (cs != null)
								{
									if (cs.Type != PdfColorSpaceType.Gray)
									{
										if (cs.Type != PdfColorSpaceType.Rgb)
										{
											PdfCosStream converted = ConvertImage(image, cs, false);
											xObjects[op.ImageID] = converted;
										}
									}
								}
							}
						}
					}
				}
			}


			// The operator, possibly replaced, is always appended. For a pattern SCN/scn the
			// original object is appended, which lets the base DeployMenuItem find it in the
			// output list and transform the tiling pattern's content.
			output.Add(input);
		}

		/// <summary>
		/// Cleans up the transform.
		/// </summary>
		protected override void CleanUp()
		{
			_ = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
		}

		/// <summary>
		/// Converts image to a device color space.
		/// </summary>
		/// <param name="image">The image container.</param>
		/// <param name="cs">The color space.</param>
		/// <param name="useFlateDecode">A value indicating whether FlateDecode filter should be used for encoding converted image data.</param>
		/// <returns>The converted image.</returns>
		private PdfCosStream ConvertImage(PdfCosStream image, PdfColorSpace cs, bool useFlateDecode)
		{
			// Calibrated gray and RGB are only renamed to their device equivalents in the image
			// dictionary, and the samples stay unchanged.
			if (cs.Type == PdfColorSpaceType.CalGray)
			{
				image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
			}
			else if (cs.Type == PdfColorSpaceType.CalRgb)
			{
				image[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
			}
			else if (cs.Type == PdfColorSpaceType.Indexed)
			{
				// An indexed image keeps its indices. Only a palette whose base is neither gray
				// nor RGB is rewritten, by swapping in the RGB table and an RGB base space.
				PdfIndexedColorSpace indexed = cs as PdfIndexedColorSpace;
				if (indexed.BaseColorSpace.Type != PdfColorSpaceType.Gray)
				{
					if (indexed.BaseColorSpace.Type != PdfColorSpaceType.Rgb)
					{
						indexed.Init();
						byte[] rgbTable = indexed.RgbColorTable;
						indexed.BaseColorSpace = new PdfRgbColorSpace();
						indexed.ColorTable = rgbTable;
					}
				}
			}
			else
			{
				// Images in all other spaces are decoded and rebuilt pixel by pixel.
				PdfVisualImage visualImage = PdfImageDecoder.RebuildControl(image);
				// Other bit depths are not converted, so the original image is kept.
				if (visualImage.BitsPerComponent != 8)
				{
					return image;
				}
				PdfCosStream rgbImage = CreateRgbImage(visualImage, useFlateDecode);
				// /SMask is carried over in any form, but /Mask is copied only when it is a
				// stream.
				if (image[PdfNames.SMask] != null)
				{
					rgbImage[PdfNames.SMask] = image[PdfNames.SMask];
				}
				if (image[PdfNames.Mask] is PdfCosStream)
				{
					rgbImage[PdfNames.Mask] = image[PdfNames.Mask];
				}
				image = rgbImage;
			}

			return image;
		}

		/// <summary>
		/// Converts image to an RGB image.
		/// </summary>
		/// <param name="sourceImage">The source image.</param>
		/// <param name="useFlateDecode">A value indicating whether FlateDecode filter should be used for encoding image data.</param>
		/// <returns>The RGB image.</returns>
		private PdfCosStream CreateRgbImage(PdfVisualImage sourceImage, bool useFlateDecode)
		{
			PdfBlockStream imageDataStream = new PdfBlockStream();

			// At 8 bits per component, cc is the byte count per pixel; for example, it is 4 for
			// CMYK, so a 10x10 CMYK image reads 400 bytes and writes 300.
			int cc = sourceImage.ColorSpace.ColorComponentCount;
			if (sourceImage.BitsPerComponent == 8)
			{
				double[] comp = new double[cc];
				// Reading stops at the first short read, which drops trailing bytes that do not
				// form a whole pixel. workBuffer serves as both input and output, since the
				// components are copied into comp before ConvertToRgb overwrites its first three
				// bytes.
				while (sourceImage.ImageStream.Read(workBuffer, 0, cc) == cc)
				{
					for (int i = 0; i < cc; i++)
					{
						// A sample byte of 255 becomes 1.0 and 51 becomes 0.2, the same 0..1 scale
						// used for color operator operands.
						comp[i] = workBuffer[i] / 255.0;
					}

					sourceImage.ColorSpace.ConvertToRgb(comp, 0, workBuffer, 0);
					imageDataStream.Write(workBuffer, 0, 3);
				}
			}

			// The stream is rewound so it is read from the start when it is encoded or stored.
			imageDataStream.Position = 0;

			// write image to image xobject
			PdfCosStream imageStream = new PdfCosStream();
			imageStream[PdfNames.Type] = PdfNames.XObject;
			imageStream[PdfNames.Subtype] = PdfNames.Image;
			imageStream[PdfNames.Width] = new PdfCosNumber(sourceImage.Width);
			imageStream[PdfNames.Height] = new PdfCosNumber(sourceImage.Height);
			imageStream[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
			// Every pixel written above is three bytes, so the image is declared as DeviceRGB with
			// 8 bits per component.
			imageStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
			// Both calls in this file pass false, so the samples are stored without a filter.
			if (useFlateDecode)
			{
				imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
				imageStream.InternalStream = Filter.QuoteResource(imageDataStream);
			}
			else
			{
				imageStream.InternalStream = imageDataStream;
			}

			return imageStream;
		}
	}
}
