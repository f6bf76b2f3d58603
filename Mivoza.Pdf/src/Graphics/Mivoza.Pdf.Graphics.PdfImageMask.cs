/*
 * Turns images and colour ranges into the PDF objects used to mask other images. Each mask type
 * overrides BuildBuilder to hand back its object. Stencil and soft masks change the image they are
 * built from in place and then reuse that image's stream as the mask. Colour masks build an array
 * of component ranges from a start colour and an end colour.
 */
using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics;
public abstract class PdfImageMask
{
	public PdfImageMask()
	{
	}

	/// <summary>
	/// The base class yields no mask object, so callers get null unless a subclass overrides this.
	/// </summary>
	internal virtual PdfCosObject BuildBuilder()
	{
		return null;
	}
}


public class PdfStencilMask : PdfImageMask
{
	/// <summary>
	/// Lets PdfSoftMask run its own checks and set maskObject itself, without going through the
	/// 1bpp test below.
	/// </summary>
	protected PdfStencilMask()
	{
	}

	public PdfStencilMask(PdfImage sourceImage)
	{
		if (sourceImage == null)
		{
			throw new ArgumentNullException("Source image cannot be null.");
		}

		var colorSpace = sourceImage.ColorSpace;
		if (colorSpace == null)
		{
			throw new ArgumentNullException("Source image colorspace cannot be null.");
		}

		// Only exactly one bit per pixel passes. For example, 1 bit times 1 gray component gives
		// 1, while 1 bit times 3 RGB components gives 3 and throws.
		if (sourceImage.BitsPerComponent * colorSpace.ColorComponentCount != 1)
		{
			throw new ArgumentOutOfRangeException("image", "Stencil masks can be created only from 1bpp images.");
		}

		// The source image itself is rewritten as a gray image mask, and its stream becomes the
		// mask object. The image and the mask therefore share one object, and later edits to
		// either show up in both.
		sourceImage.ColorSpace = new PdfGrayColorSpace();
		sourceImage.CosBase[PdfNames.ImageMask] = new PdfCosBoolean(true);

		this.maskObject = sourceImage.CosBase;
	}

	internal override PdfCosObject BuildBuilder()
	{
		return this.maskObject;
	}

	protected PdfCosStream maskObject;
}


public class PdfColorMask : PdfImageMask
{
	public PdfColorMask()
	{
		this.startColor = new PdfRgbColor(255, 255, 255);
		this.endColor = new PdfRgbColor(255, 255, 255);
	}

	public PdfColorMask(PdfColor startColor, PdfColor endColor)
	{
		this.startColor = startColor;
		this.endColor = endColor;
	}

	public PdfColor StartColor
	{
		get
		{
			return this.startColor;
		}
		set
		{
			this.startColor = value;
		}
	}

	public PdfColor EndColor
	{
		get
		{
			return this.endColor;
		}
		set
		{
			this.endColor = value;
		}
	}

	internal override PdfCosObject BuildBuilder()
	{
		// Stays null, meaning no mask, when either colour is null.
		PdfCosArray pdfCosArray = null;

		if (this.startColor != null)
		{
			if (this.endColor != null)
			{
				double[] startComponents = this.startColor.ShowServer;
				// RGB components are scaled from 0..1 to 0..255 and rounded. For example, 0.5
				// gives (int)(127.5 + 0.5) = 128 and 1.0 gives 255. Components in other colour
				// spaces pass through unscaled.
				if ((this.startColor.ColorSpace.Type == PdfColorSpaceType.Rgb))
				{
					startComponents = new double[] { (int)(startComponents[0] * 255 + 0.5), (int)(startComponents[1] * 255 + 0.5), (int)(startComponents[2] * 255 + 0.5) };
				}

				double[] endComponents = this.endColor.ShowServer;
				if ((this.endColor.ColorSpace.Type == PdfColorSpaceType.Rgb))
				{
					endComponents = new double[] { (int)(endComponents[0] * 255 + 0.5), (int)(endComponents[1] * 255 + 0.5), (int)(endComponents[2] * 255 + 0.5) };
				}

				pdfCosArray = new PdfCosArray();
				// Values are written as a start/end pair per component, for example [r0 r1 g0 g1
				// b0 b1]. If the colours have different component counts, the extra components of
				// the longer one are dropped.
				int count = Math.Min(startComponents.Length, endComponents.Length);
				for (int i = 0; i < count; i++)
				{
					pdfCosArray.Add(new PdfCosNumber(startComponents[i]));
					pdfCosArray.Add(new PdfCosNumber(endComponents[i]));
				}
			}
		}

		return pdfCosArray;
	}

	private PdfColor startColor;

	private PdfColor endColor;
}

public class PdfSoftMask : PdfStencilMask
{
	public PdfSoftMask(PdfImage sourceImage)
	{
		if (sourceImage == null)
		{
			throw new ArgumentNullException("Source image cannot be null.");
		}

		var colorSpace = sourceImage.ColorSpace;
		if (colorSpace == null)
		{
			throw new ArgumentNullException("Source image colorspace cannot be null.");
		}

		// Needs exactly one 8-bit component per pixel, such as an 8bpc gray image. Unlike the
		// stencil mask, no ImageMask flag is set here, and BuildBuilder is inherited so it returns
		// this stream.
		if (sourceImage.BitsPerComponent != 8 || colorSpace.ColorComponentCount != 1)
		{
			throw new ArgumentOutOfRangeException("sourceImage", "Soft masks can be created only from 8bpp images.");
		}

		sourceImage.ColorSpace = new PdfGrayColorSpace();

		this.maskObject = sourceImage.CosBase;
	}
}
