/*
 * Blends a source run onto a destination run in place with hard light, for packed ARGB integers,
 * RGBA byte buffers, RGB byte buffers without alpha and one-byte gray buffers, each taking a
 * per-pixel source or one repeated colour. Every overload skips pixels whose mask byte is zero,
 * scales the source colour and alpha by a partial mask, and stops for that pixel if the scaled
 * alpha is zero. Each colour channel then takes a multiply branch when twice the source value is
 * below the source alpha and a screen branch otherwise, plus terms for the parts where only one
 * layer is present. The RGB and gray forms treat the destination as opaque and store no alpha.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>Represents the Hard Light blend mode, which multiplies or screens the colors depending on the source color, as if a harsh spotlight were shone on the backdrop.</summary>
	internal class HardLightCompositor : BlendCompositor
	{
		/// <summary>
		/// Packed ARGB source and destination. In this mode the mask scales the source alpha
		/// and the colour channels alike.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// Source, destination and mask each advance by one element per pixel from their own
			// offsets.
			for (int i = 0; i < count; i++)
			{
				// A zero mask byte means no coverage, so the destination pixel is left as it is.
				if (mask[maskOffset + i] != 0)
				{
					byte srcAlpha = (byte)((source[sourceOffset + i] >> 24) & 255);
					byte srcRed = (byte)((source[sourceOffset + i] >> 16) & 255);
					byte srcGreen = (byte)((source[sourceOffset + i] >> 8) & 255);
					byte srcBlue = (byte)(source[sourceOffset + i] & 255);
					// Scaling happens only below full coverage; for mask 128 a channel of 255
					// becomes (32640 + 255) >> 8 = 128.
					if (mask[maskOffset + i] < 255)
					{
						// Alpha and colour are reduced together here. The srcAlpha != 0 test below therefore
						// reflects coverage times the source's own alpha.
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
					}
					// A fully transparent scaled source leaves the destination pixel, alpha
					// included, unchanged.
					if (srcAlpha != 0)
					{
						byte dstAlpha = (byte)((destination[destinationOffset + i] >> 24) & 255);
						byte dstRed = (byte)((destination[destinationOffset + i] >> 16) & 255);
						byte dstGreen = (byte)((destination[destinationOffset + i] >> 8) & 255);
						byte dstBlue = (byte)(destination[destinationOffset + i] & 255);
						// The alpha complements weigh the uncovered parts: source colour where the
						// destination is empty and destination colour where the source is.
						byte invDstAlpha = (byte)(255 - dstAlpha);
						byte invSrcAlpha = (byte)(255 - srcAlpha);
						// Shared by the screen branch of all three channels.
						int alphaProduct = srcAlpha * dstAlpha;
						// The test 2 * s < sa compares the source with half its own alpha. Below
						// it, 2 * s * d multiplies: opaque s = 64, d = 200 gives 25600 >> 8 = 100.
						// Otherwise sa * da - 2 * (da - d) * (sa - s) screens: opaque s = 200, d =
						// 100 gives 65025 - 17050 = 47975, plus 255, shifted to 188. Only the
						// screen branch adds 255 before the shift.
						byte red = (byte)(((2 * srcRed < srcAlpha) ? (2 * srcRed * dstRed + srcRed * invDstAlpha + dstRed * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstRed) * (srcAlpha - srcRed) + srcRed * invDstAlpha + dstRed * invSrcAlpha + 255)) >> 8);
						byte green = (byte)(((2 * srcGreen < srcAlpha) ? (2 * srcGreen * dstGreen + srcGreen * invDstAlpha + dstGreen * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstGreen) * (srcAlpha - srcGreen) + srcGreen * invDstAlpha + dstGreen * invSrcAlpha + 255)) >> 8);
						byte blue = (byte)(((2 * srcBlue < srcAlpha) ? (2 * srcBlue * dstBlue + srcBlue * invDstAlpha + dstBlue * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstBlue) * (srcAlpha - srcBlue) + srcBlue * invDstAlpha + dstBlue * invSrcAlpha + 255)) >> 8);
						// Alpha is replaced only after the channel formulas have used the old
						// destination alpha; moving this line up would feed the new alpha into
						// them.
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
						// Writes the pixel back in the ARGB layout it was read from.
						destination[destinationOffset + i] = (dstAlpha << 24) + (red << 16) + green * 256 + (int)blue;
					}
				}
			}
		}

		/// <summary>
		/// Solid ARGB colour variant. The alpha and colour are scaled by the mask.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			// The colour is unpacked again on each covered pixel, since unpacking it once outside
			// the loop would let the partial-mask scaling compound across pixels.
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					// Bits 24 to 31 of the colour hold alpha, then red, green and blue toward the
					// low byte.
					byte srcAlpha = (byte)((color >> 24) & 255);
					byte srcRed = (byte)((color >> 16) & 255);
					byte srcGreen = (byte)((color >> 8) & 255);
					byte srcBlue = (byte)(color & 255);
					if (mask[maskOffset + i] < 255)
					{
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						byte dstAlpha = (byte)((destination[destinationOffset + i] >> 24) & 255);
						byte dstRed = (byte)((destination[destinationOffset + i] >> 16) & 255);
						byte dstGreen = (byte)((destination[destinationOffset + i] >> 8) & 255);
						byte dstBlue = (byte)(destination[destinationOffset + i] & 255);
						byte invDstAlpha = (byte)(255 - dstAlpha);
						byte invSrcAlpha = (byte)(255 - srcAlpha);
						int alphaProduct = srcAlpha * dstAlpha;
						// The branch is chosen per channel, so one pixel can multiply its red
						// while screening its green.
						byte red = (byte)(((2 * srcRed < srcAlpha) ? (2 * srcRed * dstRed + srcRed * invDstAlpha + dstRed * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstRed) * (srcAlpha - srcRed) + srcRed * invDstAlpha + dstRed * invSrcAlpha + 255)) >> 8);
						byte green = (byte)(((2 * srcGreen < srcAlpha) ? (2 * srcGreen * dstGreen + srcGreen * invDstAlpha + dstGreen * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstGreen) * (srcAlpha - srcGreen) + srcGreen * invDstAlpha + dstGreen * invSrcAlpha + 255)) >> 8);
						byte blue = (byte)(((2 * srcBlue < srcAlpha) ? (2 * srcBlue * dstBlue + srcBlue * invDstAlpha + dstBlue * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstBlue) * (srcAlpha - srcBlue) + srcBlue * invDstAlpha + dstBlue * invSrcAlpha + 255)) >> 8);
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
						destination[destinationOffset + i] = (dstAlpha << 24) + (red << 16) + green * 256 + (int)blue;
					}
				}
			}
		}

		/// <summary>
		/// RGBA byte buffers at 4 bytes per pixel. The source alpha and colour are scaled by coverage.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// Byte buffers hold red, green, blue, alpha per pixel, so source and destination
			// offsets are byte positions stepping by 4 per pixel while the mask steps by 1.
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte srcRed = source[sourceOffset + 4 * i];
					byte srcGreen = source[sourceOffset + 4 * i + 1];
					byte srcBlue = source[sourceOffset + 4 * i + 2];
					byte srcAlpha = source[sourceOffset + 4 * i + 3];
					if (mask[maskOffset + i] < 255)
					{
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						// The destination is read only for pixels that pass both the mask and the
						// alpha test.
						byte dstRed = destination[destinationOffset + 4 * i];
						byte dstGreen = destination[destinationOffset + 4 * i + 1];
						byte dstBlue = destination[destinationOffset + 4 * i + 2];
						byte dstAlpha = destination[destinationOffset + 4 * i + 3];
						byte invDstAlpha = (byte)(255 - dstAlpha);
						byte invSrcAlpha = (byte)(255 - srcAlpha);
						int alphaProduct = srcAlpha * dstAlpha;
						byte red = (byte)(((2 * srcRed < srcAlpha) ? (2 * srcRed * dstRed + srcRed * invDstAlpha + dstRed * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstRed) * (srcAlpha - srcRed) + srcRed * invDstAlpha + dstRed * invSrcAlpha + 255)) >> 8);
						byte green = (byte)(((2 * srcGreen < srcAlpha) ? (2 * srcGreen * dstGreen + srcGreen * invDstAlpha + dstGreen * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstGreen) * (srcAlpha - srcGreen) + srcGreen * invDstAlpha + dstGreen * invSrcAlpha + 255)) >> 8);
						byte blue = (byte)(((2 * srcBlue < srcAlpha) ? (2 * srcBlue * dstBlue + srcBlue * invDstAlpha + dstBlue * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstBlue) * (srcAlpha - srcBlue) + srcBlue * invDstAlpha + dstBlue * invSrcAlpha + 255)) >> 8);
						// As in the packed form, alpha is overwritten only after the three channel
						// formulas have read the old value.
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
						destination[destinationOffset + 4 * i] = red;
						destination[destinationOffset + 4 * i + 1] = green;
						destination[destinationOffset + 4 * i + 2] = blue;
						destination[destinationOffset + 4 * i + 3] = dstAlpha;
					}
				}
			}
		}

		/// <summary>
		/// The colour's channels come from its ARGB bit positions but go out in the buffer's red,
		/// green, blue, alpha byte order.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte srcAlpha = (byte)((color >> 24) & 255);
					byte srcRed = (byte)((color >> 16) & 255);
					byte srcGreen = (byte)((color >> 8) & 255);
					byte srcBlue = (byte)(color & 255);
					if (mask[maskOffset + i] < 255)
					{
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						byte dstRed = destination[destinationOffset + 4 * i];
						byte dstGreen = destination[destinationOffset + 4 * i + 1];
						byte dstBlue = destination[destinationOffset + 4 * i + 2];
						byte dstAlpha = destination[destinationOffset + 4 * i + 3];
						byte invDstAlpha = (byte)(255 - dstAlpha);
						byte invSrcAlpha = (byte)(255 - srcAlpha);
						int alphaProduct = srcAlpha * dstAlpha;
						byte red = (byte)(((2 * srcRed < srcAlpha) ? (2 * srcRed * dstRed + srcRed * invDstAlpha + dstRed * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstRed) * (srcAlpha - srcRed) + srcRed * invDstAlpha + dstRed * invSrcAlpha + 255)) >> 8);
						byte green = (byte)(((2 * srcGreen < srcAlpha) ? (2 * srcGreen * dstGreen + srcGreen * invDstAlpha + dstGreen * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstGreen) * (srcAlpha - srcGreen) + srcGreen * invDstAlpha + dstGreen * invSrcAlpha + 255)) >> 8);
						byte blue = (byte)(((2 * srcBlue < srcAlpha) ? (2 * srcBlue * dstBlue + srcBlue * invDstAlpha + dstBlue * invSrcAlpha) : (alphaProduct - 2 * (dstAlpha - dstBlue) * (srcAlpha - srcBlue) + srcBlue * invDstAlpha + dstBlue * invSrcAlpha + 255)) >> 8);
						dstAlpha = (byte)((srcAlpha + dstAlpha) - ((((int)srcAlpha * (int)dstAlpha + 255) >> 8)));
						destination[destinationOffset + 4 * i] = red;
						destination[destinationOffset + 4 * i + 1] = green;
						destination[destinationOffset + 4 * i + 2] = blue;
						destination[destinationOffset + 4 * i + 3] = dstAlpha;
					}
				}
			}
		}

		/// <summary>
		/// Blends a four-byte RGBA source into a three-byte RGB destination: the source offset
		/// steps by 4 and the destination offset by 3 per pixel, and there is no destination alpha
		/// to read or write.
		/// </summary>
		internal override void BlendRgb(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// The destination is taken as fully opaque, so invDstAlpha is 0 and every source-only
			// term drops out of the formulas below.
			byte dstAlpha = 255;
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte srcRed = source[sourceOffset + 4 * i];
					byte srcGreen = source[sourceOffset + 4 * i + 1];
					byte srcBlue = source[sourceOffset + 4 * i + 2];
					byte srcAlpha = source[sourceOffset + 4 * i + 3];
					if (mask[maskOffset + i] < 255)
					{
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						// Destination bytes are read at 3 * i, not 4 * i like the source.
						byte dstRed = destination[destinationOffset + 3 * i];
						byte dstGreen = destination[destinationOffset + 3 * i + 1];
						byte dstBlue = destination[destinationOffset + 3 * i + 2];
						// Always 0 here because dstAlpha never changes.
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						int alphaProduct = (int)srcAlpha * (int)dstAlpha;
						// With dstAlpha = 255 the multiply branch reduces to 2 * s * d + d * (255
						// - sa). For s = 50, sa = 128, d = 200: 100 < 128, so 20000 + 25400 =
						// 45400, and 45400 >> 8 = 177.
						byte red = (byte)((((2 * srcRed < srcAlpha) ? (2 * srcRed * dstRed + srcRed * invDstAlpha + dstRed * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstRed) * ((int)srcAlpha - (int)srcRed) + (int)srcRed * (int)invDstAlpha + (int)dstRed * (int)invSrcAlpha + 255)) >> 8));
						byte green = (byte)((((2 * srcGreen < srcAlpha) ? (2 * srcGreen * dstGreen + srcGreen * invDstAlpha + dstGreen * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstGreen) * ((int)srcAlpha - (int)srcGreen) + (int)srcGreen * (int)invDstAlpha + (int)dstGreen * (int)invSrcAlpha + 255)) >> 8));
						byte blue = (byte)((((2 * srcBlue < srcAlpha) ? (2 * srcBlue * dstBlue + srcBlue * invDstAlpha + dstBlue * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstBlue) * ((int)srcAlpha - (int)srcBlue) + (int)srcBlue * (int)invDstAlpha + dstBlue * (int)invSrcAlpha + 255)) >> 8));
						// Only the three colour bytes are written; the result alpha is dropped
						// because the destination has no alpha byte.
						destination[destinationOffset + 3 * i] = red;
						destination[destinationOffset + 3 * i + 1] = green;
						destination[destinationOffset + 3 * i + 2] = blue;
					}
				}
			}
		}

		/// <summary>
		/// One packed ARGB colour onto a three-byte RGB destination, under the same
		/// opaque-destination rule as the per-pixel RGB overload.
		/// </summary>
		internal override void BlendRgb(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			byte dstAlpha = 255;
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte srcAlpha = (byte)((color >> 24) & 255);
					byte srcRed = (byte)((color >> 16) & 255);
					byte srcGreen = (byte)((color >> 8) & 255);
					byte srcBlue = (byte)(color & 255);
					if (mask[maskOffset + i] < 255)
					{
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcRed = (byte)((srcRed * mask[maskOffset + i] + 255) >> 8);
						srcGreen = (byte)((srcGreen * mask[maskOffset + i] + 255) >> 8);
						srcBlue = (byte)((srcBlue * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						// Three-byte destination stride, while the colour supplies its channels by
						// shift.
						byte dstRed = destination[destinationOffset + 3 * i];
						byte dstGreen = destination[destinationOffset + 3 * i + 1];
						byte dstBlue = destination[destinationOffset + 3 * i + 2];
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						int alphaProduct = (int)srcAlpha * (int)dstAlpha;
						byte red = (byte)((((2 * srcRed < srcAlpha) ? (2 * srcRed * dstRed + srcRed * invDstAlpha + dstRed * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstRed) * ((int)srcAlpha - (int)srcRed) + (int)srcRed * (int)invDstAlpha + (int)dstRed * (int)invSrcAlpha + 255)) >> 8));
						byte green = (byte)((((2 * srcGreen < srcAlpha) ? (2 * srcGreen * dstGreen + srcGreen * invDstAlpha + dstGreen * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstGreen) * ((int)srcAlpha - (int)srcGreen) + (int)srcGreen * (int)invDstAlpha + (int)dstGreen * (int)invSrcAlpha + 255)) >> 8));
						byte blue = (byte)((((2 * srcBlue < srcAlpha) ? (2 * srcBlue * dstBlue + srcBlue * invDstAlpha + dstBlue * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstBlue) * ((int)srcAlpha - (int)srcBlue) + (int)srcBlue * (int)invDstAlpha + dstBlue * (int)invSrcAlpha + 255)) >> 8));
						destination[destinationOffset + 3 * i] = red;
						destination[destinationOffset + 3 * i + 1] = green;
						destination[destinationOffset + 3 * i + 2] = blue;
					}
				}
			}
		}

		/// <summary>
		/// Gray form: the source holds gray then alpha, two bytes per pixel, and the destination
		/// holds one gray byte per pixel, so the source offset steps by 2 and the destination and
		/// mask offsets by 1.
		/// </summary>
		internal override void BlendGray(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// As in the RGB forms, the destination is opaque and its alpha is never stored.
			byte dstAlpha = 255;
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte srcGray = source[sourceOffset + 2 * i];
					byte srcAlpha = source[sourceOffset + 2 * i + 1];
					if (mask[maskOffset + i] < 255)
					{
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcGray = (byte)((srcGray * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						// The destination offset steps by one per pixel, unlike the source's two.
						byte dstGray = destination[destinationOffset + i];
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						int alphaProduct = (int)srcAlpha * (int)dstAlpha;
						// The same two-branch hard light on a single channel: for opaque s = 100,
						// d = 80, 200 < 255 selects the multiply branch, and 2 * 100 * 80 = 16000,
						// then 16000 >> 8 = 62.
						byte gray = (byte)((((2 * srcGray < srcAlpha) ? (2 * srcGray * dstGray + srcGray * invDstAlpha + dstGray * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstGray) * ((int)srcAlpha - (int)srcGray) + (int)srcGray * (int)invDstAlpha + (int)dstGray * (int)invSrcAlpha + 255)) >> 8));
						destination[destinationOffset + i] = gray;
					}
				}
			}
		}

		/// <summary>
		/// Gray sits in the low byte of color and alpha in bits 8 to 15; any higher bits are
		/// ignored.
		/// </summary>
		internal override void BlendGray(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			byte dstAlpha = 255;
			for (int i = 0; i < count; i++)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte srcAlpha = (byte)((color >> 8) & 255);
					byte srcGray = (byte)(color & 255);
					if (mask[maskOffset + i] < 255)
					{
						srcAlpha = (byte)((srcAlpha * mask[maskOffset + i] + 255) >> 8);
						srcGray = (byte)((srcGray * mask[maskOffset + i] + 255) >> 8);
					}
					if (srcAlpha != 0)
					{
						byte dstGray = destination[destinationOffset + i];
						byte invDstAlpha = (byte)(255 - (int)dstAlpha);
						byte invSrcAlpha = (byte)(255 - (int)srcAlpha);
						int alphaProduct = (int)srcAlpha * (int)dstAlpha;
						byte gray = (byte)((((2 * srcGray < srcAlpha) ? (2 * srcGray * dstGray + srcGray * invDstAlpha + dstGray * invSrcAlpha) : (alphaProduct - 2 * ((int)dstAlpha - (int)dstGray) * ((int)srcAlpha - (int)srcGray) + (int)srcGray * (int)invDstAlpha + (int)dstGray * (int)invSrcAlpha + 255)) >> 8));
						destination[destinationOffset + i] = gray;
					}
				}
			}
		}
	}
}
