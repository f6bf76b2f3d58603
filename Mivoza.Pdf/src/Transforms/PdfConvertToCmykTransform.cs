/*
 * Rewrites a page's content stream operator by operator so that colors are given in DeviceCMYK.
 * TransformOperator is called for each operator. It keeps one stack of current color spaces for
 * stroking and one for filling, pushed on q and popped on Q, and uses the top entry to turn the
 * operands of later color operators into four CMYK values. Named color spaces are resolved through
 * the current container's resources and cached per container. Inline images and image XObjects go
 * through ConvertImageToCmyk, which either rewrites an indexed palette or re-encodes 8-bit samples
 * through ConvertImageData; ConvertMatte rewrites a soft mask's Matte color.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Transparency;
using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.Transforms
{
	/// <summary>
	/// Converts RGB and gray colors to CMYK in page content stream.
	/// </summary>
	public class PdfConvertToCmykTransform : PdfPageTransform
	{
		/// <summary>
		/// Stack of stroking color spaces with one entry per saved graphics state, where the last
		/// entry is the active one. It starts with one gray entry, matching the DeviceGray default
		/// that PDF gives every content stream.
		/// </summary>
		private List<PdfColorSpace> strokeColorSpaces;
		/// <summary>
		/// Same stack for filling. It is pushed and popped together with strokeColorSpaces, so both
		/// always have the same count.
		/// </summary>
		private List<PdfColorSpace> fillColorSpaces;
		/// <summary>
		/// Scratch output for SortConnection, shared by every conversion in this class; at most its
		/// first four slots are read back.
		/// </summary>
		private double[] colorBuffer;
		/// <summary>
		/// Resolved color spaces by resource name, one table per content stream container, since a
		/// name such as /CS0 resolves through the resources of the container where it is used.
		/// </summary>
		private Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>> colorSpaceCache;
		/// <summary>
		/// True until the first operator is seen, so the default CMYK colors are emitted only once
		/// per instance.
		/// </summary>
		private bool isFirstOperator;

		/// <summary>
		/// Creates PdfConvertToCmykTransform instance. 
		/// </summary>
		public PdfConvertToCmykTransform()
		{
			strokeColorSpaces = new List<PdfColorSpace>();
			strokeColorSpaces.Add(new PdfGrayColorSpace());
			fillColorSpaces = new List<PdfColorSpace>();
			fillColorSpaces.Add(new PdfGrayColorSpace());
			colorSpaceCache = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>>();
			colorBuffer = new double[8];
			isFirstOperator = true;
		}

		/// <summary>
		/// Method involved in page content stream transformation.
		/// </summary>
		/// <param name="input">Input PDF content stream operator.</param>
		/// <param name="output">List of outputs PDF content stream operators.</param>
		protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
		{
			//CMYK black color;
			if (isFirstOperator)
			{
				//Sets default CMYK stroke and fill colors;
				PdfSetStrokeColorSpaceOperator setStrokeColorSpace = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceCMYK);
				// Before the first operator, the output gets CS/SC and cs/sc pairs selecting
				// DeviceCMYK black (0,0,0,1). Content drawn before any color operator therefore
				// keeps the black that the gray default would give.
				output.Add(setStrokeColorSpace);
				PdfSetStrokeColorOperator setStrokeColor = new PdfSetStrokeColorOperator(new double[] { 0, 0, 0, 1 });
				output.Add(setStrokeColor);
				PdfSetFillColorSpaceOperator setFillColorSpace = new PdfSetFillColorSpaceOperator(PdfNames.DeviceCMYK);
				output.Add(setFillColorSpace);
				PdfSetFillColorOperator setFillColor = new PdfSetFillColorOperator(new double[] { 0, 0, 0, 1 });
				output.Add(setFillColor);
				isFirstOperator = false;
			}

			if (input.Type == PdfContentStreamOperatorType.SaveGraphicsState)
			{
				// q pushes the current top of each stack again, so a color space change inside the
				// saved state replaces only the new top, and Q brings back the old one.
				strokeColorSpaces.Add(strokeColorSpaces[strokeColorSpaces.Count - 1]);
				fillColorSpaces.Add(fillColorSpaces[fillColorSpaces.Count - 1]);
			}
			else if (input.Type == PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				// A restore pops the top entry. Each stack starts with one gray entry, which is never
				// popped, so an unbalanced Q leaves the top index valid.
				if (strokeColorSpaces.Count > 1)
				{
					strokeColorSpaces.RemoveAt(strokeColorSpaces.Count - 1);
					fillColorSpaces.RemoveAt(fillColorSpaces.Count - 1);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace || input.Type == PdfContentStreamOperatorType.SetFillColorSpace)
			{
				// This is set only when the name resolves. If it stays null, the operator passes
				// on unchanged and the tracked color space does not change.
				PdfColorSpace colorSpace = null;

				//Gets color space cos name;
				PdfCosName cName = null;
				PdfSetStrokeColorSpaceOperator setStrokeColorSpace = input as PdfSetStrokeColorSpaceOperator;
				//Sets stroke;
				if (setStrokeColorSpace != null)
				{
					cName = setStrokeColorSpace.ColorSpaceID;
				}
				else
				{
					//Sets fill;
					cName = (input as PdfSetFillColorSpaceOperator).ColorSpaceID;
				}

				//Gets the color space cache of the current container;
				if (!colorSpaceCache.ContainsKey(Context))
				{
					colorSpaceCache[Context] = new Dictionary<PdfCosName, PdfColorSpace>();
				}
				Dictionary<PdfCosName, PdfColorSpace> dictionary = colorSpaceCache[Context];

				//Checks if color space is in table;
				if (dictionary.ContainsKey(cName))
				{
					// A cached entry skips both the name checks and the resource lookup. Entries
					// are added only for names that resolved.
					colorSpace = dictionary[cName];
				}
				else
				{
					//Checks device color space;
					if (cName.Value == "/DeviceRGB" || cName.Value == "/DeviceCMYK" || cName.Value == "/DeviceGray" || cName.Value == "/Pattern")
					{
						// Device names and /Pattern are built straight from the name and need no
						// resource lookup.
						colorSpace = PdfColorSpace.CreateFromCosColorSpace(cName);
					}
					//Finds color space with cos name;
					else
					{
						// Any other name is looked up in the /ColorSpace subdictionary of the
						// current container's /Resources. A missing level leaves colorSpace null.
						PdfCosDictionary resourcesDictionary = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
						if (resourcesDictionary != null)
						{
							PdfCosDictionary csDictionary = resourcesDictionary[PdfNames.ColorSpace] as PdfCosDictionary;
							if (csDictionary != null)
							{
								PdfCosObject csObject = csDictionary[cName];
								if (csObject != null)
								{
									colorSpace = PdfColorSpace.CreateFromCosColorSpace(csObject);
								}
							}
						}
					}
				}

				//Replaces the color space with DeviceCMYK;
				if (colorSpace != null)
				{
					// Indexed spaces are run through Init before they are stored and reused.
					if (colorSpace.Type == PdfColorSpaceType.Indexed) { colorSpace.Init(); }
					if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace)
					{
						// The resolved space becomes the top of the stack even though the emitted
						// operator names DeviceCMYK. Later color operands are read in that
						// original space and converted below.
						strokeColorSpaces[strokeColorSpaces.Count - 1] = colorSpace;
						// Pattern spaces keep their original operator, so a later SCN naming a
						// pattern passes through untouched.
						if (colorSpace.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceCMYK);
						}
					}
					else
					{
						fillColorSpaces[fillColorSpaces.Count - 1] = colorSpace;
						if (colorSpace.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetFillColorSpaceOperator(PdfNames.DeviceCMYK);
						}
					}
					dictionary[cName] = colorSpace;
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColor)
			{
				// A fresh zeroed array, so the gray branch only has to set K. A JoinSymbol other
				// than the three tested leaves all four values at zero.
				double[] cmykData = new double[4];
				PdfSetStrokeColorOperator setStrokeColor = input as PdfSetStrokeColorOperator;
				// SortConnection fills colorBuffer from the operands in the current stroking
				// space, and that space's JoinSymbol picks how the buffer becomes CMYK.
				strokeColorSpaces[strokeColorSpaces.Count - 1].SortConnection(setStrokeColor.ColorComponents,
					0, colorBuffer, 0);

				if (strokeColorSpaces[strokeColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Rgb)
				{
					// RebuildControl takes the first three buffer values, and its four outputs are
					// used as the C, M, Y and K components.
					PdfColorUtility.RebuildControl(colorBuffer[0],
						colorBuffer[1], colorBuffer[2],
						out cmykData[0], out cmykData[1], out cmykData[2], out cmykData[3]);
				}
				else if (strokeColorSpaces[strokeColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Cmyk)
				{
					for (int i = 0; i < cmykData.Length; i++)
					{
						cmykData[i] = colorBuffer[i];
					}
				}
				else if (strokeColorSpaces[strokeColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Gray)
				{
					// Gray g becomes K = 1 - g with C, M and Y at zero. For example, g = 0.25
					// gives (0, 0, 0, 0.75), and white g = 1 gives no ink.
					cmykData[3] = 1 - colorBuffer[0];
				}

				// SC is replaced with an SC carrying four components, which matches the DeviceCMYK
				// space emitted when the color space was rewritten.
				input = new PdfSetStrokeColorOperator(cmykData);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColor)
			{
				double[] cmykData = new double[4];
				PdfSetFillColorOperator setFillColor = input as PdfSetFillColorOperator;
				// The fill path mirrors the stroke path above, using the top of fillColorSpaces.
				fillColorSpaces[fillColorSpaces.Count - 1].SortConnection(setFillColor.ColorComponents, 0, colorBuffer, 0);

				if (fillColorSpaces[fillColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Rgb)
				{
					PdfColorUtility.RebuildControl(colorBuffer[0],
						colorBuffer[1], colorBuffer[2],
						out cmykData[0], out cmykData[1], out cmykData[2], out cmykData[3]);
				}
				else if (fillColorSpaces[fillColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Cmyk)
				{
					for (int i = 0; i < cmykData.Length; i++)
					{
						cmykData[i] = colorBuffer[i];
					}
				}
				else if (fillColorSpaces[fillColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Gray)
				{
					cmykData[3] = 1 - colorBuffer[0];
				}

				input = new PdfSetFillColorOperator(cmykData);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorN)
			{
				double[] cmykData = new double[4];
				PdfSetStrokeColorNOperator setStrokeColorN = input as PdfSetStrokeColorNOperator;
				// Under a Pattern space the operands name a pattern, so SCN is left as is.
				// Otherwise it is replaced by a plain SC with four CMYK values.
				if (strokeColorSpaces[strokeColorSpaces.Count - 1].Type != PdfColorSpaceType.Pattern)
				{
					strokeColorSpaces[strokeColorSpaces.Count - 1].SortConnection(setStrokeColorN.ColorComponents,
						0, colorBuffer, 0);

					if (strokeColorSpaces[strokeColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Rgb)
					{
						PdfColorUtility.RebuildControl(colorBuffer[0],
							colorBuffer[1], colorBuffer[2],
							out cmykData[0], out cmykData[1], out cmykData[2], out cmykData[3]);
					}
					else if (strokeColorSpaces[strokeColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Cmyk)
					{
						for (int i = 0; i < cmykData.Length; i++)
						{
							cmykData[i] = colorBuffer[i];
						}
					}
					else if (strokeColorSpaces[strokeColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Gray)
					{
						cmykData[3] = 1 - colorBuffer[0];
					}

					input = new PdfSetStrokeColorOperator(cmykData);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColorN)
			{
				double[] cmykData = new double[4];
				PdfSetFillColorNOperator setFillColorN = input as PdfSetFillColorNOperator;
				// As in the stroke case, pattern fills pass through and other fills become sc with
				// CMYK values.
				if (fillColorSpaces[fillColorSpaces.Count - 1].Type != PdfColorSpaceType.Pattern)
				{
					fillColorSpaces[fillColorSpaces.Count - 1].SortConnection(setFillColorN.ColorComponents, 0, colorBuffer, 0);

					if (fillColorSpaces[fillColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Rgb)
					{
						PdfColorUtility.RebuildControl(colorBuffer[0],
							colorBuffer[1], colorBuffer[2],
							out cmykData[0], out cmykData[1], out cmykData[2], out cmykData[3]);
					}
					else if (fillColorSpaces[fillColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Cmyk)
					{
						for (int i = 0; i < cmykData.Length; i++)
						{
							cmykData[i] = colorBuffer[i];
						}
					}
					else if (fillColorSpaces[fillColorSpaces.Count - 1].JoinSymbol == PdfColorSpaceType.Gray)
					{
						cmykData[3] = 1 - colorBuffer[0];
					}

					input = new PdfSetFillColorOperator(cmykData);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetGrayStroke)
			{
				PdfSetGrayStrokeOperator gs = input as PdfSetGrayStrokeOperator;
				// g/G set gray directly without touching the stacks. They become k/K with K = 1 -
				// gray; for example, 0 G (black) gives 0 0 0 1 K.
				input = new PdfSetCmykStrokeOperator(0, 0, 0, 1 - gs.G);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetGrayFill)
			{
				PdfSetGrayFillOperator gf = input as PdfSetGrayFillOperator;
				input = new PdfSetCmykFillOperator(0, 0, 0, 1 - gf.G);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetRgbStroke)
			{
				PdfSetRgbStrokeOperator rs = input as PdfSetRgbStrokeOperator;
				// rg/RG become k/K through the same RebuildControl mapping used for SC operands.
				double[] rgb = new double[] { rs.R, rs.G, rs.B };
				double[] cms = new double[4];
				PdfColorUtility.RebuildControl(rgb[0], rgb[1], rgb[2], out cms[0], out cms[1], out cms[2], out cms[3]);
				input = new PdfSetCmykStrokeOperator(cms[0], cms[1], cms[2], cms[3]);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetRgbFill)
			{
				PdfSetRgbFillOperator rf = input as PdfSetRgbFillOperator;
				double[] rgb = new double[] { rf.R, rf.G, rf.B };
				double[] cms = new double[4];
				PdfColorUtility.RebuildControl(rgb[0], rgb[1], rgb[2], out cms[0], out cms[1], out cms[2], out cms[3]);
				input = new PdfSetCmykFillOperator(cms[0], cms[1], cms[2], cms[3]);
			}
			else if (input.Type == PdfContentStreamOperatorType.BeginImageData)
			{
				PdfBeginImageDataOperator beginImageData = input as PdfBeginImageDataOperator;
				// Inline images read their color space from the inline dictionary. Only non-gray
				// images that carry data are converted, and CMYK ones also go through the
				// conversion here.
				PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(beginImageData.ImageDictionary[PdfNames.ColorSpace]);
				if (colorSpace != null)
				{
					if (colorSpace.Type != PdfColorSpaceType.Gray && beginImageData.ImageData != null)
					{
						// The raw inline bytes are wrapped in a temporary stream so the same
						// conversion used for XObjects can run on them.
						PdfCosStream imageStream = new PdfCosStream(beginImageData.ImageDictionary.DeleteDisk);
						imageStream.InternalStream = new PdfBlockStream();
						imageStream.InternalStream.Write(beginImageData.ImageData, 0, beginImageData.ImageData.Length);

						// With compress false, no /Filter is added and the sample stream is used
						// as is, so its bytes can be copied straight back into the inline image.
						PdfCosStream convertedStream = ConvertImageToCmyk(imageStream, colorSpace, false);

						// The converted bytes and the new /ColorSpace entry replace those in the
						// inline operator; other inline dictionary entries stay as they were.
						beginImageData.ImageData = (convertedStream.DecodedStream as PdfBlockStream).ToArray();
						beginImageData.ImageDictionary[PdfNames.ColorSpace] = convertedStream[PdfNames.ColorSpace];
					}
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.DisplayXObject)
			{
				PdfDisplayImageXObjectOperator displayImageXObject = input as PdfDisplayImageXObjectOperator;
				if (displayImageXObject != null)
				{
					// The XObject name is resolved in the current container's /Resources /XObject.
					// Any missing level leaves the operator as it is.
					PdfCosDictionary resourcesDictionary = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resourcesDictionary != null)
					{
						PdfCosDictionary xobjectDictionary = resourcesDictionary[PdfNames.XObject] as PdfCosDictionary;
						if (xobjectDictionary != null)
						{
							PdfCosStream imageStream = xobjectDictionary[displayImageXObject.ImageID] as PdfCosStream;
							if (imageStream != null)
							{
								PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(imageStream[PdfNames.ColorSpace]);
								if (colorSpace != null)
								{
									// Gray and CMYK images are left alone. Others are converted,
									// and the result replaces the entry under the same name, so
									// the unchanged Do operator draws the new stream.
									if (colorSpace.Type != PdfColorSpaceType.Gray && colorSpace.Type != PdfColorSpaceType.Cmyk)
									{
										PdfCosStream convertedStream = ConvertImageToCmyk(imageStream, colorSpace, true);
										xobjectDictionary[displayImageXObject.ImageID] = convertedStream;
									}
								}
							}
						}
					}
				}
			}

			// Every operator reaches the output, either as received or as its replacement.
			output.Add(input);
		}

		/// <summary>
		/// Method involved in page content stream transformation - releases resources.
		/// </summary>
		protected override void CleanUp()
		{
			PdfCosDictionary resourcesDictionary = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
		}

		//Converts the image object to CMYK;
		private PdfCosStream ConvertImageToCmyk(PdfCosStream imageStream, PdfColorSpace colorSpace, bool compress)
		{
			// The soft mask and a stencil mask are read before conversion because the new stream
			// built for a non-indexed image starts without them.
			PdfCosDictionary shMask = imageStream[PdfNames.SMask] as PdfCosDictionary;
			PdfCosStream mask = imageStream[PdfNames.Mask] as PdfCosStream;

			//Image is indexed - operates on palette only;
			if (colorSpace.Type == PdfColorSpaceType.Indexed)
			{
				// Only the palette changes here. The index samples stay the same and now select
				// CMYK entries.
				PdfIndexedColorSpace indexedColorSpace = colorSpace as PdfIndexedColorSpace;
				if (indexedColorSpace.BaseColorSpace.JoinSymbol != PdfColorSpaceType.Gray && indexedColorSpace.BaseColorSpace.JoinSymbol != PdfColorSpaceType.Cmyk)
				{
					indexedColorSpace.Init();

					// The table is read as three values per entry, so count is the number of
					// entries. A 256-entry palette gives 768 values and a 1024-byte CMYK table.
					double[] samples = indexedColorSpace.ColorComponentTable;
					int count = samples.Length / 3;
					double[] cmyk = new double[4];
					byte[] table = new byte[count * 4];

					for (int i = 0; i < count; i++)
					{
						PdfColorUtility.RebuildControl(samples[3 * i],
							samples[3 * i + 1], samples[3 * i + 2],
							out cmyk[0], out cmyk[1], out cmyk[2], out cmyk[3]);
						// Each value from 0 to 1 is scaled to a byte with rounding: 0.5 gives
						// 127.5 + 0.5 = 128, and 1 gives 255.
						table[4 * i] = (byte)(cmyk[0] * 255 + 0.5);
						table[4 * i + 1] = (byte)(cmyk[1] * 255 + 0.5);
						table[4 * i + 2] = (byte)(cmyk[2] * 255 + 0.5);
						table[4 * i + 3] = (byte)(cmyk[3] * 255 + 0.5);
					}
					// The indexed space object is updated in place with a CMYK base and the new
					// table, and imageStream itself is returned.
					indexedColorSpace.BaseColorSpace = new PdfCmykColorSpace();
					indexedColorSpace.ColorTable = table;
				}
			}
			else
			{
				//Gets the image object;
				PdfVisualImage image = PdfImageDecoder.RebuildControl(imageStream);
				// Other bit depths are not converted, so the original image is kept.
				if (image.BitsPerComponent != 8)
				{
					// Returning here also skips the Matte update below.
					return imageStream;
				}
				//Converts the image data to CMYK;
				imageStream = ConvertImageData(image, compress);
				// The masks are attached again so the converted image keeps its transparency.
				imageStream[PdfNames.SMask] = shMask;
				imageStream[PdfNames.Mask] = mask;
			}

			if (shMask != null)
			{
				// Under the PDF rules, Matte is given in the parent image's color space. It is
				// therefore converted with that same space so it matches the new CMYK samples.
				PdfCosArray matte = shMask[PdfNames.Matte] as PdfCosArray;
				if (matte != null)
				{
					shMask[PdfNames.Matte] = ConvertMatte(matte, colorSpace);
				}
			}

			return imageStream;
		}

		//Image object conversion;
		private PdfCosStream ConvertImageData(PdfVisualImage image, bool compress)
		{
			// buffer and workBuffer are the same array. Each pixel's components are read into it,
			// and its first four bytes are then overwritten with the CMYK result before the next
			// read.
			byte[] buffer = workBuffer;
			PdfBlockStream stream = new PdfBlockStream();

			//Gets the number of colors;
			int componentsCount = image.ColorSpace.ColorComponentCount;

			if (image.BitsPerComponent == 8)
			{
				double[] colorToConvert = new double[componentsCount];
				double[] cmyk = new double[4];

				// Each read takes one pixel of componentsCount bytes, and a short read ends the
				// loop, so a trailing partial pixel is dropped. A 10 by 10 RGB image gives 300
				// bytes in and 400 bytes out.
				while (image.ImageStream.Read(workBuffer, 0, componentsCount) == componentsCount)
				{
					for (int i = 0; i < componentsCount; i++)
					{
						// Bytes from 0 to 255 are mapped to values from 0 to 1 before
						// SortConnection.
						colorToConvert[i] = buffer[i] / 255.0;
					}

					image.ColorSpace.SortConnection(colorToConvert, 0, colorBuffer, 0);

					if (image.ColorSpace.JoinSymbol == PdfColorSpaceType.Rgb)
					{
						PdfColorUtility.RebuildControl(colorBuffer[0],
							colorBuffer[1], colorBuffer[2],
							out cmyk[0], out cmyk[1], out cmyk[2], out cmyk[3]);
					}
					else if (image.ColorSpace.JoinSymbol == PdfColorSpaceType.Cmyk)
					{
						for (int i = 0; i < cmyk.Length; i++)
						{
							cmyk[i] = colorBuffer[i];
						}
					}
					else if (image.ColorSpace.JoinSymbol == PdfColorSpaceType.Gray)
					{
						// cmyk is reused across pixels, so the gray branch clears C, M and Y
						// explicitly instead of relying on zeros.
						cmyk[0] = cmyk[1] = cmyk[2] = 0;
						cmyk[3] = 1 - colorBuffer[0];
					}

					buffer[0] = (byte)(cmyk[0] * 255 + 0.5);
					buffer[1] = (byte)(cmyk[1] * 255 + 0.5);
					buffer[2] = (byte)(cmyk[2] * 255 + 0.5);
					buffer[3] = (byte)(cmyk[3] * 255 + 0.5);
					stream.Write(buffer, 0, 4);
				}
			}

			// Rewind so that the compressor or a later reader starts at the first byte.
			stream.Position = 0;

			//Creates the transformed image PdfCosStream;
			PdfCosStream newStream = new PdfCosStream();
			// This is a fresh dictionary with only these entries set, so masks have to be attached
			// again by the caller.
			newStream[PdfNames.Type] = PdfNames.XObject;
			newStream[PdfNames.Subtype] = PdfNames.Image;
			newStream[PdfNames.Width] = new PdfCosNumber(image.Width);
			newStream[PdfNames.Height] = new PdfCosNumber(image.Height);
			newStream[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
			newStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
			if (compress)
			{
				// With compress set, QuoteResource takes the raw stream, and its result is stored
				// with /FlateDecode as the filter.
				newStream[PdfNames.Filter] = PdfNames.FlateDecode;
				//Compresses the image;
				newStream.InternalStream = Mivoza.Pdf.Core.Filters.Filter.QuoteResource(stream);
			}
			else
			{
				newStream.InternalStream = stream;
			}

			return newStream;
		}

		private PdfCosArray ConvertMatte(PdfCosArray matte, PdfColorSpace colorSpace)
		{
			double[] cmyk = new double[4];
			// The Matte values from ReplaceContext are treated as components in the parent image's
			// space and go through the same three-way mapping as the pixels.
			double[] rgb = matte.ReplaceContext();

			colorSpace.SortConnection(rgb, 0, colorBuffer, 0);

			if (colorSpace.JoinSymbol == PdfColorSpaceType.Rgb)
			{
				PdfColorUtility.RebuildControl(colorBuffer[0],
					colorBuffer[1], colorBuffer[2],
					out cmyk[0], out cmyk[1], out cmyk[2], out cmyk[3]);
			}
			else if (colorSpace.JoinSymbol == PdfColorSpaceType.Cmyk)
			{
				for (int i = 0; i < cmyk.Length; i++)
				{
					cmyk[i] = colorBuffer[i];
				}
			}
			else if (colorSpace.JoinSymbol == PdfColorSpaceType.Gray)
			{
				cmyk[0] = cmyk[1] = cmyk[2] = 0;
				cmyk[3] = 1 - colorBuffer[0];
			}

			return new PdfCosArray(cmyk);
		}
	}
}
