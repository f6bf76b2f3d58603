/*
 * Implements the exclusion blend in four overloads that differ only in layout: the destination is
 * packed ARGB ints or RGBA byte quads, and the source is either a per-pixel buffer or one solid
 * ARGB colour. Each overload walks count pixels and skips any pixel whose mask byte is 0. It
 * scales the source channels and alpha by the mask byte when that byte is below 255, and skips the
 * pixel if the scaled alpha is 0. Otherwise it combines source and destination and writes the
 * result back into the destination in place. Source, colour and mask are only read, and the caller
 * must provide count pixels from every offset.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>Represents the Exclusion blend mode, which produces an effect similar to the Difference mode but lower in contrast. Blending with white inverts the underlying color values; blending with black produces no change.</summary>
	internal class ExclusionCompositor : BlendCompositor
	{
		/// <summary>
		/// Packed ARGB ints for both source and destination, indexed directly by i.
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
			// A count of 0 or less writes nothing. Each index i reads one mask byte, however many
			// bytes or ints the pixel itself takes.
			for (int i = 0; i < count; i++)
			{
				// A mask byte of 0 means no coverage, so the destination pixel keeps its value.
				if (mask[maskOffset + i] != 0)
				{
					srcAlpha = (byte)((source[sourceOffset + i] >> 24) & 255);
					srcRed = (byte)((source[sourceOffset + i] >> 16) & 255);
					srcGreen = (byte)((source[sourceOffset + i] >> 8) & 255);
					srcBlue = (byte)(source[sourceOffset + i] & 255);
					// Partial coverage scales all four source values alike. For example, red 255
					// at mask 64 gives (16320 + 255) >> 8 = 64.
					if (mask[maskOffset + i] < 255)
					{
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
					}
					// A nonzero alpha with a nonzero mask scales to at least 1, since (1 * 1 +
					// 255) >> 8 = 1. Only a source alpha of 0 reaches the skip.
					if (srcAlpha != 0)
					{
						// The & 255 is needed because >> on an int is arithmetic, so a negative
						// packed value would otherwise carry sign bits into the alpha byte.
						dstAlpha = (byte)((destination[destinationOffset + i] >> 24) & 255);
						dstRed = (byte)((destination[destinationOffset + i] >> 16) & 255);
						dstGreen = (byte)((destination[destinationOffset + i] >> 8) & 255);
						dstBlue = (byte)(destination[destinationOffset + i] & 255);
						// Complements of the two alphas weight each colour by the part of it the
						// other layer does not cover.
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						// The sum reduces to 255s + 255d - 2sd, which is s + d - 2sd / 255 scaled
						// by 255. For example, s = 200 and d = 50 gives (44005 >> 8) = 171. White
						// on white gives 255 >> 8 = 0, which is the inversion described above.
						dstRed = (byte)((((int)srcRed * (int)dstAlpha + (int)dstRed * (int)srcAlpha - 2 * (int)srcRed * (int)dstRed + (int)srcRed * (int)invDstAlpha + (int)dstRed * (int)invSrcAlpha + 255) >> 8));
						// The alpha terms cancel, because s * da + s * (255 - da) is always 255s.
						// The channel result therefore depends on s and d only, never on the
						// alphas.
						dstGreen = (byte)((((int)srcGreen * (int)dstAlpha + (int)dstGreen * (int)srcAlpha - 2 * (int)srcGreen * (int)dstGreen + (int)srcGreen * (int)invDstAlpha + (int)dstGreen * (int)invSrcAlpha + 255) >> 8));
						// Black source leaves the destination as it was. For example, s = 0 and d
						// = 100 gives (25500 + 255) >> 8 = 100. The sum 255s + 255d - 2sd lies
						// between 0 and 65025, so the byte cast never wraps.
						dstBlue = (byte)((((int)srcBlue * (int)dstAlpha + (int)dstBlue * (int)srcAlpha - 2 * (int)srcBlue * (int)dstBlue + (int)srcBlue * (int)invDstAlpha + (int)dstBlue * (int)invSrcAlpha + 255) >> 8));
						// The union alpha is computed only after the three channels, because those
						// channels must read the destination's original alpha.
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
						// Multiplying green by 256 is the same as shifting it left by 8, so the
						// int is packed back in the same ARGB order it was read in.
						destination[destinationOffset + i] = (dstAlpha << 24) + (dstRed << 16) + dstGreen * 256 + (int)dstBlue;
					}
				}
			}
		}

		/// <summary>
		/// Solid-colour ARGB variant. The colour is re-extracted for every pixel because the mask
		/// scaling overwrites the locals.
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
			// The loop is the same as in the per-pixel overload. Only where the source values come
			// from differs.
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					srcAlpha = (byte)((color >> 24) & 255);
					srcRed = (byte)((color >> 16) & 255);
					srcGreen = (byte)((color >> 8) & 255);
					srcBlue = (byte)(color & 255);
					// The mask scaling overwrites the four source locals for this pixel only. The
					// next covered pixel unpacks the colour again.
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
						// These complements feed only the channel sums. The alpha line below uses
						// the raw alphas.
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						dstRed = (byte)((((int)srcRed * (int)dstAlpha + (int)dstRed * (int)srcAlpha - 2 * (int)srcRed * (int)dstRed + (int)srcRed * (int)invDstAlpha + (int)dstRed * (int)invSrcAlpha + 255) >> 8));
						dstGreen = (byte)((((int)srcGreen * (int)dstAlpha + (int)dstGreen * (int)srcAlpha - 2 * (int)srcGreen * (int)dstGreen + (int)srcGreen * (int)invDstAlpha + (int)dstGreen * (int)invSrcAlpha + 255) >> 8));
						dstBlue = (byte)((((int)srcBlue * (int)dstAlpha + (int)dstBlue * (int)srcAlpha - 2 * (int)srcBlue * (int)dstBlue + (int)srcBlue * (int)invDstAlpha + (int)dstBlue * (int)invSrcAlpha + 255) >> 8));
						// An opaque source always gives an opaque result. For example, sa = 255
						// and da = 100 gives 355 - (25755 >> 8) = 255.
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
						// The packing matches the per-pixel int overload, so both int overloads
						// leave the destination in the same layout.
						destination[destinationOffset + i] = (dstAlpha << 24) + (dstRed << 16) + dstGreen * 256 + (int)dstBlue;
					}
				}
			}
		}

		/// <summary>
		/// RGBA byte layout, 4 bytes per pixel. Red is read from the lowest byte, unlike the
		/// packed-int form where alpha is highest.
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
					// Pixel i starts at sourceOffset + 4 * i, while its mask byte is at maskOffset
					// + i.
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
						// The destination is read only after coverage and alpha are both known to
						// be nonzero, so skipped pixels never read the buffer.
						dstRed = destination[destinationOffset + 4 * i];
						dstGreen = destination[destinationOffset + 4 * i + 1];
						dstBlue = destination[destinationOffset + 4 * i + 2];
						dstAlpha = destination[destinationOffset + 4 * i + 3];
						// The complements are kept as bytes. They stay within 0..255 because the
						// alphas are bytes.
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						dstRed = (byte)((((int)srcRed * (int)dstAlpha + (int)dstRed * (int)srcAlpha - 2 * (int)srcRed * (int)dstRed + (int)srcRed * (int)invDstAlpha + (int)dstRed * (int)invSrcAlpha + 255) >> 8));
						dstGreen = (byte)((((int)srcGreen * (int)dstAlpha + (int)dstGreen * (int)srcAlpha - 2 * (int)srcGreen * (int)dstGreen + (int)srcGreen * (int)invDstAlpha + (int)dstGreen * (int)invSrcAlpha + 255) >> 8));
						dstBlue = (byte)((((int)srcBlue * (int)dstAlpha + (int)dstBlue * (int)srcAlpha - 2 * (int)srcBlue * (int)dstBlue + (int)srcBlue * (int)invDstAlpha + (int)dstBlue * (int)invSrcAlpha + 255) >> 8));
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
						// The result goes back in the same R, G, B, A order it was read in. Alpha
						// is written last, after the colour sums that needed the old alpha.
						destination[destinationOffset + 4 * i] = dstRed;
						destination[destinationOffset + 4 * i + 1] = dstGreen;
						destination[destinationOffset + 4 * i + 2] = dstBlue;
						destination[destinationOffset + 4 * i + 3] = dstAlpha;
					}
				}
			}
		}

		/// <summary>
		/// Solid ARGB colour blended into an RGBA byte buffer.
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
					// The colour is unpacked from ARGB bit positions even though the destination
					// stores bytes as R, G, B, A. Callers must pass the colour in ARGB form.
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
					// As in the other overloads, only a colour alpha of 0 can skip a covered
					// pixel.
					if (srcAlpha != 0)
					{
						// Pixel i of the destination is at destinationOffset + 4 * i, the same
						// stride as in the byte-source overload.
						dstRed = destination[destinationOffset + 4 * i];
						dstGreen = destination[destinationOffset + 4 * i + 1];
						dstBlue = destination[destinationOffset + 4 * i + 2];
						dstAlpha = destination[destinationOffset + 4 * i + 3];
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						dstRed = (byte)((((int)srcRed * (int)dstAlpha + (int)dstRed * (int)srcAlpha - 2 * (int)srcRed * (int)dstRed + (int)srcRed * (int)invDstAlpha + (int)dstRed * (int)invSrcAlpha + 255) >> 8));
						dstGreen = (byte)((((int)srcGreen * (int)dstAlpha + (int)dstGreen * (int)srcAlpha - 2 * (int)srcGreen * (int)dstGreen + (int)srcGreen * (int)invDstAlpha + (int)dstGreen * (int)invSrcAlpha + 255) >> 8));
						dstBlue = (byte)((((int)srcBlue * (int)dstAlpha + (int)dstBlue * (int)srcAlpha - 2 * (int)srcBlue * (int)dstBlue + (int)srcBlue * (int)invDstAlpha + (int)dstBlue * (int)invSrcAlpha + 255) >> 8));
						// Union alpha, for example sa = 128 over da = 0, gives 128 - (255 >> 8) =
						// 128, so an empty destination takes the source alpha.
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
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
