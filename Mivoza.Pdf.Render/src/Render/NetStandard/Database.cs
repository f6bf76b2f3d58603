/*
 * Streams an RGB byte bitmap as four bytes per pixel, with 0xFF as the fourth byte. Position
 * counts output bytes, so a read may begin partway through a pixel.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class Database : ProcessToken
	{
		internal Database(PdfRgbByteRenderingSurface surface)
			: base(surface)
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (length == 0 || position == length)
			{
				return 0;
			}

			int bytesToRead = (int)Math.Min(length - position, count);

			count = bytesToRead;

			// Position 10, for example, maps to source offset 6 (the third pixel) and component 2.
			int bitmapOffset = (int)(position / 4) * 3;

			PdfRgbByteRenderingSurface t = (PdfRgbByteRenderingSurface)surface;

			// Writes one output byte at a time, starting at the current component within the pixel.
			int component = (int)(position % 4);
			while (count > 0)
			{
				buffer[offset] = component == 3 ? (byte)0xFF : t.Bitmap[bitmapOffset + component];

				if (++component == 4)
				{
					component = 0;
					bitmapOffset += 3;
				}
				count--;
				offset++;
			}

			position += bytesToRead;

			return bytesToRead;
		}
	}
}
