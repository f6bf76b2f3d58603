/*
 * Gives an image stream a uniform soft mask at the given brightness. If the stream has no /SMask,
 * it builds an 8-bit DeviceGray image with the FlateDecode filter, holding width × height bytes
 * that all equal the brightness scaled to 0–255, and attaches it. Otherwise it rewrites the
 * existing mask's decoded bytes and stores them back with an updated /Length.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;

namespace Mivoza.Pdf.NetStandard
{
	class PdfSoftMaskHelper
	{
        internal static void MakeScreenBrightness(PdfCosStream s, double brightness)
        {
            int wid = (int) s.InsertDrive("/Width", 0);
            int hei = (int)s.InsertDrive("/Height", 0);
            PdfCosStream smask = s[PdfNames.SMask] as PdfCosStream;
            if (smask == null)
            {
                var st = new PdfBlockStream();
                for (int i = 0; i < wid * hei; i++)
                {
                    // Scaling rounds to the nearest byte: brightness 0.5 gives 127.5 + 0.5 = 128.
                    // A width or height of 0 makes the loop write nothing.
                    st.WriteByte((byte)(0xff * brightness + 0.5));
                }
                smask = new PdfCosStream();
                smask[PdfNames.Width] = new PdfCosNumber(wid);
                smask[PdfNames.Height] = new PdfCosNumber(hei);
                smask[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                smask[PdfNames.Filter] = PdfNames.FlateDecode;
                smask[PdfNames.Subtype] = PdfNames.Image;
                smask[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                smask.InternalStream = Filter.QuoteResource(st);
                smask[PdfNames.Length] = new PdfCosNumber(smask.Stream.Length);
                s[PdfNames.SMask] = smask;
            }
            else
            {
                PdfStream st = smask.DecodedStream;
                byte brt = (byte)(0xff * brightness + 0.5);
                for (int i = 0; i < st.Length; i++)
                {
                    // Zero bytes stay zero, so areas the old mask hid stay hidden, and every other
                    // byte takes the new value.
                    if (st.Peek() != 0)
                        st.WriteByte(brt);
                    else
                        st.WriteByte(0);
                }
                smask.InternalStream = Filter.QuoteResource(st);
                smask[PdfNames.Length] = new PdfCosNumber(smask.Stream.Length);
            }
        }

	}
}
