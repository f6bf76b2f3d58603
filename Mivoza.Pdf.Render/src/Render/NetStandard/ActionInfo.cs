/*
 * Streams a bitmap of 32-bit integer pixels as bytes, four per pixel, least significant byte
 * first. Read copies at most the bytes left before length, and the pixel and byte cursors persist
 * between calls so each read resumes where the last one stopped.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class ActionInfo : ProcessToken
	{
		private byte[] componentShifts;
		private int componentIndex;
		private int pixelIndex;

		internal ActionInfo(PdfRgbaIntRenderingSurface surface)
			: base(surface)
		{
			componentIndex = pixelIndex = 0;
			componentShifts = new byte[] { 0, 8, 16, 24 };
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (length == 0 || position == length)
			{
				return 0;
			}

			int bytesToRead = (int)Math.Min(length - position, count);

			count = bytesToRead;

			PdfRgbaIntRenderingSurface t = (PdfRgbaIntRenderingSurface)surface;

			while (count > 0)
			{
				// The shifts 0, 8, 16 and 24 turn pixel 0x11223344 into the bytes 0x44, 0x33,
				// 0x22, 0x11.
				buffer[offset] = (byte)((t.Bitmap[pixelIndex] >> componentShifts[componentIndex]) & 0xFF);

				componentIndex += 1;
				if (componentIndex == 4)
				{
					componentIndex = 0;
					pixelIndex += 1;
				}

				count -= 1;
				offset += 1;
			}

			position += bytesToRead;

			return bytesToRead;
		}
	}
}
