/*
 * Converts whole rendering surfaces between gray, RGB and CMYK colour spaces, and converts single
 * colours to RGB or gray. LoadMenu chooses a direct converter for each gray, RGB or CMYK pair. Any
 * other pair first goes through ConvertThroughRgb, which expands the source to an ARGB surface
 * and, if needed, passes it on to the RGB-to-gray or RGB-to-CMYK converter. Every converter walks
 * the image one row at a time, reading with GetSpan and writing with SetSpan into a new surface,
 * and reuses one row buffer for each side. Row layouts are 2 bytes per pixel for gray, 4 for RGB
 * and 5 for CMYK, with alpha in the last byte.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class XmlFileFactory
	{
		public XmlFileFactory()
		{
		}

		/// <summary>
		/// Same-space requests also go through ConvertThroughRgb. For example, gray to gray is
		/// expanded to ARGB and then reduced back to gray, and RGB to RGB returns a fresh ARGB
		/// copy.
		/// </summary>
		internal static PdfRenderingSurface LoadMenu(PdfRenderingSurface source, int width, int height, PdfColorSpace targetColorSpace)
		{
			PdfRenderingSurface result = null;
			if (source.ColorSpace.Type == PdfColorSpaceType.Gray)
			{
				if (targetColorSpace.Type == PdfColorSpaceType.Rgb)
				{
					result = XmlFileFactory.UnregisterStream(source, width, height);
				}
				else if (targetColorSpace.Type == PdfColorSpaceType.Cmyk)
				{
					result = XmlFileFactory.AddStore(source, width, height);
				}
				else
				{
					result = XmlFileFactory.ConvertThroughRgb(source, width, height, targetColorSpace);
				}
			}
			else if (source.ColorSpace.Type == PdfColorSpaceType.Rgb)
			{
				if (targetColorSpace.Type == PdfColorSpaceType.Gray)
				{
					result = XmlFileFactory.UnregisterResource(source, width, height);
				}
				else if (targetColorSpace.Type == PdfColorSpaceType.Cmyk)
				{
					result = XmlFileFactory.ReplaceBookmark(source, width, height);
				}
				else
				{
					result = XmlFileFactory.ConvertThroughRgb(source, width, height, targetColorSpace);
				}
			}
			else if (source.ColorSpace.Type == PdfColorSpaceType.Cmyk)
			{
				if (targetColorSpace.Type == PdfColorSpaceType.Gray)
				{
					result = XmlFileFactory.QuoteActivity(source, width, height);
				}
				else if (targetColorSpace.Type == PdfColorSpaceType.Rgb)
				{
					result = XmlFileFactory.DetachBitmap(source, width, height);
				}
				else
				{
					result = XmlFileFactory.ConvertThroughRgb(source, width, height, targetColorSpace);
				}
			}
			else
			{
				result = XmlFileFactory.ConvertThroughRgb(source, width, height, targetColorSpace);
			}
			return result;
		}

		/// <summary>
		/// Each source pixel holds its colour components plus one alpha byte, so a three-component
		/// space uses 4 bytes per pixel with alpha at 4x+3. The result stays ARGB unless the target
		/// is gray or CMYK.
		/// </summary>
		private static PdfRenderingSurface ConvertThroughRgb(PdfRenderingSurface source, int width, int height, PdfColorSpace targetColorSpace)
		{
			PdfArgbIntRenderingSurface rgbSurface = new PdfArgbIntRenderingSurface(width, height);
			PdfRenderingSurface resultSurface = rgbSurface;
			byte[] rgbSpan = new byte[width * 4];
			double[] components = new double[source.ColorSpace.ColorComponentCount];
			int pixelSize = source.ColorSpace.ColorComponentCount + 1;
			byte[] sourceSpan = new byte[pixelSize * width];
			// Init runs once, before any ConvertToRgb call in the loop below.
			source.ColorSpace.Init();
			for (int y = 0; y < height; y++)
			{
				source.GetSpan(0, y, width, sourceSpan, 0);
				for (int x = 0; x < width; x++)
				{
					XmlFileFactory.ReadComponents(source.ColorSpace, sourceSpan, pixelSize * x, source.ColorSpace.ColorComponentCount, components, 0);
					source.ColorSpace.ConvertToRgb(components, 0, rgbSpan, 4 * x);
					// Alpha is copied unchanged from the last byte of the source pixel.
					rgbSpan[4 * x + 3] = sourceSpan[pixelSize * x + pixelSize - 1];
				}
				rgbSurface.SetSpan(0, y, width, rgbSpan, 0);
			}
			if (targetColorSpace.Type == PdfColorSpaceType.Gray)
			{
				resultSurface = XmlFileFactory.UnregisterResource(rgbSurface, width, height);
			}
			else if (targetColorSpace.Type == PdfColorSpaceType.Cmyk)
			{
				resultSurface = XmlFileFactory.ReplaceBookmark(rgbSurface, width, height);
			}
			return resultSurface;
		}

		/// <summary>
		/// Lab bytes are passed on as raw values, while every other space is scaled to 0..1, so
		/// byte 128 becomes about 0.502. An Indexed space throws NotSupportedException, and that
		/// exception leaves LoadMenu uncaught.
		/// </summary>
		private static void ReadComponents(PdfColorSpace colorSpace, byte[] span, int spanOffset, int count, double[] components, int componentsOffset)
		{
			if (colorSpace.Type == PdfColorSpaceType.Indexed)
			{
				throw new NotSupportedException();
			}
			if (colorSpace.Type == PdfColorSpaceType.Lab)
			{
				for (int i = 0; i < count; i++)
				{
					components[componentsOffset + i] = (double)span[spanOffset + i];
				}
			}
			else
			{
				for (int j = 0; j < count; j++)
				{
					components[componentsOffset + j] = (double)span[spanOffset + j] / 255.0;
				}
			}
		}

		/// <summary>
		/// Copies the gray byte into all three colour channels and keeps alpha, so the gray pixel
		/// (200, 255) becomes (200, 200, 200, 255).
		/// </summary>
		internal static PdfRenderingSurface UnregisterStream(PdfRenderingSurface source, int width, int height)
		{
			PdfArgbIntRenderingSurface rgbSurface = new PdfArgbIntRenderingSurface(width, height);
			byte[] graySpan = new byte[width * 2];
			byte[] rgbSpan = new byte[width * 4];
			for (int y = 0; y < height; y++)
			{
				source.GetSpan(0, y, width, graySpan, 0);
				for (int x = 0; x < width; x++)
				{
					rgbSpan[4 * x] = (rgbSpan[4 * x + 1] = (rgbSpan[4 * x + 2] = graySpan[2 * x]));
					rgbSpan[4 * x + 3] = graySpan[2 * x + 1];
				}
				rgbSurface.SetSpan(0, y, width, rgbSpan, 0);
			}
			return rgbSurface;
		}

		/// <summary>
		/// Gray+alpha to a 5-channel CMYK+alpha surface: cyan, magenta and yellow are zero and the
		/// inverted gray byte goes into the black channel.
		/// </summary>
		internal static PdfRenderingSurface AddStore(PdfRenderingSurface source, int width, int height)
		{
			NChannelRenderingSurface cmykSurface = new NChannelRenderingSurface(width, height, 5);
			byte[] graySpan = new byte[width * 2];
			byte[] cmykSpan = new byte[width * 5];
			for (int y = 0; y < height; y++)
			{
				source.GetSpan(0, y, width, graySpan, 0);
				for (int x = 0; x < width; x++)
				{
					cmykSpan[5 * x] = (cmykSpan[5 * x + 1] = (cmykSpan[5 * x + 2] = 0));
					// White (gray 255) gives black ink 0, and gray 0 gives black ink 255.
					cmykSpan[5 * x + 3] = (byte)(0xFF - graySpan[2 * x]);
					cmykSpan[5 * x + 4] = graySpan[2 * x + 1];
				}
				cmykSurface.SetSpan(0, y, width, cmykSpan, 0);
			}
			return cmykSurface;
		}

		/// <summary>
		/// Gray comes from the weighted sum in OpenEmulator, and alpha is carried over.
		/// </summary>
		internal static PdfRenderingSurface UnregisterResource(PdfRenderingSurface source, int width, int height)
		{
			PdfGrayscaleByteRenderingSurface graySurface = new PdfGrayscaleByteRenderingSurface(width, height);
			byte[] rgbSpan = new byte[width * 4];
			byte[] graySpan = new byte[width * 2];
			for (int y = 0; y < height; y++)
			{
				source.GetSpan(0, y, width, rgbSpan, 0);
				for (int x = 0; x < width; x++)
				{
					graySpan[2 * x] = XmlFileFactory.OpenEmulator(rgbSpan, 4 * x);
					graySpan[2 * x + 1] = rgbSpan[4 * x + 3];
				}
				graySurface.SetSpan(0, y, width, graySpan, 0);
			}
			return graySurface;
		}

		/// <summary>
		/// Inverts each channel and moves their shared minimum into black. For example, RGB (100,
		/// 100, 100) gives 155 for each of C, M and Y, so K is 155 and C, M, Y become 0. RGB (255,
		/// 128, 0) gives C 0, M 127, Y 255 and K 0. The subtractions never go negative because
		/// black is the minimum.
		/// </summary>
		internal static PdfRenderingSurface ReplaceBookmark(PdfRenderingSurface source, int width, int height)
		{
			NChannelRenderingSurface cmykSurface = new NChannelRenderingSurface(width, height, 5);
			byte[] rgbSpan = new byte[width * 4];
			byte[] cmykSpan = new byte[width * 5];
			for (int y = 0; y < height; y++)
			{
				source.GetSpan(0, y, width, rgbSpan, 0);
				for (int x = 0; x < width; x++)
				{
					int cyan = 0xFF - (int)rgbSpan[4 * x];
					int magenta = 0xFF - (int)rgbSpan[4 * x + 1];
					int yellow = 0xFF - (int)rgbSpan[4 * x + 2];
					int black = Math.Min(cyan, Math.Min(magenta, yellow));
					cmykSpan[5 * x] = (byte)(cyan - black);
					cmykSpan[5 * x + 1] = (byte)(magenta - black);
					cmykSpan[5 * x + 2] = (byte)(yellow - black);
					cmykSpan[5 * x + 3] = (byte)black;
					cmykSpan[5 * x + 4] = rgbSpan[4 * x + 3];
				}
				cmykSurface.SetSpan(0, y, width, cmykSpan, 0);
			}
			return cmykSurface;
		}

		/// <summary>
		/// Cyan, magenta and yellow go through StubList.ReplaceBookmark with 77, 150 and 28, the
		/// same weights OpenEmulator gives red, green and blue. Black is added, the sum is capped
		/// at 255 and then inverted, and alpha is kept.
		/// </summary>
		internal static PdfRenderingSurface QuoteActivity(PdfRenderingSurface source, int width, int height)
		{
			PdfGrayscaleByteRenderingSurface graySurface = new PdfGrayscaleByteRenderingSurface(width, height);
			byte[] cmykSpan = new byte[width * 5];
			byte[] graySpan = new byte[width * 2];
			for (int y = 0; y < height; y++)
			{
				source.GetSpan(0, y, width, cmykSpan, 0);
				for (int x = 0; x < width; x++)
				{
					int cyan = StubList.ReplaceBookmark(cmykSpan[5 * x], 77);
					int magenta = StubList.ReplaceBookmark(cmykSpan[5 * x + 1], 150);
					int yellow = StubList.ReplaceBookmark(cmykSpan[5 * x + 2], 28);
					// The cap at 255 keeps the inverted byte from going below zero.
					graySpan[2 * x] = (byte)(0xFF - Math.Min(cyan + magenta + yellow + (int)cmykSpan[5 * x + 3], 0xFF));
					graySpan[2 * x + 1] = cmykSpan[5 * x + 4];
				}
				graySurface.SetSpan(0, y, width, graySpan, 0);
			}
			return graySurface;
		}

		/// <summary>
		/// Scales the whole row to 0..1 in one pass, alpha bytes included, and ConvertCmykToRgb
		/// then reads each pixel from offset 5x. The colour channels are rounded by adding 0.5
		/// before truncation, so 0.5 becomes 128. Alpha is taken from the raw byte.
		/// </summary>
		internal static PdfRenderingSurface DetachBitmap(PdfRenderingSurface source, int width, int height)
		{
			PdfArgbIntRenderingSurface rgbSurface = new PdfArgbIntRenderingSurface(width, height);
			byte[] cmykSpan = new byte[width * 5];
			double[] cmykValues = new double[width * 5];
			byte[] rgbSpan = new byte[width * 4];
			// These are declared outside the loops because ConvertCmykToRgb writes them through
			// ref parameters for each pixel.
			double red = 0.0;
			double green = 0.0;
			double blue = 0.0;
			for (int y = 0; y < height; y++)
			{
				source.GetSpan(0, y, width, cmykSpan, 0);
				for (int i = 0; i < cmykValues.Length; i++)
				{
					cmykValues[i] = (double)cmykSpan[i] / 255.0;
				}
				for (int x = 0; x < width; x++)
				{
					PdfColorUtility.ConvertCmykToRgb(cmykValues, 5 * x, ref red, ref green, ref blue);
					rgbSpan[4 * x] = (byte)(red * 255.0 + 0.5);
					rgbSpan[4 * x + 1] = (byte)(green * 255.0 + 0.5);
					rgbSpan[4 * x + 2] = (byte)(blue * 255.0 + 0.5);
					rgbSpan[4 * x + 3] = cmykSpan[5 * x + 4];
				}
				rgbSurface.SetSpan(0, y, width, rgbSpan, 0);
			}
			return rgbSurface;
		}

		/// <summary>
		/// Converts one colour. An RGB source with an RGB target copies three doubles exactly.
		/// Every other source passes through byte RGB, so its values are rounded to steps of 1/255.
		/// A gray target is reduced with OpenEmulator, and any target other than RGB or gray throws
		/// NotSupportedException.
		/// </summary>
		internal static void OpenTreeNode(PdfColorSpace sourceColorSpace, double[] sourceComponents, int sourceOffset, PdfColorSpace targetColorSpace, double[] targetComponents, int targetOffset)
		{
			if (targetColorSpace.Type == PdfColorSpaceType.Rgb)
			{
				if (sourceColorSpace.Type == PdfColorSpaceType.Rgb)
				{
					Array.Copy(sourceComponents, sourceOffset, targetComponents, targetOffset, 3);
				}
				else
				{
					byte[] rgb = new byte[3];
					sourceColorSpace.ConvertToRgb(sourceComponents, sourceOffset, rgb, 0);
					targetComponents[targetOffset] = (double)rgb[0] / 255.0;
					targetComponents[targetOffset + 1] = (double)rgb[1] / 255.0;
					targetComponents[targetOffset + 2] = (double)rgb[2] / 255.0;
				}
			}
			else
			{
				if (targetColorSpace.Type != PdfColorSpaceType.Gray)
				{
					throw new NotSupportedException();
				}
				byte[] rgbForGray = new byte[3];
				sourceColorSpace.ConvertToRgb(sourceComponents, sourceOffset, rgbForGray, 0);
				byte gray = XmlFileFactory.OpenEmulator(rgbForGray, 0);
				targetComponents[targetOffset] = (double)gray / 255.0;
			}
		}

		/// <summary>
		/// Uses integer luminance weights 77, 150 and 28, which sum to 255, and shifts the result
		/// right by 8. Adding 1 to each channel lets the ends come out exactly: black (0, 0, 0)
		/// gives 255 &gt;&gt; 8 = 0, and white gives 256 × 255 &gt;&gt; 8 = 255. The sum is at most
		/// 65280, so the result never exceeds 255.
		/// </summary>
		internal static byte OpenEmulator(byte[] rgb, int offset)
		{
			int red = (int)(rgb[offset] + 1) * 77;
			int green = (int)(rgb[offset + 1] + 1) * 150;
			int blue = (int)(rgb[offset + 2] + 1) * 28;
			return (byte)(red + green + blue >> 8);
		}
	}
}
