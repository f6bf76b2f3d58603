/*
 * Rewrites the image XObjects drawn on a page so that they are grayscale, and passes every
 * content-stream operator through unchanged. For each image-drawing operator, TransformOperator
 * looks up the image stream by its ID in the page's XObject resources. It skips the image if it
 * has no /ColorSpace entry or is already /DeviceGray. Otherwise it decodes the image and lets
 * ConvertImageToGray choose a converter by colour-space type. The resulting stream replaces the
 * entry in the shared XObject dictionary. Every new stream it builds is Flate-encoded.
 */
using System;
using System.Collections.Generic;

using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Transforms
{
  /// <summary>
  /// PDF page transformation that converts all image xobjects to grayscale.
  /// </summary>
  public class PdfConvertImagesToGrayTransform : PdfPageTransform
  {
    /// <summary>
    /// Initializes a new instance of the <b>PdfConvertImagesToGrayTransform</b> class.
    /// </summary>
    public PdfConvertImagesToGrayTransform()
      : base()
    {
    }
    /// <summary>
    /// Transforms an operator.
    /// </summary>
    /// <param name="input">Operator to transform.</param>
    /// <param name="output">List of full-functioned operators.</param>
    protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
    {
      PdfDisplayImageXObjectOperator displayImageOp = input as PdfDisplayImageXObjectOperator;

      if (displayImageOp != null)
      {
        // Each null check below ends the lookup quietly, so a page without resources, XObjects or
        // a matching stream keeps its operator and its image untouched.
        PdfCosDictionary resources = this.Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;

        if (resources != null)
        {
          PdfCosDictionary xobjects = resources[PdfNames.XObject] as PdfCosDictionary;

          if (xobjects != null)
          {
            PdfCosStream imageStream = xobjects[displayImageOp.ImageID] as PdfCosStream;

            if (imageStream != null)
            {
              string colorSpace = imageStream.SelectSolution("/ColorSpace", "");

              if (colorSpace != "")
              {
                // Once an image is replaced by a /DeviceGray stream, later draws of the same ID in
                // the same resources stop here instead of converting again.
                if (colorSpace != "/DeviceGray")
                {
                  PdfVisualImage image = PdfImageDecoder.RebuildControl(imageStream);

                  PdfCosStream resourceStream = ConvertImageToGray(image);

                  xobjects[displayImageOp.ImageID] = resourceStream;
                }
              }
            }
          }
        }
      }

      // Only the resource is replaced, not the operator, so the drawing command still refers to
      // the same image ID.
      output.Add(input);
    }

    private PdfCosStream ConvertImageToGray(PdfVisualImage image)
    {
      PdfCosStream resourceStream = null;

      // Rgb and CalRgb share one converter, and Indexed changes only its palette. CalGray keeps
      // its samples, and every other space goes through the generic per-pixel conversion.
      if (image.ColorSpace.Type == PdfColorSpaceType.Rgb || image.ColorSpace.Type == PdfColorSpaceType.CalRgb)
      {
        resourceStream = ConvertRgbImageToGray(image);
      }
      else if (image.ColorSpace.Type == PdfColorSpaceType.CalGray)
      {
        // For CalGray the decoded samples are reused as they are, with only the colour space
        // relabelled /DeviceGray.
        resourceStream = new PdfCosStream(image.CosStream.DeleteDisk);
        resourceStream[PdfNames.Filter] = PdfNames.FlateDecode;
        resourceStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
        resourceStream.InternalStream = Filter.QuoteResource(image.ImageStream);
      }
      else if (image.ColorSpace.Type == PdfColorSpaceType.Indexed)
      {
        resourceStream = ConvertIndexedImageToGray(image);
      }
      else
      {
        resourceStream = ConvertGenericImageToGray(image);
      }

      return resourceStream;
    }

    private PdfCosStream ConvertRgbImageToGray(PdfVisualImage image)
    {
      PdfBlockStream resourceStream = new PdfBlockStream();

      // The three weights sum to 1.0 and 0.5 is added before truncation to round. For example,
      // (255, 0, 0) gives 54.05, which becomes 54, and (255, 255, 255) gives 255.5, which becomes
      // 255, so the result always fits a byte.
      if (image.BitsPerComponent == 8)
      {
        byte[] buffer = new byte[3];

        // The loop stops at the first incomplete triple, so any trailing one or two bytes produce
        // no pixel.
        while (image.ImageStream.Read(buffer, 0, 3) == 3)
        {
          byte value = (byte)(0.21 * buffer[0] + 0.72 * buffer[1] + 0.07 * buffer[2] + 0.5);

          resourceStream.WriteByte(value);
        }
      }
      else if (image.BitsPerComponent == 4)
      {
        // Two 4-bit RGB pixels take three bytes. The first pixel of a pair reads two bytes, and
        // the second reads one byte and reuses b from the first.
        bool hiNibble = true;

        byte b = 0;
        byte r = 0;
        byte g = 0;
        byte v = 0;

        for (int row = 0; row < image.Height; row++)
        {
          // The nibble phase restarts on each row. A row of width 3 therefore reads 2 + 1 + 2 = 5
          // bytes.
          hiNibble = true;

          for (int col = 0; col < image.Width; col++)
          {
            if (hiNibble)
            {
              byte rg = (byte)image.ImageStream.ReadByte();

              b = (byte)image.ImageStream.ReadByte();

              r = (byte)(rg | 0xf);
              g = (byte)((rg << 4) | 0xf);
              v = (byte)(b | 0xf);
            }
            else
            {
              byte ng = (byte)image.ImageStream.ReadByte();

              r = (byte)((b << 4) | 0xf);
              g = (byte)(ng | 0xf);
              v = (byte)((ng << 4) | 0xf);
            }

            byte value = (byte)(0.21 * r + 0.72 * g + 0.07 * v + 0.5);

            resourceStream.WriteByte(value);

            hiNibble = !hiNibble;
          }
        }
      }
      else
      {
        // Other bit depths are not converted, so the original image is kept.
        return image.CosStream;
      }

      // The buffer is rewound so that Flate encoding reads the gray samples from the start.
      resourceStream.Position = 0;

      // BitsPerComponent is set to 8 because both branches write one byte per pixel, even from a
      // 4-bit source.
      PdfCosStream grayStream = new PdfCosStream(image.CosStream.DeleteDisk)
      {
        [PdfNames.Filter] = PdfNames.FlateDecode,
        [PdfNames.ColorSpace] = PdfNames.DeviceGray,
        [PdfNames.BitsPerComponent] = new PdfCosNumber(8),
        InternalStream = Filter.QuoteResource(resourceStream)
      };

      return grayStream;
    }

    private PdfCosStream ConvertIndexedImageToGray(PdfVisualImage image)
    {
      (image.ColorSpace as PdfIndexedColorSpace).Init();

      // RgbColorTable is read after Init. Each palette entry is three bytes, so the gray table has
      // one entry per RGB triple.
      byte[] rgbColors = (image.ColorSpace as PdfIndexedColorSpace).RgbColorTable;
      byte[] grayColors = new byte[rgbColors.Length / 3];

      for (int i = 0; i < grayColors.Length; i++)
      {
        grayColors[i] = (byte)(0.21 * rgbColors[3 * i] + 0.72 * rgbColors[3 * i + 1] + 0.07 * rgbColors[3 * i + 2] + 0.5);
      }

      // Only the palette becomes gray, as an Indexed space over a gray base. The index samples are
      // copied unchanged, so they still address the same entries.
      PdfIndexedColorSpace colorSpace = new PdfIndexedColorSpace();

      colorSpace.BaseColorSpace = new PdfGrayColorSpace();
      colorSpace.ColorCount = grayColors.Length;
      colorSpace.ColorTable = grayColors;

      PdfCosStream grayStream = new PdfCosStream(image.CosStream.DeleteDisk)
      {
        [PdfNames.Filter] = PdfNames.FlateDecode,
        [PdfNames.ColorSpace] = colorSpace.SplitSelection,
        InternalStream = Filter.QuoteResource(image.ImageStream)
      };

      return grayStream;
    }

    private PdfCosStream ConvertGenericImageToGray(PdfVisualImage image)
    {
      PdfBlockStream resourceStream = new PdfBlockStream();

      int colorComponentCount = image.ColorSpace.ColorComponentCount;

      if (image.BitsPerComponent == 8)
      {
        double[] comps = new double[colorComponentCount];

        // Each pixel's components are scaled to 0..1 for ConvertToRgb, which writes into
        // workBuffer. The luminance weights are then applied to its first three entries.
        while (image.ImageStream.Read(workBuffer, 0, colorComponentCount) == colorComponentCount)
        {
          for (int i = 0; i < colorComponentCount; i++)
          {
            comps[i] = workBuffer[i] / 255d;
          }

          image.ColorSpace.ConvertToRgb(comps, 0, workBuffer, 0);

          byte value = (byte)(0.21 * workBuffer[0] + 0.72 * workBuffer[1] + 0.07 * workBuffer[2] + 0.5);

          resourceStream.WriteByte(value);
        }
      }
      else
      {
        // Other bit depths are not converted, so the original image is kept.
        return image.CosStream;
      }

      // As in the RGB path, the gray buffer is rewound before it is encoded into a new 8-bit
      // /DeviceGray stream.
      resourceStream.Position = 0;

      PdfCosStream grayStream = new PdfCosStream(image.CosStream.DeleteDisk)
      {
        [PdfNames.Filter] = PdfNames.FlateDecode,
        [PdfNames.ColorSpace] = PdfNames.DeviceGray,
        [PdfNames.BitsPerComponent] = new PdfCosNumber(8),
        InternalStream = Filter.QuoteResource(resourceStream)
      };

      return grayStream;
    }
  }
}
