/*
 * Keeps pixels as four bytes each, with alpha at offset 3, and edits them in place; ChangePlugin
 * forwards to JoinSymbol, an empty hook for subclasses.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public class PdfByteRenderingSurface : PdfRenderingSurface
	{
		protected byte[] bitmap;		

		internal PdfByteRenderingSurface()
		{
			categoryDisposed = new RgbaSpanRenderer(this);
		}

		public byte[] Bitmap
		{
			get
			{
				return bitmap;
			}
		}

		public override void SetColorForOpaquePixels(int argb)
		{
			// Copies argb's red, green and blue into bytes 0-2 of every pixel whose alpha is
			// non-zero.
			byte[] color = new byte[] { (byte)((argb >> 16) & 0xFF), (byte)((argb >> 8) & 0xFF), (byte)(argb & 0xFF) };

			for (int i = 0; i < parentColor * nodePosition * 4; i += 4)
			{
				if (bitmap[i + 3] != 0)
				{
					Buffer.BlockCopy(color, 0, bitmap, i, 3);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void AdjustAlpha(byte alpha)
		{
			// (255 + a*alpha) >> 8 approximates a*alpha/255: a 255 with alpha 128 gives 128.
			for (int i = 0; i < this.bitmap.Length; i += 4)
				this.bitmap[i + 3] = (byte)((255 + (this.bitmap[i + 3] * alpha)) >> 8);
		}

		internal override void ChangePlugin()
		{
			JoinSymbol();
		}

		internal virtual void JoinSymbol()
		{
		}
	}
}
