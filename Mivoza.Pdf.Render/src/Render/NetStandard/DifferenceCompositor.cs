/*
 * Blends a source run onto a destination run in place with a per-channel difference, for packed
 * 32-bit ARGB integers and for RGBA byte buffers, taking either a per-pixel source or one repeated
 * colour. Every overload walks count pixels the same way: it skips pixels whose mask byte is zero,
 * scales the four source channels by a partial mask, and writes the blended colour and the
 * source-over alpha only when the scaled source alpha is non-zero. The channel formula matches the
 * form used for colour values premultiplied by alpha, so the mask scales colour and alpha
 * together.
 */
using System;
namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>Represents the Difference blend mode, which subtracts the darker of the colors from the lighter color. Blending with white inverts the underlying color values; blending with black produces no change.</summary>
	internal class DifferenceCompositor : BlendCompositor
	{
		/// <summary>
		/// Packed form: alpha in bits 24 to 31, then red, green and blue toward the low byte;
		/// source, destination and mask each advance by one element per pixel from their own
		/// offsets.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			byte dstAlpha;
			byte dstRed;
			byte dstGreen;
			byte dstBlue;
			byte srcAlpha;
			byte srcRed;
			byte srcGreen;
			byte srcBlue;
			for (int i = 0; i < count; i++)
			{
				// A zero mask byte leaves the destination pixel untouched and its value is never
				// read.
				if (mask[maskOffset + i] != 0)
				{
					srcAlpha = (byte)((source[sourceOffset + i] >> 24) & 255);
					srcRed = (byte)((source[sourceOffset + i] >> 16) & 255);
					srcGreen = (byte)((source[sourceOffset + i] >> 8) & 255);
					srcBlue = (byte)(source[sourceOffset + i] & 255);
					// Full coverage (255) skips the scaling; otherwise each channel becomes (x *
					// mask + 255) >> 8, so x = 200 with mask 128 gives (25600 + 255) >> 8 = 100.
					if (mask[maskOffset + i] < 255)
					{
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
					}
					// A source that ends up fully transparent leaves the destination pixel, alpha
					// included, as it was.
					if (srcAlpha != 0)
					{
						dstAlpha = (byte)((destination[destinationOffset + i] >> 24) & 255);
						dstRed = (byte)((destination[destinationOffset + i] >> 16) & 255);
						dstGreen = (byte)((destination[destinationOffset + i] >> 8) & 255);
						dstBlue = (byte)(destination[destinationOffset + i] & 255);
						// Computes s + d - 2 * min(s * dstAlpha, d * srcAlpha) / 255, rounded up.
						// For opaque s = 200, d = 100: min(51000, 25500) = 25500, (51000 + 255) >>
						// 8 = 200, and 200 + 100 - 200 = 100, the absolute difference.
						dstRed = (byte)((srcRed + dstRed) - ((((2 * Math.Min(srcRed * dstAlpha, dstRed * srcAlpha)) + 255) >> 8)));
						dstGreen = (byte)((srcGreen + dstGreen) - ((((2 * Math.Min(srcGreen * dstAlpha, dstGreen * srcAlpha)) + 255) >> 8)));
						dstBlue = (byte)((srcBlue + dstBlue) - ((((2 * Math.Min(srcBlue * dstAlpha, dstBlue * srcAlpha)) + 255) >> 8)));
						// Alpha is the union sa + da - sa * da / 255; with sa = 128 and da = 255
						// the product term is (32640 + 255) >> 8 = 128, giving 255.
						dstAlpha = (byte)((srcAlpha + dstAlpha) - (((srcAlpha * dstAlpha) + 255) >> 8));
						// Repacks in the same ARGB layout the pixel was unpacked from.
						destination[destinationOffset + i] = (dstAlpha << 24) + (dstRed << 16) + dstGreen * 256 + (int)dstBlue;
					}
				}
			}
		}

		/// <summary>
		/// Applies one packed ARGB colour to every covered pixel; it is unpacked again per pixel,
		/// since unpacking it once outside the loop would let the partial-mask scaling compound
		/// across pixels.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			byte dstAlpha;
			byte dstRed;
			byte dstGreen;
			byte dstBlue;
			byte srcAlpha;
			byte srcRed;
			byte srcGreen;
			byte srcBlue;
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					srcAlpha = (byte)((color >> 24) & 255);
					srcRed = (byte)((color >> 16) & 255);
					srcGreen = (byte)((color >> 8) & 255);
					srcBlue = (byte)(color & 255);
					if (mask[maskOffset + i] < 255)
					{
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						dstAlpha = (byte)((destination[destinationOffset + i] >> 24) & 255);
						dstRed = (byte)((destination[destinationOffset + i] >> 16) & 255);
						dstGreen = (byte)((destination[destinationOffset + i] >> 8) & 255);
						dstBlue = (byte)(destination[destinationOffset + i] & 255);
						dstRed = (byte)((srcRed + dstRed) - ((((2 * Math.Min(srcRed * dstAlpha, dstRed * srcAlpha)) + 255) >> 8)));
						dstGreen = (byte)((srcGreen + dstGreen) - ((((2 * Math.Min(srcGreen * dstAlpha, dstGreen * srcAlpha)) + 255) >> 8)));
						dstBlue = (byte)((srcBlue + dstBlue) - ((((2 * Math.Min(srcBlue * dstAlpha, dstBlue * srcAlpha)) + 255) >> 8)));
						dstAlpha = (byte)((srcAlpha + dstAlpha) - (((srcAlpha * dstAlpha) + 255) >> 8));
						destination[destinationOffset + i] = (dstAlpha << 24) + (dstRed << 16) + dstGreen * 256 + (int)dstBlue;
					}
				}
			}
		}

		/// <summary>
		/// Byte-buffer form: four bytes per pixel in red, green, blue, alpha order, so source and
		/// destination offsets are byte positions stepping by 4 per pixel while the mask steps by
		/// 1.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			byte dstAlpha;
			byte dstGreen;
			byte dstRed;
			byte dstBlue;
			byte srcAlpha;
			byte srcRed;
			byte srcGreen;
			byte srcBlue;
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					srcRed = source[sourceOffset + 4 * i];
					srcGreen = source[sourceOffset + 4 * i + 1];
					srcBlue = source[sourceOffset + 4 * i + 2];
					srcAlpha = source[sourceOffset + 4 * i + 3];
					if (mask[maskOffset + i] < 255)
					{
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						dstRed = destination[destinationOffset + 4 * i];
						dstGreen = destination[destinationOffset + 4 * i + 1];
						dstBlue = destination[destinationOffset + 4 * i + 2];
						dstAlpha = destination[destinationOffset + 4 * i + 3];
						dstRed = (byte)((srcRed + dstRed) - ((((2 * Math.Min(srcRed * dstAlpha, dstRed * srcAlpha)) + 255) >> 8)));
						dstGreen = (byte)((srcGreen + dstGreen) - ((((2 * Math.Min(srcGreen * dstAlpha, dstGreen * srcAlpha)) + 255) >> 8)));
						dstBlue = (byte)((srcBlue + dstBlue) - ((((2 * Math.Min(srcBlue * dstAlpha, dstBlue * srcAlpha)) + 255) >> 8)));
						dstAlpha = (byte)((srcAlpha + dstAlpha) - (((srcAlpha * dstAlpha) + 255) >> 8));
						destination[destinationOffset + 4 * i] = dstRed;
						destination[destinationOffset + 4 * i + 1] = dstGreen;
						destination[destinationOffset + 4 * i + 2] = dstBlue;
						destination[destinationOffset + 4 * i + 3] = dstAlpha;
					}
				}
			}
		}

		/// <summary>
		/// The colour's channels come from its ARGB bit positions but are written into the buffer's
		/// red, green, blue, alpha byte order.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			byte dstAlpha;
			byte dstGreen;
			byte dstRed;
			byte dstBlue;
			byte srcAlpha;
			byte srcRed;
			byte srcGreen;
			byte srcBlue;
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					srcAlpha = (byte)((color >> 24) & 255);
					srcRed = (byte)((color >> 16) & 255);
					srcGreen = (byte)((color >> 8) & 255);
					srcBlue = (byte)(color & 255);
					if (mask[maskOffset + i] < 255)
					{
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						dstRed = destination[destinationOffset + 4 * i];
						dstGreen = destination[destinationOffset + 4 * i + 1];
						dstBlue = destination[destinationOffset + 4 * i + 2];
						dstAlpha = destination[destinationOffset + 4 * i + 3];
						dstRed = (byte)((srcRed + dstRed) - ((((2 * Math.Min(srcRed * dstAlpha, dstRed * srcAlpha)) + 255) >> 8)));
						dstGreen = (byte)((srcGreen + dstGreen) - ((((2 * Math.Min(srcGreen * dstAlpha, dstGreen * srcAlpha)) + 255) >> 8)));
						dstBlue = (byte)((srcBlue + dstBlue) - ((((2 * Math.Min(srcBlue * dstAlpha, dstBlue * srcAlpha)) + 255) >> 8)));
						dstAlpha = (byte)((srcAlpha + dstAlpha) - (((srcAlpha * dstAlpha) + 255) >> 8));
						destination[destinationOffset + 4 * i] = dstRed;
						destination[destinationOffset + 4 * i + 1] = dstGreen;
						destination[destinationOffset + 4 * i + 2] = dstBlue;
						destination[destinationOffset + 4 * i + 3] = dstAlpha;
					}
				}
			}
		}
	}
}
