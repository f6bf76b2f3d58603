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

		/// <summary>
		/// Expands 3-byte RGB to 4-byte RGBA with opaque alpha. Position counts output bytes, so
		/// pixel n starts at source offset n*3.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (length == 0 || position == length)
			{
				return 0;
			}

			int bytesToRead = (int)Math.Min(length - position, count);

			count = bytesToRead;

			// For example, position 8 is pixel 2, which starts at bitmap offset 6.
			int bitmapOffset = (int)(position / 4) * 3;

			PdfRgbByteRenderingSurface t = (PdfRgbByteRenderingSurface)surface;

			// Writes whole 4-byte groups, so count and offset should be multiples of 4.
			while (count > 0)
			{
				buffer[offset] = t.Bitmap[bitmapOffset];
				buffer[offset + 1] = t.Bitmap[bitmapOffset + 1];
				buffer[offset + 2] = t.Bitmap[bitmapOffset + 2];
				buffer[offset + 3] = 0xFF;

				bitmapOffset += 3;
				count -= 4;
				offset += 4;
			}

			position += bytesToRead;

			return bytesToRead;
		}
	}
}
