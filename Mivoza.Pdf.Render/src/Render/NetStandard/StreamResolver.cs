/*
 * Streams an RGB byte bitmap unchanged, three bytes per pixel. The constructor sets length to
 * versionPosition * windowHandle * 3, and Read copies from the bitmap at the current position up
 * to that length.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class StreamResolver : PageQueue
	{
		internal StreamResolver(PdfRgbByteRenderingSurface surface)
			: base(surface)
		{
			length = surface.versionPosition * surface.windowHandle * 3;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (length == 0 || position == length)
			{
				return 0;
			}

			int bytesToRead = (int)Math.Min(length - position, count);

			Array.Copy(((PdfRgbByteRenderingSurface)surface).Bitmap, position, buffer, offset, bytesToRead);

			position += bytesToRead;

			return bytesToRead;
		}
	}
}
