/*
 * Applies the overlay blend to a run of count pixels, writing each result back into the
 * destination array in place. It covers three kinds of destination: packed ARGB ints, four-byte
 * colour-plus-alpha buffers, and opaque three-byte or one-byte gray buffers. Each destination kind
 * takes either a per-pixel source or one packed colour. Every method follows the same order: it
 * skips pixels whose mask byte is zero, scales source alpha by a partial mask, and skips the pixel
 * if that alpha is zero. It then picks multiply or screen per channel and stores the result. The
 * class holds no state, and all products are approximated in fixed point as (x*y+255)>>8.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Compositor for the overlay blend mode over the same buffer kinds. Whether the multiply or
	/// the screen branch applies is decided per channel from the premultiplied destination colour
	/// against the destination alpha.
	/// </summary>
	internal class OverlayCompositor : BlendCompositor
	{
		public OverlayCompositor()
		{
		}

		/// <summary>
		/// Overlay on packed ARGB ints. There is no empty-destination shortcut here: with aOut 0,
		/// p*Out and the src*dst terms are zero, so the source passes through scaled only by its
		/// own alpha.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// The caller must keep offset plus count within each array (and times four or three
			// for byte layouts); otherwise C# indexing throws IndexOutOfRangeException partway
			// through, leaving earlier pixels already blended.
			int i = 0;
			while (i < count)
			{
				// A zero mask byte leaves the destination pixel untouched, so uncovered pixels
				// cost only this test.
				if (mask[maskOffset + i] != 0)
				{
					// Alpha sits in the top byte. Right-shifting a negative int keeps the sign
					// bits, and the & 0xff strips them, so alpha 200 comes out as 200 and not as a
					// negative value.
					byte aIn = (byte)((source[sourceOffset + i] >> 24) & 0xff);
					byte c1In = (byte)((source[sourceOffset + i] >> 16) & 0xff);
					byte c2In = (byte)((source[sourceOffset + i] >> 8) & 0xff);
					byte c3In = (byte)(source[sourceOffset + i] & 0xff);
					if (mask[maskOffset + i] < 255)
					{
						// For aIn 200 and mask 128 this gives (25600+255)>>8 = 100. A mask of 255
						// can skip the step because (a*255+255)>>8 returns a unchanged for every
						// byte a.
						aIn = (byte)((aIn * mask[maskOffset + i] + 0xff) >> 8);
					}
					// A source alpha of zero after masking skips the pixel, so its stored bytes
					// stay exactly as they were.
					if (aIn != 0)
					{
						// (c*a+255)>>8 approximates c*a/255 with upward rounding. It returns c
						// exactly when a is 255 and 0 when a is 0, and it never exceeds a. For c
						// 200 and a 128 it gives 100.
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte aOut = (byte)((destination[destinationOffset + i] >> 24) & 0xff);
						byte c1Out = (byte)((destination[destinationOffset + i] >> 16) & 0xff);
						byte c2Out = (byte)((destination[destinationOffset + i] >> 8) & 0xff);
						byte c3Out = (byte)(destination[destinationOffset + i] & 0xff);
						// The destination colour is premultiplied by its own alpha in the same
						// way, so the branch test and both formulas work on one scale.
						byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
						byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
						byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
						// These complements weight each layer's colour by the part of the pixel
						// the other layer leaves uncovered.
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						// Test 2*c < aOut chooses multiply for the darker half and screen
						// otherwise. Screen, premultiplied, expands to sA*dA - 2(dA-d)(sA-s) plus
						// the uncovered terms. Signed int arithmetic keeps the subtraction from
						// wrapping before the shift.
						c1Out = (byte)((2 * p1Out < aOut ? 2 * p1In * p1Out + p1In * invAOut + p1Out * invAIn : p1In * (255 + aOut) + p1Out * (255 + aIn) - 2 * p1Out * p1In - aOut * aIn + 0xff) >> 8);
						// The largest intermediate is about 255*510*2, well inside int range. When
						// source, destination and both alphas are all 255, the screen branch gives
						// (130050+130050-130050-65025+255)>>8 = 255.
						c2Out = (byte)((2 * p2Out < aOut ? 2 * p2In * p2Out + p2In * invAOut + p2Out * invAIn : p2In * (255 + aOut) + p2Out * (255 + aIn) - 2 * p2Out * p2In - aOut * aIn + 0xff) >> 8);
						c3Out = (byte)((2 * p3Out < aOut ? 2 * p3In * p3Out + p3In * invAOut + p3Out * invAIn : p3In * (255 + aOut) + p3Out * (255 + aIn) - 2 * p3Out * p3In - aOut * aIn + 0xff) >> 8);
						// Alpha is combined only after all three channels are done, because each
						// channel test above reads the old aOut.
						aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						// aOut is the union alpha sA+dA-sA*dA; for 128 and 128 it is 128+128-64 =
						// 192. The fields are added because each is at most 255 and shifted apart.
						// An aOut of 128 or more makes the int negative, which the masked
						// extraction at the top reads back correctly.
						destination[destinationOffset + i] = (aOut << 24) + (c1Out << 16) + (c2Out << 8) + c3Out;
					}
				}
				++i;
			}
		}

		/// <summary>
		/// Solid-colour overlay on packed ints; every channel is re-extracted per pixel.
		/// </summary>
		internal override void BlendRgba(int[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			// The steps match the packed-source overload, with the one colour standing in for
			// every source pixel, so only the destination and the mask are indexed by i.
			int i = 0;
			while (i < count)
			{
				if (mask[maskOffset + i] != 0)
				{
					// The colour is unpacked again for each pixel because aIn is overwritten by
					// the mask scaling below. Each pixel must start from the colour's own alpha.
					byte aIn = (byte)((color >> 24) & 0xff);
					byte c1In = (byte)((color >> 16) & 0xff);
					byte c2In = (byte)((color >> 8) & 0xff);
					byte c3In = (byte)(color & 0xff);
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
						byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
						byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
						byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						c1Out = (byte)((2 * p1Out < aOut ? 2 * p1In * p1Out + p1In * invAOut + p1Out * invAIn : p1In * (255 + aOut) + p1Out * (255 + aIn) - 2 * p1Out * p1In - aOut * aIn + 0xff) >> 8);
						c2Out = (byte)((2 * p2Out < aOut ? 2 * p2In * p2Out + p2In * invAOut + p2Out * invAIn : p2In * (255 + aOut) + p2Out * (255 + aIn) - 2 * p2Out * p2In - aOut * aIn + 0xff) >> 8);
						c3Out = (byte)((2 * p3Out < aOut ? 2 * p3In * p3Out + p3In * invAOut + p3Out * invAIn : p3In * (255 + aOut) + p3Out * (255 + aIn) - 2 * p3Out * p3In - aOut * aIn + 0xff) >> 8);
						aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						destination[destinationOffset + i] = (aOut << 24) + (c1Out << 16) + (c2Out << 8) + c3Out;
					}
				}
				++i;
			}
		}

		/// <summary>
		/// Overlay on four-byte colour-with-alpha buffers, with the source in the same layout.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// Pixel ii occupies four bytes starting at offset + ii*4 (the ii << 2). Offsets are
			// byte offsets, while count is in pixels.
			int ii = 0;
			while (ii < count)
			{
				if (mask[maskOffset + ii] != 0)
				{
					byte c1In = source[sourceOffset + (ii << 2)];
					byte c2In = source[sourceOffset + (ii << 2) + 1];
					byte c3In = source[sourceOffset + (ii << 2) + 2];
					// Alpha is the last of the four bytes here, whereas the packed ints keep it in
					// the top byte; colour bytes come first in the same order in both arrays.
					byte aIn = source[sourceOffset + (ii << 2) + 3];
					if (mask[maskOffset + ii] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + ii] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte c1Out = destination[destinationOffset + (ii << 2)];
						byte c2Out = destination[destinationOffset + (ii << 2) + 1];
						byte c3Out = destination[destinationOffset + (ii << 2) + 2];
						byte aOut = destination[destinationOffset + (ii << 2) + 3];
						byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
						byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
						byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						c1Out = (byte)((2 * p1Out < aOut ? 2 * p1In * p1Out + p1In * invAOut + p1Out * invAIn : p1In * (255 + aOut) + p1Out * (255 + aIn) - 2 * p1Out * p1In - aOut * aIn + 0xff) >> 8);
						c2Out = (byte)((2 * p2Out < aOut ? 2 * p2In * p2Out + p2In * invAOut + p2Out * invAIn : p2In * (255 + aOut) + p2Out * (255 + aIn) - 2 * p2Out * p2In - aOut * aIn + 0xff) >> 8);
						c3Out = (byte)((2 * p3Out < aOut ? 2 * p3In * p3Out + p3In * invAOut + p3Out * invAIn : p3In * (255 + aOut) + p3Out * (255 + aIn) - 2 * p3Out * p3In - aOut * aIn + 0xff) >> 8);
						aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						// All four bytes are written back, including the union alpha computed just
						// above.
						destination[destinationOffset + (ii << 2)] = c1Out;
						destination[destinationOffset + (ii << 2) + 1] = c2Out;
						destination[destinationOffset + (ii << 2) + 2] = c3Out;
						destination[destinationOffset + (ii << 2) + 3] = aOut;
					}
				}
				ii++;
			}
		}

		/// <summary>
		/// Solid packed colour overlaid onto a four-byte colour-with-alpha buffer.
		/// </summary>
		internal override void BlendRgba(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			// The colour arrives packed as in the int overloads, with alpha in the top byte, while
			// the destination uses the four-byte layout, so the two sides are unpacked
			// differently.
			int ii = 0;
			while (ii < count)
			{
				if (mask[maskOffset + ii] != 0)
				{
					byte aIn = (byte)((color >> 24) & 0xff);
					byte c1In = (byte)((color >> 16) & 0xff);
					byte c2In = (byte)((color >> 8) & 0xff);
					byte c3In = (byte)(color & 0xff);
					if (mask[maskOffset + ii] < 255)
					{
						aIn = (byte)((aIn * mask[maskOffset + ii] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte p1In = (byte)((c1In * aIn + 0xff) >> 8);
						byte p2In = (byte)((c2In * aIn + 0xff) >> 8);
						byte p3In = (byte)((c3In * aIn + 0xff) >> 8);
						byte c1Out = destination[destinationOffset + (ii << 2)];
						byte c2Out = destination[destinationOffset + (ii << 2) + 1];
						byte c3Out = destination[destinationOffset + (ii << 2) + 2];
						byte aOut = destination[destinationOffset + (ii << 2) + 3];
						byte p1Out = (byte)((c1Out * aOut + 0xff) >> 8);
						byte p2Out = (byte)((c2Out * aOut + 0xff) >> 8);
						byte p3Out = (byte)((c3Out * aOut + 0xff) >> 8);
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						c1Out = (byte)((2 * p1Out < aOut ? 2 * p1In * p1Out + p1In * invAOut + p1Out * invAIn : p1In * (255 + aOut) + p1Out * (255 + aIn) - 2 * p1Out * p1In - aOut * aIn + 0xff) >> 8);
						c2Out = (byte)((2 * p2Out < aOut ? 2 * p2In * p2Out + p2In * invAOut + p2Out * invAIn : p2In * (255 + aOut) + p2Out * (255 + aIn) - 2 * p2Out * p2In - aOut * aIn + 0xff) >> 8);
						c3Out = (byte)((2 * p3Out < aOut ? 2 * p3In * p3Out + p3In * invAOut + p3Out * invAIn : p3In * (255 + aOut) + p3Out * (255 + aIn) - 2 * p3Out * p3In - aOut * aIn + 0xff) >> 8);
						aOut = (byte)(aIn + aOut - ((aIn * aOut + 0xff) >> 8));
						destination[destinationOffset + (ii << 2)] = c1Out;
						destination[destinationOffset + (ii << 2) + 1] = c2Out;
						destination[destinationOffset + (ii << 2) + 2] = c3Out;
						destination[destinationOffset + (ii << 2) + 3] = aOut;
					}
				}
				ii++;
			}
		}

		/// <summary>
		/// Opaque three-byte destination. As in the colour-with-alpha paths, source colour is
		/// premultiplied by its alpha; the mask then scales it together with alpha.
		/// </summary>
		internal override void BlendRgb(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// The destination has no alpha byte and is treated as fully covered. As a result,
			// invAOut below is always 0, the uncovered-source term drops out, and no alpha is
			// written back.
			const byte aOut = 0xff;

			int ii = 0;
			while (ii < count)
			{
				if (mask[maskOffset + ii] != 0)
				{
					// Source pixels step by four bytes (ii << 2) and carry alpha, while
					// destination pixels step by three (ii * 3). Each array must be sized for its
					// own stride.
					byte c1In = source[sourceOffset + (ii << 2)];
					byte c2In = source[sourceOffset + (ii << 2) + 1];
					byte c3In = source[sourceOffset + (ii << 2) + 2];
					byte aIn = source[sourceOffset + (ii << 2) + 3];
					// After this step each colour byte is at most aIn, and the mask scaling below
					// keeps that order. As a result, aIn - c1In in the screen branch never goes
					// negative.
					c1In = (byte)((c1In * aIn + 0xff) >> 8);
					c2In = (byte)((c2In * aIn + 0xff) >> 8);
					c3In = (byte)((c3In * aIn + 0xff) >> 8);
					if (mask[maskOffset + ii] < 255)
					{
						// Colour is scaled by the mask along with alpha, so partial coverage fades
						// the colour as well as the opacity.
						c1In = (byte)((c1In * mask[maskOffset + ii] + 0xff) >> 8);
						c2In = (byte)((c2In * mask[maskOffset + ii] + 0xff) >> 8);
						c3In = (byte)((c3In * mask[maskOffset + ii] + 0xff) >> 8);
						aIn = (byte)((aIn * mask[maskOffset + ii] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						// Destination bytes are used as they are, since premultiplying by 255
						// would return them unchanged. The branch test 2*c < 255 therefore sends
						// stored values up to 127 to multiply and values from 128 up to screen.
						byte c1Out = destination[destinationOffset + (ii * 3)];
						byte c2Out = destination[destinationOffset + (ii * 3) + 1];
						byte c3Out = destination[destinationOffset + (ii * 3) + 2];
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						// With aOut fixed at 255 this is sA*255, the full-coverage term of the
						// screen branch.
						int alphaProduct = aIn * aOut;
						// Example: destination 200, source 100 at alpha 255 fails 400 < 255, so
						// screen applies: 65025 - 2*55*155 = 47975, plus 255, shifted right by 8,
						// gives 188.
						c1Out = (byte)((2 * c1Out < aOut ? 2 * c1In * c1Out + c1In * invAOut + c1Out * invAIn : alphaProduct - 2 * (aOut - c1Out) * (aIn - c1In) + c1In * invAOut + c1Out * invAIn + 0xff) >> 8);
						c2Out = (byte)((2 * c2Out < aOut ? 2 * c2In * c2Out + c2In * invAOut + c2Out * invAIn : alphaProduct - 2 * (aOut - c2Out) * (aIn - c2In) + c2In * invAOut + c2Out * invAIn + 0xff) >> 8);
						c3Out = (byte)((2 * c3Out < aOut ? 2 * c3In * c3Out + c3In * invAOut + c3Out * invAIn : alphaProduct - 2 * (aOut - c3Out) * (aIn - c3In) + c3In * invAOut + c3Out * invAIn + 0xff) >> 8);
						destination[destinationOffset + (ii * 3)] = c1Out;
						destination[destinationOffset + (ii * 3) + 1] = c2Out;
						destination[destinationOffset + (ii * 3) + 2] = c3Out;
					}
				}
				ii++;
			}
		}

		/// <summary>
		/// Solid colour overlay into an opaque three-byte buffer; the colour is premultiplied by its
		/// alpha.
		/// </summary>
		internal override void BlendRgb(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			// The same fixed destination alpha as the per-pixel RGB overload; only the source side
			// differs.
			const byte aOut = 0xff;

			int ii = 0;
			while (ii < count)
			{
				if (mask[maskOffset + ii] != 0)
				{
					// The colour uses the packed order, alpha then three colour bytes from high to
					// low, and is unpacked per pixel so the mask scaling below starts fresh each
					// time.
					byte aIn = (byte)((color >> 24) & 0xff);
					byte c1In = (byte)((color >> 16) & 0xff);
					byte c2In = (byte)((color >> 8) & 0xff);
					byte c3In = (byte)(color & 0xff);
					c1In = (byte)((c1In * aIn + 0xff) >> 8);
					c2In = (byte)((c2In * aIn + 0xff) >> 8);
					c3In = (byte)((c3In * aIn + 0xff) >> 8);
					if (mask[maskOffset + ii] < 255)
					{
						c1In = (byte)((c1In * mask[maskOffset + ii] + 0xff) >> 8);
						c2In = (byte)((c2In * mask[maskOffset + ii] + 0xff) >> 8);
						c3In = (byte)((c3In * mask[maskOffset + ii] + 0xff) >> 8);
						aIn = (byte)((aIn * mask[maskOffset + ii] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte c1Out = destination[destinationOffset + (ii * 3)];
						byte c2Out = destination[destinationOffset + (ii * 3) + 1];
						byte c3Out = destination[destinationOffset + (ii * 3) + 2];
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						int alphaProduct = aIn * aOut;
						c1Out = (byte)((2 * c1Out < aOut ? 2 * c1In * c1Out + c1In * invAOut + c1Out * invAIn : alphaProduct - 2 * (aOut - c1Out) * (aIn - c1In) + c1In * invAOut + c1Out * invAIn + 0xff) >> 8);
						c2Out = (byte)((2 * c2Out < aOut ? 2 * c2In * c2Out + c2In * invAOut + c2Out * invAIn : alphaProduct - 2 * (aOut - c2Out) * (aIn - c2In) + c2In * invAOut + c2Out * invAIn + 0xff) >> 8);
						c3Out = (byte)((2 * c3Out < aOut ? 2 * c3In * c3Out + c3In * invAOut + c3Out * invAIn : alphaProduct - 2 * (aOut - c3Out) * (aIn - c3In) + c3In * invAOut + c3Out * invAIn + 0xff) >> 8);
						destination[destinationOffset + (ii * 3)] = c1Out;
						destination[destinationOffset + (ii * 3) + 1] = c2Out;
						destination[destinationOffset + (ii * 3) + 2] = c3Out;
					}
				}
				ii++;
			}
		}

		/// <summary>
		/// Opaque gray overlay; the source holds gray then alpha, and gray is premultiplied by its
		/// alpha, then scaled by the mask.
		/// </summary>
		internal override void BlendGray(byte[] destination, int destinationOffset, int count, byte[] source, int sourceOffset, byte[] mask, int maskOffset)
		{
			// One byte of gray per destination pixel, treated as opaque like the RGB paths, so no
			// alpha is stored.
			const byte aOut = 0xff;

			int ii = 0;
			while (ii < count)
			{
				if (mask[maskOffset + ii] != 0)
				{
					// Source gray pixels are two bytes at offset + ii*2, so the source offset
					// counts bytes while the destination advances one byte per pixel.
					byte grayIn = source[sourceOffset + (ii * 2)];
					byte aIn = source[sourceOffset + (ii * 2) + 1];
					grayIn = (byte)((grayIn * aIn + 0xff) >> 8);
					if (mask[maskOffset + ii] < 255)
					{
						grayIn = (byte)((grayIn * mask[maskOffset + ii] + 0xff) >> 8);
						aIn = (byte)((aIn * mask[maskOffset + ii] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte grayOut = destination[destinationOffset + ii];
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						int alphaProduct = aIn * aOut;
						// Example: destination 100 passes 200 < 255, so multiply applies. With
						// source gray 200 at alpha 255, (2*200*100+255)>>8 = 157, close to
						// 2*200*100/255.
						grayOut = (byte)((2 * grayOut < aOut ? 2 * grayIn * grayOut + grayIn * invAOut + grayOut * invAIn : alphaProduct - 2 * (aOut - grayOut) * (aIn - grayIn) + grayIn * invAOut + grayOut * invAIn + 0xff) >> 8);
						destination[destinationOffset + ii] = grayOut;
					}
				}
				ii++;
			}
		}

		/// <summary>
		/// Solid gray overlay; value in the low byte and alpha in the next byte of color.
		/// </summary>
		internal override void BlendGray(byte[] destination, int destinationOffset, int count, int color, byte[] mask, int maskOffset)
		{
			const byte aOut = 0xff;

			int ii = 0;
			while (ii < count)
			{
				if (mask[maskOffset + ii] != 0)
				{
					// Alpha comes from bits 8 to 15 and gray from the low byte; the upper 16 bits
					// of color are not read.
					byte aIn = (byte)((color >> 8) & 0xff);
					byte grayIn = (byte)(color & 0xff);
					grayIn = (byte)((grayIn * aIn + 0xff) >> 8);
					if (mask[maskOffset + ii] < 255)
					{
						grayIn = (byte)((grayIn * mask[maskOffset + ii] + 0xff) >> 8);
						aIn = (byte)((aIn * mask[maskOffset + ii] + 0xff) >> 8);
					}
					if (aIn != 0)
					{
						byte grayOut = destination[destinationOffset + ii];
						byte invAOut = (byte)(255 - aOut);
						byte invAIn = (byte)(255 - aIn);
						int alphaProduct = aIn * aOut;
						// This is the opaque RGB formula applied to the single gray channel; the
						// colour is re-read per pixel because the mask overwrites aIn and grayIn.
						grayOut = (byte)((2 * grayOut < aOut ? 2 * grayIn * grayOut + grayIn * invAOut + grayOut * invAIn : alphaProduct - 2 * (aOut - grayOut) * (aIn - grayIn) + grayIn * invAOut + grayOut * invAIn + 0xff) >> 8);
						destination[destinationOffset + ii] = grayOut;
					}
				}
				ii++;
			}
		}
	}
}
