/*
 * Converts a page's colours to gray as its content stream operators pass one by one through
 * TransformOperator. Two stacks hold the current stroking and fill colour spaces; q pushes them
 * and Q pops them, so colour operators can be read in their original space and rewritten as one
 * gray value. Colour-space operators become DeviceGray except for patterns, and resolved spaces
 * are cached per Context. Inline and XObject images go through SearchOutline, which either turns
 * an indexed palette gray or rebuilds 8-bit images through AllocateAspect as DeviceGray streams.
 * Shadings that are not gray are handed to UpdateAspect.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.Transforms
{
	/// <summary>
	/// Represents page transformation that converts color objects
	/// into grayscale complements. 
	/// </summary>
	public class PdfConvertToGrayTransform : PdfPageTransform
	{
		/// <summary>
		/// One entry per open graphics state, with the current space last. Entries keep the
		/// original colour space even after the operator has been rewritten to DeviceGray, so later
		/// colour values can still be decoded in that space. Both stacks are pushed and popped
		/// together, so they always have the same length.
		/// </summary>
		List<PdfColorSpace> _strokingColorSpaceStack;
		List<PdfColorSpace> _nonStrokingColorSpaceStack;
		/// <summary>
		/// Scratch output buffer for every SortConnection call in this class, in TransformOperator
		/// and AllocateAspect alike. Its contents only mean something right after such a call.
		/// </summary>
		private double[] _values;
		/// <summary>
		/// Caches the colour spaces resolved by name, one table per Context. A name met again in
		/// the same Context is then not looked up in the resources a second time.
		/// </summary>
		private Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>> _colorSpaces;

		/// <summary>
		/// Initializes new instance of <see cref="PdfConvertToGrayTransform" />.
		/// </summary>
		public PdfConvertToGrayTransform()
		{
			// Both stacks start with DeviceGray, the initial colour space of a PDF graphics state,
			// so colour operators that come before any CS or cs still find a space on the stack.
			_strokingColorSpaceStack = new List<PdfColorSpace>();
			_strokingColorSpaceStack.Add(new PdfGrayColorSpace());

			_nonStrokingColorSpaceStack = new List<PdfColorSpace>();
			_nonStrokingColorSpaceStack.Add(new PdfGrayColorSpace());

			_colorSpaces = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>>();

			_values = new double[8];
		}

		/// <summary>
		/// Transform specified <see cref="PdfContentStreamOperator"/>.
		/// </summary>
		/// <param name="input">The input operator.</param>
		/// <param name="output">The output operator collection.</param>
		protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
		{
			if (input.Type == PdfContentStreamOperatorType.SaveGraphicsState)
			{
				// Pushes the top reference again, so a space set inside q…Q replaces only the
				// copy, and the matching Q brings back the outer space.
				_strokingColorSpaceStack.Add(_strokingColorSpaceStack[_strokingColorSpaceStack.Count - 1]);
				_nonStrokingColorSpaceStack.Add(_nonStrokingColorSpaceStack[_nonStrokingColorSpaceStack.Count - 1]);
			}
			else if (input.Type == PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				// The bottom entry is never popped, so an unbalanced Q leaves the colour lookups
				// valid.
				if (_strokingColorSpaceStack.Count > 1)
				{
					_strokingColorSpaceStack.RemoveAt(_strokingColorSpaceStack.Count - 1);
					_nonStrokingColorSpaceStack.RemoveAt(_nonStrokingColorSpaceStack.Count - 1);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace || input.Type == PdfContentStreamOperatorType.SetFillColorSpace)
			{
				PdfColorSpace newColorSpace = null;
				PdfCosName colorSpaceName = null;
				// The two operator types share this branch; the cast below assumes any input that
				// is not a stroke operator is a fill operator.
				PdfSetStrokeColorSpaceOperator setStorkeColorSpaceOperator = input as PdfSetStrokeColorSpaceOperator;
				if (setStorkeColorSpaceOperator != null)
				{
					colorSpaceName = setStorkeColorSpaceOperator.ColorSpaceID;
				}
				else
				{
					colorSpaceName = (input as PdfSetFillColorSpaceOperator).ColorSpaceID;
				}

				if (!_colorSpaces.ContainsKey(this.Context))
				{
					_colorSpaces[this.Context] = new Dictionary<PdfCosName, PdfColorSpace>();
				}
				Dictionary<PdfCosName, PdfColorSpace> colorSpaces = _colorSpaces[this.Context];

				// Resolution order is: cached entry, then the device names built directly, then
				// /Pattern, then the page's Resources /ColorSpace dictionary.
				if (colorSpaces.ContainsKey(colorSpaceName))
				{
					newColorSpace = colorSpaces[colorSpaceName];
				}
				else if (colorSpaceName.Value == "/DeviceRGB" || colorSpaceName.Value == "/DeviceCMYK" || colorSpaceName.Value == "/DeviceGray")
				{
					newColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceName);
				}
				else if (colorSpaceName.Value == "/Pattern")
				{
					newColorSpace = new PdfPatternColorSpace((PdfCosArray)null);
				}
				else
				{
					// If Resources, its ColorSpace dictionary or the entry is missing,
					// newColorSpace stays null. The operator then passes through unchanged and the
					// stack is left as it was.
					PdfCosDictionary resources = this.Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resources != null)
					{
						PdfCosDictionary colorSpaceDictionary = resources[PdfNames.ColorSpace] as PdfCosDictionary;
						if (colorSpaceDictionary != null)
						{
							PdfCosObject colorSpaceObject = colorSpaceDictionary[colorSpaceName];
							if (colorSpaceObject != null)
							{
								newColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceObject);
							}
						}
					}
				}


				if (newColorSpace != null)
				{
					if (newColorSpace.Type == PdfColorSpaceType.Indexed)
					{
						newColorSpace.Init();
					}

					if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace)
					{
						// The original space goes on the stack, but the emitted operator names
						// DeviceGray, because the colour operators that follow are rewritten to
						// one gray component. Pattern spaces keep their original operator, so
						// pattern names still resolve.
						_strokingColorSpaceStack[_strokingColorSpaceStack.Count - 1] = newColorSpace;
						if (newColorSpace.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceGray);
						}
					}
					else
					{
						_nonStrokingColorSpaceStack[_nonStrokingColorSpaceStack.Count - 1] = newColorSpace;
						if (newColorSpace.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetFillColorSpaceOperator(PdfNames.DeviceGray);
						}
					}

					// The entry is cached even if it already came from the cache, which just
					// rewrites it.
					colorSpaces[colorSpaceName] = newColorSpace;
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColor)
			{
				PdfSetStrokeColorOperator setColorOperator = input as PdfSetStrokeColorOperator;
				// Components are decoded in the stacked original space, not in the DeviceGray now
				// in the output.
				PdfColorSpace colorSpace = _strokingColorSpaceStack[_strokingColorSpaceStack.Count - 1];
				colorSpace.SortConnection(setColorOperator.ColorComponents, 0, _values, 0);

				// Stays 0 when JoinSymbol is none of Rgb, Cmyk or Gray.
				double[] resultValue = new double[1];
				if (colorSpace.JoinSymbol == PdfColorSpaceType.Rgb)
				{
					// The weights sum to 1.0, so white (1,1,1) stays 1.0; pure red (1,0,0) gives
					// 0.21 and pure green gives 0.72.
					resultValue[0] = 0.21 * _values[0] + 0.72 * _values[1] + 0.07 * _values[2];
				}
				else if (colorSpace.JoinSymbol == PdfColorSpaceType.Cmyk)
				{
					// CMYK is first turned into RGB, and then the same weights apply.
					double r = 0, g = 0, b = 0;
					PdfColorUtility.ConvertCmykToRgb(_values, 0, ref r, ref g, ref b);
					resultValue[0] = 0.21 * r + 0.72 * g + 0.07 * b;
				}
				else if (colorSpace.JoinSymbol == PdfColorSpaceType.Gray)
				{
					resultValue[0] = _values[0];
				}

				input = new PdfSetStrokeColorOperator(resultValue);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColor)
			{
				PdfSetFillColorOperator setColorOperator = input as PdfSetFillColorOperator;
				// Same conversion as the stroke case above, but it reads the fill stack.
				PdfColorSpace colorSpace = _nonStrokingColorSpaceStack[_nonStrokingColorSpaceStack.Count - 1];
				colorSpace.SortConnection(setColorOperator.ColorComponents, 0, _values, 0);

				double[] resultValue = new double[1];
				if (colorSpace.JoinSymbol == PdfColorSpaceType.Rgb)
				{
					resultValue[0] = 0.21 * _values[0] + 0.72 * _values[1] + 0.07 * _values[2];
				}
				else if (colorSpace.JoinSymbol == PdfColorSpaceType.Cmyk)
				{
					double r = 0, g = 0, b = 0;
					PdfColorUtility.ConvertCmykToRgb(_values, 0, ref r, ref g, ref b);
					resultValue[0] = 0.21 * r + 0.72 * g + 0.07 * b;
				}
				else if (colorSpace.JoinSymbol == PdfColorSpaceType.Gray)
				{
					resultValue[0] = _values[0];
				}

				input = new PdfSetFillColorOperator(resultValue);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorN)
			{
				PdfSetStrokeColorNOperator setColorOperator = input as PdfSetStrokeColorNOperator;
				PdfColorSpace colorSpace = _strokingColorSpaceStack[_strokingColorSpaceStack.Count - 1];
				// Under a Pattern space the operands name a pattern, so the operator is kept as it
				// is.
				if (colorSpace.Type != PdfColorSpaceType.Pattern)
				{
					colorSpace.SortConnection(setColorOperator.ColorComponents, 0, _values, 0);

					double[] resultValue = new double[1];
					if (colorSpace.JoinSymbol == PdfColorSpaceType.Rgb)
					{
						resultValue[0] = 0.21 * _values[0] + 0.72 * _values[1] + 0.07 * _values[2];
					}
					else if (colorSpace.JoinSymbol == PdfColorSpaceType.Cmyk)
					{
						double r = 0, g = 0, b = 0;
						PdfColorUtility.ConvertCmykToRgb(_values, 0, ref r, ref g, ref b);
						resultValue[0] = 0.21 * r + 0.72 * g + 0.07 * b;
					}
					else if (colorSpace.JoinSymbol == PdfColorSpaceType.Gray)
					{
						resultValue[0] = _values[0];
					}

					// SCN is emitted as SC with one gray component, which matches the DeviceGray
					// set by the rewritten CS.
					input = new PdfSetStrokeColorOperator(resultValue);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColorN)
			{
				PdfSetFillColorNOperator setColorOperator = input as PdfSetFillColorNOperator;
				PdfColorSpace colorSpace = _nonStrokingColorSpaceStack[_nonStrokingColorSpaceStack.Count - 1];
				if (colorSpace.Type != PdfColorSpaceType.Pattern)
				{
					colorSpace.SortConnection(setColorOperator.ColorComponents, 0, _values, 0);

					double[] resultValue = new double[1];
					if (colorSpace.JoinSymbol == PdfColorSpaceType.Rgb)
					{
						resultValue[0] = 0.21 * _values[0] + 0.72 * _values[1] + 0.07 * _values[2];
					}
					else if (colorSpace.JoinSymbol == PdfColorSpaceType.Cmyk)
					{
						double r = 0, g = 0, b = 0;
						PdfColorUtility.ConvertCmykToRgb(_values, 0, ref r, ref g, ref b);
						resultValue[0] = 0.21 * r + 0.72 * g + 0.07 * b;
					}
					else if (colorSpace.JoinSymbol == PdfColorSpaceType.Gray)
					{
						resultValue[0] = _values[0];
					}

					input = new PdfSetFillColorOperator(resultValue);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetCmykStroke)
			{
				PdfSetCmykStrokeOperator setColorOperator = input as PdfSetCmykStrokeOperator;

				double[] cmykValue = new double[] { setColorOperator.C,
					setColorOperator.M,
					setColorOperator.Y,
					setColorOperator.K };

				double r = 0, g = 0, b = 0;
				PdfColorUtility.ConvertCmykToRgb(cmykValue, 0, ref r, ref g, ref b);

				// The CMYK operator is replaced by the gray operator directly, so no colour-space
				// stack entry is involved.
				input = new PdfSetGrayStrokeOperator(0.21 * r + 0.72 * g + 0.07 * b);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetCmykFill)
			{
				PdfSetCmykFillOperator setColorOperator = input as PdfSetCmykFillOperator;

				double[] cmykValue = new double[] { setColorOperator.C,
					setColorOperator.M,
					setColorOperator.Y,
					setColorOperator.K };

				double r = 0, g = 0, b = 0;
				PdfColorUtility.ConvertCmykToRgb(cmykValue, 0, ref r, ref g, ref b);

				input = new PdfSetGrayFillOperator(0.21 * r + 0.72 * g + 0.07 * b);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetRgbStroke)
			{
				PdfSetRgbStrokeOperator setColorOperator = input as PdfSetRgbStrokeOperator;
				// Example: blue (0,0,1) gives 0.21·0 + 0.72·0 + 0.07·1 = 0.07.
				input = new PdfSetGrayStrokeOperator(0.21 * setColorOperator.R + 0.72 * setColorOperator.G +
					0.07 * setColorOperator.B);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetRgbFill)
			{
				PdfSetRgbFillOperator setColorOperator = input as PdfSetRgbFillOperator;
				input = new PdfSetGrayFillOperator(0.21 * setColorOperator.R + 0.72 * setColorOperator.G +
					0.07 * setColorOperator.B);
			}
			else if (input.Type == PdfContentStreamOperatorType.BeginImageData)
			{
				PdfBeginImageDataOperator beginInlineStreamOperator = input as PdfBeginImageDataOperator;
				// Inline images carry their colour space in their own dictionary, not on the
				// stacks; gray images and images whose space can't be built are left alone.
				PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(beginInlineStreamOperator.ImageDictionary[PdfNames.ColorSpace]);
				if (colorSpace != null)
				{
					if (colorSpace.Type != PdfColorSpaceType.Gray)
					{
						if (beginInlineStreamOperator.ImageData != null)
						{
							// Wraps the raw inline bytes in a stream so SearchOutline can treat
							// them like an XObject.
							PdfCosStream stream = new PdfCosStream(beginInlineStreamOperator.ImageDictionary.DeleteDisk);
							stream.InternalStream = new PdfBlockStream();
							stream.InternalStream.Write(beginInlineStreamOperator.ImageData, 0, beginInlineStreamOperator.ImageData.Length);
							// With usePixels false the rebuilt stream gets no Filter, so its bytes
							// can go straight back as inline data.
							PdfCosStream streamLocal = this.SearchOutline(stream, colorSpace, false);
							beginInlineStreamOperator.ImageData = (streamLocal.DecodedStream as PdfBlockStream).ToArray();
							beginInlineStreamOperator.ImageDictionary[PdfNames.ColorSpace] = streamLocal[PdfNames.ColorSpace];
							// The bytes written above are already decoded, so no filter applies.
							beginInlineStreamOperator.ImageDictionary[PdfNames.Filter] = null;
						}

					}
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.DisplayXObject)
			{
				PdfDisplayImageXObjectOperator displayImage = input as PdfDisplayImageXObjectOperator;
				if (displayImage != null)
				{
					PdfCosDictionary resources = this.Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resources != null)
					{
						PdfCosDictionary xobjectDictionary = resources[PdfNames.XObject] as PdfCosDictionary;
						if (xobjectDictionary != null)
						{
							// The image is found by name in the page's Resources /XObject
							// dictionary; if any level is missing, nothing changes.
							PdfCosStream xobject = xobjectDictionary[displayImage.ImageID] as PdfCosStream;
							if (xobject != null)
							{
								PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(xobject[PdfNames.ColorSpace]);

								if (colorSpace != null)
								{
									if (colorSpace.Type != PdfColorSpaceType.Gray)
									{
										PdfCosStream newXObject = this.SearchOutline(xobject, colorSpace, true);

										// Replacing the dictionary entry means a later Do of the
										// same name finds the DeviceGray stream and skips it.
										xobjectDictionary[displayImage.ImageID] = newXObject;
									}
								}
							}
						}
					}
				}
			}

			// Every input, rewritten or not, is emitted exactly once, in its original order.
			output.Add(input);
		}

		/// <summary>
		/// Transforms specified <see cref="PdfShading" />.
		/// </summary>
		/// <param name="shading">Specified <see cref="PdfShading" /> object.</param>
		protected override void TransformShading(PdfShading shading)
		{
			if (shading.ColorSpace != null)
			{
				// Gray and CalGray shadings are already single-channel, so only other spaces reach
				// UpdateAspect.
				if (shading.ColorSpace.Type != PdfColorSpaceType.Gray && shading.ColorSpace.Type != PdfColorSpaceType.CalGray)
				{
					shading.UpdateAspect();
				}
			}
		}

		/// <summary>
		/// Performs clean up when content object is changed.
		/// </summary>
		protected override void CleanUp()
		{
			PdfCosDictionary resources = this.Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
		}

		private PdfCosStream SearchOutline(PdfCosStream onlineObjecy, PdfColorSpace colorSpace, bool usePixels)
		{
			// Indexed images keep their index data; only the palette changes, in place on the
			// colour space object, and the same stream is returned.
			if (colorSpace.Type == PdfColorSpaceType.Indexed)
			{
				PdfIndexedColorSpace indexedColorSpace = colorSpace as PdfIndexedColorSpace;
				if (indexedColorSpace.BaseColorSpace.JoinSymbol != PdfColorSpaceType.Gray)
				{
					indexedColorSpace.Init();
					byte[] rgbColorTable = indexedColorSpace.RgbColorTable;
					// RgbColorTable holds three bytes per entry, so a 768-byte table gives 256
					// gray entries.
					int count = rgbColorTable.Length / 3;
					byte[] grayColorTable = new byte[count];

					for (int i = 0; i < count; i++)
					{
						double v = 0.21 * rgbColorTable[3 * i] + 0.72 * rgbColorTable[3 * i + 1] +
							0.07 * rgbColorTable[3 * i + 2];
						// Adding 0.5 before the cast rounds to nearest. Example: 145.71 becomes
						// 146.21 and is stored as 146.
						grayColorTable[i] = (byte)(v + 0.5);
					}

					indexedColorSpace.BaseColorSpace = new PdfGrayColorSpace();
					indexedColorSpace.ColorTable = grayColorTable;
				}
			}
			else
			{
				// Images whose BitsPerComponent is not 8 come back unchanged.
				var img = PdfImageDecoder.RebuildControl(onlineObjecy);
				if (img.BitsPerComponent == 8)
				{
					PdfCosStream grayImage = this.AllocateAspect(img, usePixels);
					// An SMask is carried over as it is. A Mask is carried over only when it is a
					// stream; a colour-key array, whose ranges are given in the original
					// components, is dropped.
					if (onlineObjecy[PdfNames.SMask] != null)
					{
						grayImage[PdfNames.SMask] = onlineObjecy[PdfNames.SMask];
					}
					if (onlineObjecy[PdfNames.Mask] is PdfCosStream)
					{
						grayImage[PdfNames.Mask] = onlineObjecy[PdfNames.Mask];
					}
					onlineObjecy = grayImage;
				}
			}

			return onlineObjecy;
		}
		
		private PdfCosStream AllocateAspect(PdfVisualImage image, bool usePixels)
		{
			
				// Reads the decoded samples one row at a time and writes one gray byte per pixel.
				PdfBlockStream stream = new PdfBlockStream();
				int comps = image.ColorSpace.ColorComponentCount;
				int width = image.Width;
				int height = image.Height;
				bool isRgb = image.ColorSpace.Type == PdfColorSpaceType.Rgb;

				// Only 8-bit samples are converted; for any other depth the pixel stream stays
				// empty.
				if (image.BitsPerComponent == 8)
				{
					double[] values = new double[comps];
					double r = 0, g = 0, b = 0, value = 0;
					// Each row holds Width·comps bytes, one per component.
					byte[] line = new byte[image.Width * comps];

					for (int i = 0; i < height; i++)
					{
						int count = image.ImageStream.Read(line, 0, line.Length);
						for (int j = 0; j < width; j++)
						{
							if (isRgb)
							{
								// The RGB path works on raw bytes. Example: (255,128,0) gives
								// 53.55 + 92.16 + 0 = 145.71, which is written as 146.
								value = 0.21 * line[j * 3] + 0.72 * line[j * 3 + 1] + 0.07 * line[j * 3 + 2];
								stream.WriteByte((byte)(value + 0.5));
							}
							else
							{
								for (int k = 0; k < comps; k++)
								{
									// Other spaces are scaled to 0..1 before SortConnection, then
									// mapped to gray in the same way as the colour operators.
									values[k] = line[j * comps + k] / 255.0;
								}
								image.ColorSpace.SortConnection(values, 0, _values, 0);

								if (image.ColorSpace.JoinSymbol == PdfColorSpaceType.Rgb)
								{
									value = 0.21 * _values[0] + 0.72 * _values[1] + 0.07 * _values[2];
								}
								else if (image.ColorSpace.JoinSymbol == PdfColorSpaceType.Cmyk)
								{
									PdfColorUtility.ConvertCmykToRgb(_values, 0, ref r, ref g, ref b);
									value = 0.21 * r + 0.72 * g + 0.07 * b;
								}
								else if (image.ColorSpace.JoinSymbol == PdfColorSpaceType.Gray)
								{
									value = _values[0];
								}

								// Scales back to a byte. Example: 0.5 gives 127.5 + 0.5 = 128.
								stream.WriteByte((byte)(value * 255 + 0.5));
							}
						}
					}
				}

				// Rewinds the stream so that later readers start at the first pixel.
				stream.Position = 0;

				PdfCosStream imagecStream = new PdfCosStream();
				imagecStream[PdfNames.Type] = PdfNames.XObject;
				imagecStream[PdfNames.Subtype] = PdfNames.Image;
				imagecStream[PdfNames.Width] = new PdfCosNumber(image.Width);
				imagecStream[PdfNames.Height] = new PdfCosNumber(image.Height);
				// The new image is always one 8-bit DeviceGray component per pixel, whatever the
				// source space was.
				imagecStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
				imagecStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);

				// The Filter entry is set only when the data is passed through QuoteResource
				// below, so the dictionary and the stream contents stay consistent.
				if (usePixels)
				{
					imagecStream[PdfNames.Filter] = PdfNames.FlateDecode;
				}

				imagecStream.InternalStream = usePixels ? Filter.QuoteResource(stream) : stream;

				return imagecStream;
			
		}
	}
}
