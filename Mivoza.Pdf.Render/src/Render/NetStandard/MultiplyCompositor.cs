/*
 * Blends spans of pixels into a destination buffer with a multiply-style blend, with one method
 * for each pairing of destination layout and source kind. Every method walks count pixels and
 * skips a pixel whose mask byte is 0. Otherwise it scales the source alpha by the mask byte when
 * that byte is below 255, and skips the pixel if the alpha ends up 0. The source colour is
 * weighted by its alpha, then combined with the destination by summing the channel product and the
 * two alpha-weighted leftovers. Each product is divided by 256 after adding 0xff, so 0 stays 0 and
 * 255*255 stays 255. Overloads taking an int color apply one packed colour to the whole span.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Overrides the BlendCompositor span methods and declares no fields, so calls share no state
	/// between them.
	/// </summary>
	internal class MultiplyCompositor : BlendCompositor
	{
		public MultiplyCompositor()
		{
		}

		/// <summary>
		/// Source and destination hold one packed pixel per int: alpha in bits 24–31, then the
		/// three colour channels in bits 16–23, 8–15 and 0–7. Pixel i reads source[sourceOffset +
		/// i], destination[destinationOffset + i] and mask[maskOffset + i], so each array needs
		/// count elements past its offset.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			int i = 0;
			while (i < count)
			{
				// A zero mask byte leaves the destination pixel untouched without reading the
				// source.
				if (mask[maskOffset + i] != 0)
				{
					byte aIn = (byte)((source[sourceOffset + i] >> 24) & 0xff);
					byte c1In = (byte)((source[sourceOffset + i] >> 16) & 0xff);
					byte c2In = (byte)((source[sourceOffset + i] >> 8) & 0xff);
					byte c3In = (byte)(source[sourceOffset + i] & 0xff);
					if (mask[maskOffset + i] < 255)
					{
						// Example: alpha 200 under mask 128 gives (25600 + 255) >> 8 = 100.
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					// Coverage that rounds down to 0 would contribute nothing, so the pixel is
					// left as it is.
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte aOut = (byte)((destination[destinationOffset + i] >> 24) & 0xff);
						byte c1Out = (byte)((destination[destinationOffset + i] >> 16) & 0xff);
						byte c2Out = (byte)((destination[destinationOffset + i] >> 8) & 0xff);
						byte c3Out = (byte)(destination[destinationOffset + i] & 0xff);
						// With a destination alpha of 0 there is nothing to multiply against, so
						// the else branch copies the unweighted source colour and the mask-scaled
						// alpha.
						if (aOut != 0)
						{
							byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
							byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
							byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
							byte invAIn = (byte)(255 - aIn);
							byte invAOut = (byte)(255 - aOut);
							// With both alphas at 255 the inverse alphas are 0 and only the
							// product term remains; pIn 128 and pOut 200 give (25600 + 255) >> 8 =
							// 100.
							c1Out = (byte)((p1In * p1Out + p1In * invAOut + p1Out * invAIn + 0xff) >> 8);
							c2Out = (byte)((p2In * p2Out + p2In * invAOut + p2Out * invAIn + 0xff) >> 8);
							c3Out = (byte)((p3In * p3Out + p3In * invAOut + p3Out * invAIn + 0xff) >> 8);
							// Alpha union: aIn 128 and aOut 128 give 256 - ((16384 + 255) >> 8) =
							// 256 - 64 = 192.
							aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						}
						else
						{
							c1Out = c1In;
							c2Out = c2In;
							c3Out = c3In;
							aOut = aIn;
						}
						// Channels go back into the bit positions they were read from; the fields
						// do not overlap, so adding them sets the same bits as OR-ing them.
						destination[destinationOffset + i] = (aOut << 24) + (c1Out << 16) + (c2Out << 8) + c3Out;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// Same blend as the int[] source overload, but the source is one packed colour in the same
		/// layout. Its colour bytes are unpacked once before the loop, while alpha is re-read on
		/// every pixel because each mask byte rescales it.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			byte c1In = (byte)((color >> 16) & 0xff);
			byte c2In = (byte)((color >> 8) & 0xff);
			byte c3In = (byte)(color & 0xff);

			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte aIn = (byte)((color >> 24) & 0xff);
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte aOut = (byte)((destination[destinationOffset + i] >> 24) & 0xff);
						byte c1Out = (byte)((destination[destinationOffset + i] >> 16) & 0xff);
						byte c2Out = (byte)((destination[destinationOffset + i] >> 8) & 0xff);
						byte c3Out = (byte)(destination[destinationOffset + i] & 0xff);
						if (aOut != 0)
						{
							byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
							byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
							byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
							byte invAIn = (byte)(255 - aIn);
							byte invAOut = (byte)(255 - aOut);
							c1Out = (byte)((p1In * p1Out + p1In * invAOut + p1Out * invAIn + 0xff) >> 8);
							c2Out = (byte)((p2In * p2Out + p2In * invAOut + p2Out * invAIn + 0xff) >> 8);
							c3Out = (byte)((p3In * p3Out + p3In * invAOut + p3Out * invAIn + 0xff) >> 8);
							aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						}
						else
						{
							c1Out = c1In;
							c2Out = c2In;
							c3Out = c3In;
							aOut = aIn;
						}
						destination[destinationOffset + i] = (aOut << 24) + (c1Out << 16) + (c2Out << 8) + c3Out;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// Byte-array form of the RGBA blend. Both buffers hold four bytes per pixel in the order
		/// colour 1, colour 2, colour 3, alpha, so pixel i starts at offset + (i &lt;&lt; 2). The
		/// mask still advances one byte per pixel.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte c1In = source[sourceOffset + (i << 2)];
					byte c2In = source[sourceOffset + (i << 2) + 1];
					byte c3In = source[sourceOffset + (i << 2) + 2];
					byte aIn = source[sourceOffset + (i << 2) + 3];
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte c1Out = destination[destinationOffset + (i << 2)];
						byte c2Out = destination[destinationOffset + (i << 2) + 1];
						byte c3Out = destination[destinationOffset + (i << 2) + 2];
						byte aOut = destination[destinationOffset + (i << 2) + 3];
						if (aOut != 0)
						{
							byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
							byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
							byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
							byte invAIn = (byte)(255 - aIn);
							byte invAOut = (byte)(255 - aOut);
							c1Out = (byte)((p1In * p1Out + p1In * invAOut + p1Out * invAIn + 0xff) >> 8);
							c2Out = (byte)((p2In * p2Out + p2In * invAOut + p2Out * invAIn + 0xff) >> 8);
							c3Out = (byte)((p3In * p3Out + p3In * invAOut + p3Out * invAIn + 0xff) >> 8);
							aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						}
						else
						{
							c1Out = c1In;
							c2Out = c2In;
							c3Out = c3In;
							aOut = aIn;
						}
						destination[destinationOffset + (i << 2)] = c1Out;
						destination[destinationOffset + (i << 2) + 1] = c2Out;
						destination[destinationOffset + (i << 2) + 2] = c3Out;
						destination[destinationOffset + (i << 2) + 3] = aOut;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// Packed-colour variant of the byte RGBA blend. The colour is unpacked with alpha in the
		/// top byte, as in the int overloads, and the result is written back in byte order colour
		/// 1, 2, 3, alpha.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			byte c1In = (byte)((color >> 16) & 0xff);
			byte c2In = (byte)((color >> 8) & 0xff);
			byte c3In = (byte)(color & 0xff);

			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte aIn = (byte)((color >> 24) & 0xff);
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte c1Out = destination[destinationOffset + (i << 2)];
						byte c2Out = destination[destinationOffset + (i << 2) + 1];
						byte c3Out = destination[destinationOffset + (i << 2) + 2];
						byte aOut = destination[destinationOffset + (i << 2) + 3];
						if (aOut != 0)
						{
							byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
							byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
							byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
							byte invAIn = (byte)(255 - aIn);
							byte invAOut = (byte)(255 - aOut);
							c1Out = (byte)((p1In * p1Out + p1In * invAOut + p1Out * invAIn + 0xff) >> 8);
							c2Out = (byte)((p2In * p2Out + p2In * invAOut + p2Out * invAIn + 0xff) >> 8);
							c3Out = (byte)((p3In * p3Out + p3In * invAOut + p3Out * invAIn + 0xff) >> 8);
							aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						}
						else
						{
							c1Out = c1In;
							c2Out = c2In;
							c3Out = c3In;
							aOut = aIn;
						}
						destination[destinationOffset + (i << 2)] = c1Out;
						destination[destinationOffset + (i << 2) + 1] = c2Out;
						destination[destinationOffset + (i << 2) + 2] = c3Out;
						destination[destinationOffset + (i << 2) + 3] = aOut;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// The destination has three bytes per pixel and no alpha, so it is treated as opaque. aOut
		/// is fixed at 255, the destination colour serves directly as its weighted value, and
		/// invAOut is 0, which drops the pIn * invAOut term. The source stays at four bytes per
		/// pixel, so the two buffers use different strides (i &lt;&lt; 2 against i * 3).
		/// </summary>
		internal override void BlendRgb(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			const byte aOut = 0xff;

			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte c1In = source[sourceOffset + (i << 2)];
					byte c2In = source[sourceOffset + (i << 2) + 1];
					byte c3In = source[sourceOffset + (i << 2) + 2];
					byte aIn = source[sourceOffset + (i << 2) + 3];
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte c1Out = destination[destinationOffset + i * 3];
						byte c2Out = destination[destinationOffset + i * 3 + 1];
						byte c3Out = destination[destinationOffset + i * 3 + 2];
						byte p1Out = c1Out;
						byte p2Out = c2Out;
						byte p3Out = c3Out;
						byte invAIn = (byte)(255 - aIn);
						byte invAOut = (byte)(255 - aOut);
						// At aIn 255 this reduces to (pIn * pOut + 255) >> 8, a plain multiply. At
						// lower coverage, part of the destination colour survives through pOut *
						// invAIn.
						c1Out = (byte)((p1In * p1Out + p1In * invAOut + p1Out * invAIn + 0xff) >> 8);
						c2Out = (byte)((p2In * p2Out + p2In * invAOut + p2Out * invAIn + 0xff) >> 8);
						c3Out = (byte)((p3In * p3Out + p3In * invAOut + p3Out * invAIn + 0xff) >> 8);
						destination[destinationOffset + i * 3] = c1Out;
						destination[destinationOffset + i * 3 + 1] = c2Out;
						destination[destinationOffset + i * 3 + 2] = c3Out;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// Packed-colour version of the three-byte blend: alpha comes from the top byte of color,
		/// and no alpha is written because the destination has none.
		/// </summary>
		internal override void BlendRgb(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			const byte aOut = 0xff;
			byte c1In = (byte)((color >> 16) & 0xff);
			byte c2In = (byte)((color >> 8) & 0xff);
			byte c3In = (byte)(color & 0xff);

			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte aIn = (byte)((color >> 24) & 0xff);
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte c1Out = destination[destinationOffset + i * 3];
						byte c2Out = destination[destinationOffset + i * 3 + 1];
						byte c3Out = destination[destinationOffset + i * 3 + 2];
						byte p1Out = c1Out;
						byte p2Out = c2Out;
						byte p3Out = c3Out;
						byte invAIn = (byte)(255 - aIn);
						byte invAOut = (byte)(255 - aOut);
						c1Out = (byte)((p1In * p1Out + p1In * invAOut + p1Out * invAIn + 0xff) >> 8);
						c2Out = (byte)((p2In * p2Out + p2In * invAOut + p2Out * invAIn + 0xff) >> 8);
						c3Out = (byte)((p3In * p3Out + p3In * invAOut + p3Out * invAIn + 0xff) >> 8);
						destination[destinationOffset + i * 3] = c1Out;
						destination[destinationOffset + i * 3 + 1] = c2Out;
						destination[destinationOffset + i * 3 + 2] = c3Out;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// The gray destination has one byte per pixel and is treated as opaque, as in the RGB
		/// overloads. The source has two bytes per pixel, gray then alpha, so it is read at i
		/// &lt;&lt; 1, while the destination and mask advance one byte per pixel.
		/// </summary>
		internal override void BlendGray(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			const byte aOut = 0xff;

			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte grayIn = source[sourceOffset + (i << 1)];
					byte aIn = source[sourceOffset + (i << 1) + 1];
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte pIn = (byte)((grayIn * aIn + 0xff) >> 8);
						byte grayOut = destination[destinationOffset + i];
						byte pOut = grayOut;
						byte invAIn = (byte)(255 - aIn);
						byte invAOut = (byte)(255 - aOut);
						// With aOut fixed at 255, invAOut is 0, so the result is pIn * pOut plus
						// the destination gray scaled by the source's missing coverage.
						grayOut = (byte)((pIn * pOut + pIn * invAOut + pOut * invAIn + 0xff) >> 8);
						destination[destinationOffset + i] = grayOut;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// Gray comes from the lowest byte of color and alpha from bits 8–15, not from the top byte
		/// that the RGB overloads use.
		/// </summary>
		internal override void BlendGray(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			const byte aOut = 0xff;
			byte grayIn = (byte)(color & 0xff);

			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte aIn = (byte)((color >> 8) & 0xff);
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte pIn = (byte)((grayIn * aIn + 0xff) >> 8);
						byte grayOut = destination[destinationOffset + i];
						byte pOut = grayOut;
						byte invAIn = (byte)(255 - aIn);
						byte invAOut = (byte)(255 - aOut);
						grayOut = (byte)((pIn * pOut + pIn * invAOut + pOut * invAIn + 0xff) >> 8);
						destination[destinationOffset + i] = grayOut;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// The destination holds gray then alpha, two bytes per pixel. Here the destination gray
		/// enters as pOut without being weighted by its alpha, and there is no separate branch for
		/// a destination alpha of 0. For every covered pixel, both the blended gray and the alpha
		/// union are written.
		/// </summary>
		internal override void BlendGrayAlpha(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte grayIn = source[sourceOffset + (i << 1)];
					byte aIn = source[sourceOffset + (i << 1) + 1];
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte pIn = (byte)((grayIn * aIn + 0xff) >> 8);
						byte grayOut = destination[destinationOffset + i * 2];
						byte aOut = destination[destinationOffset + i * 2 + 1];
						byte pOut = grayOut;
						byte invAIn = (byte)(255 - aIn);
						byte invAOut = (byte)(255 - aOut);
						grayOut = (byte)((pIn * pOut + pIn * invAOut + pOut * invAIn + 0xff) >> 8);
						aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						destination[destinationOffset + i * 2] = grayOut;
						destination[destinationOffset + i * 2 + 1] = aOut;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// Packed-colour form of the gray-and-alpha blend. It takes gray from the low byte and
		/// alpha from bits 8–15 of color, as in the single-channel gray overload.
		/// </summary>
		internal override void BlendGrayAlpha(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			byte grayIn = (byte)(color & 0xff);

			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					byte aIn = (byte)((color >> 8) & 0xff);
					if (mask[maskOffset + i] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte pIn = (byte)((grayIn * aIn + 0xff) >> 8);
						byte grayOut = destination[destinationOffset + i * 2];
						byte aOut = destination[destinationOffset + i * 2 + 1];
						byte pOut = grayOut;
						byte invAIn = (byte)(255 - aIn);
						byte invAOut = (byte)(255 - aOut);
						grayOut = (byte)((pIn * pOut + pIn * invAOut + pOut * invAIn + 0xff) >> 8);
						aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						destination[destinationOffset + i * 2] = grayOut;
						destination[destinationOffset + i * 2 + 1] = aOut;
					}
				}
				i++;
			}
		}
	}
}
