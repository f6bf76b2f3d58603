/*
 * Streams an RGBA byte bitmap unchanged: each Read copies straight from the bitmap at the stream
 * position, limited to the bytes left before length.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class ReferenceTree : ProcessToken
	{
		internal ReferenceTree(PdfRgbaByteRenderingSurface surface)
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

			Array.Copy(((PdfRgbaByteRenderingSurface)surface).Bitmap, position, buffer, offset, count);

			position += bytesToRead;

			return bytesToRead;
		}
	}
}
