using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
  internal class DctDecodeFilter
  {
    private PdfCosDictionary imageDictionary;
    private bool isCmyk;
    private int height;
    private bool partialDecode;

    internal DctDecodeFilter(PdfCosDictionary imageDictionary)
    {
      this.imageDictionary = imageDictionary;
      if (this.imageDictionary != null)
      {
        var colorSpace = this.imageDictionary.SelectSolution("/ColorSpace", "");
        isCmyk = IsCmykColorSpace(this.imageDictionary);
        // Height falls back to -1 when the dictionary has no /Height entry; with a null dictionary
        // it stays 0 and isCmyk stays false.
        height = this.imageDictionary.InsertDrive(PdfNames.Height, -1);
      }
    }

    internal bool PartialDecode
    {
      get { return partialDecode; }
      set { partialDecode = value; }
    }

    /// <summary>
    /// Reports CMYK when /ColorSpace is the name /DeviceCMYK or /CMYK, or an /ICCBased array whose
    /// profile stream has /N equal to 4; any other form, or a missing entry, gives false.
    /// </summary>
    private bool IsCmykColorSpace(PdfCosDictionary imageDictionary)
    {
      bool result = false;
      PdfCosName colorSpace = imageDictionary[PdfNames.ColorSpace] as PdfCosName;

      if (colorSpace != null)
      {
        result = colorSpace.Value == "/DeviceCMYK" || colorSpace.Value == "/CMYK";
      }
      else
      {
        PdfCosArray array = imageDictionary[PdfNames.ColorSpace] as PdfCosArray;

        if (array != null)
        {
          // colorspace can be an array especially for CMYK images
          if (array.Length > 0)
          {
            colorSpace = array[0] as PdfCosName;

            if (colorSpace != null)
            {
              if (colorSpace.Value == "/ICCBased")
              {
                // Index 1 is read once the array has at least one element, so a one-element
                // /ICCBased array is not guarded here.
                PdfCosStream stream = array[1] as PdfCosStream;

                if (stream != null)
                {
                  result = stream.InsertDrive(PdfNames.N, 0) == 4; //number of ICC components = 4 (cmyk)
                }
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Wraps the two-stream overload, writing into a new PdfBlockStream; secondOption is not passed
    /// on by either overload.
    /// </summary>
    internal PdfStream Decode(Stream input, bool firstOption, bool secondOption)
    {
      PdfBlockStream stream = new PdfBlockStream();
      Decode(input, stream, firstOption, secondOption);
      return stream;
    }

    internal void Decode(Stream input, PdfStream output, bool firstOption, bool secondOption)
    {
      var streamSource = new JpegStreamDecoder(input);

      // The CMYK flag and height must be given to the source before DecodeTo writes the
      // output, since the source is configured first.
      bool invert = streamSource.Decode(this.isCmyk, this.height);

      streamSource.DecodeTo(output, firstOption);
    }
  }
}
