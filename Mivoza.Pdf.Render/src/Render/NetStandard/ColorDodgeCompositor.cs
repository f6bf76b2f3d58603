/*
 * Composites source pixels onto destination pixels with a colour-dodge blend and writes the
 * results back into the destination array in place. Each overload walks variableCache pixels and
 * reads one coverage byte per pixel from a mask array. It scales the source alpha by that coverage
 * and leaves a pixel untouched when the coverage or the scaled alpha is zero. The overloads differ
 * only in memory layout. The destination is packed ints with alpha in the top byte, four bytes per
 * pixel, three bytes without alpha, or one gray byte. The source is either a parallel array or one
 * packed colour reused for every pixel. All arithmetic works on 0–255 channels and approximates
 * division by 255 with (x + 0xFF) >> 8.
 */
namespace Mivoza.Pdf.Render.NetStandard;

/// <summary>
/// In every overload only the source alpha is scaled by coverage; the source colour channels enter
/// the formula unscaled, and the destination colour is not premultiplied by its alpha before
/// blending.
/// </summary>
internal class ColorDodgeCompositor : BlendCompositor
{
	public ColorDodgeCompositor()
    {
		
	}
	
	/// <summary>
	/// Packed-int variant. Source pixels come from variableLength starting at userDataID, and
	/// coverage comes from categoryDisposed starting at parentColor. Destination pixels are at
	/// lastVariable starting at valuesPosition. All three advance by one element per pixel, so each
	/// array must hold at least variableCache entries past its offset.
	/// </summary>
	internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
	{
		byte a;
		byte b;
		byte c;
		byte e;
		byte f;
		byte g;
		byte h;
		byte i;
        for (int j = 0; j < variableCache; j++)
		{
			// Zero coverage means the pixel is outside the mask, so the destination keeps its
			// value and no arithmetic is done.
			if (categoryDisposed[parentColor + j] != 0)
			{
				// Unpacks the source: f is alpha from bits 24–31, and g, h and i are the three
				// colour bytes below it, highest first.
				f = (byte)((variableLength[userDataID + j] >> 24) & 0xFF);
				g = (byte)((variableLength[userDataID + j] >> 16) & 0xFF);
				h = (byte)((variableLength[userDataID + j] >> 8) & 0xFF);
				i = (byte)(variableLength[userDataID + j] & 0xFF);
				// Full coverage (255) skips the scaling so an opaque source stays exactly 255. For
				// example, f = 255 with coverage 128 gives (32640 + 255) >> 8 = 128.
				if (categoryDisposed[parentColor + j] < 255)
				{
					f = (byte)((f * categoryDisposed[parentColor + j] + 0xFF) >> 8);
				}
				// A fully transparent source after masking would leave the destination unchanged,
				// so the pixel is skipped; this also keeps f non-zero for the division by f below.
				if (f != 0)
				{
					a = (byte)((lastVariable[valuesPosition + j] >> 24) & 0xFF);
					b = (byte)((lastVariable[valuesPosition + j] >> 16) & 0xFF);
					c = (byte)((lastVariable[valuesPosition + j] >> 8) & 0xFF);
					e = (byte)(lastVariable[valuesPosition + j] & 0xFF);
					byte n;
					byte a1;
					int n1;
                    int o1;
                    int p;
                    int q1;
                    int r1;
                    int s;
                    int t1;
                    int u1;
                    // n is the destination's transparency (255 − a) and a1 is the source's
                    // transparency (255 − f); they weight the terms where only one layer covers
                    // the pixel.
                    n = (byte)(0xFF - a);
                    a1 = (byte)(0xFF - f);
                    n1 = b * f;
                    o1 = c * f;
                    p = e * f;
                    q1 = g * a;
                    r1 = h * a;
                    s = i * a;
                    t1 = f * a;
                    u1 = f * a + 0xFF;
                    // Tests Sc·Da + Dc·Sa ≥ Sa·Da. If it holds, the channel saturates to Sa·Da
                    // plus the single-coverage terms. Otherwise it divides Dc·Sa by (255 −
                    // 256·Sc/Sa), which already yields a 0–255 value. For example, with both
                    // alphas 255, destination 100 and source 128: 32640 + 25500 < 65025, the
                    // divisor is 255 − 128 = 127, and 25500 / 127 = 200.
                    b = (byte)((q1 + n1 >= t1) ? ((t1 + g * n + b * a1 + 0xFF) >> 8) : ((n1 / (0xFF - ((g << 8) / f))) + ((g * n + b * a1 + 0xFF) >> 8)));
					c = (byte)((r1 + o1 >= t1) ? ((t1 + h * n + c * a1 + 0xFF) >> 8) : ((o1 / (0xFF - ((h << 8) / f))) + ((h * n + c * a1 + 0xFF) >> 8)));
					e = (byte)((s + p >= t1) ? ((t1 + i * n + e * a1 + 0xFF) >> 8) : ((p / (0xFF - ((i << 8) / f))) + ((i * n + e * a1 + 0xFF) >> 8)));
					// Result alpha is the union Sa + Da − Sa·Da. For example, f = 128 and a = 128
					// give 128 + 128 − ((16384 + 255) >> 8) = 256 − 64 = 192.
					a = (byte)(f + a - (u1 >> 8));
					// Repacks the channels into the same layout they were read from, with alpha in
					// the top byte.
					lastVariable[valuesPosition + j] = ((a << 24) + (b << 16) + (c << 8) + e);
				}
			}
		}
	}

	/// <summary>
	/// Solid-colour variant. variableLength is one packed colour applied to every pixel, and
	/// userDataID with offset categoryDisposed is the coverage mask.
	/// </summary>
	internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
	{
		byte a;
		byte b;
		byte c;
		byte e;
		byte f;
		byte g;
		byte h;
		byte i;
        for (int j = 0; j < variableCache; j++)
		{
			if (userDataID[categoryDisposed + j] != 0)
			{
				// The colour is unpacked again on every pixel because f is overwritten by the
				// coverage scaling below. Hoisting this out of the loop would carry one pixel's
				// reduced alpha into the next.
				f = (byte)((variableLength >> 24) & 0xFF);
				g = (byte)((variableLength >> 16) & 0xFF);
				h = (byte)((variableLength >> 8) & 0xFF);
				i = (byte)(variableLength & 0xFF);
				if (userDataID[categoryDisposed + j] < 255)
				{
					f = (byte)((f * userDataID[categoryDisposed + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					a = (byte)((lastVariable[valuesPosition + j] >> 24) & 0xFF);
					b = (byte)((lastVariable[valuesPosition + j] >> 16) & 0xFF);
					c = (byte)((lastVariable[valuesPosition + j] >> 8) & 0xFF);
					e = (byte)(lastVariable[valuesPosition + j] & 0xFF);
					byte n;
					byte a1;
					int n1;
                    int o1;
                    int p;
                    int q1;
                    int r1;
                    int s;
                    int t1;
                    int u1;
                    n = (byte)(0xFF - a);
					a1 = (byte)(0xFF - f);
					n1 = b * f;
					o1 = c * f;
					p = e * f;
					q1 = g * a;
					r1 = h * a;
					s = i * a;
					t1 = f * a;
					u1 = f * a + 0xFF;
					// The else branch is reached only when a > 0 and g < f, because a = 0 makes
					// the test 0 + b·f ≥ 0 true. With g < f, (g << 8) / f is at most 254, so the
					// divisor is at least 1.
					b = (byte)((q1 + n1 >= t1) ? ((t1 + g * n + b * a1 + 0xFF) >> 8) : ((n1 / (0xFF - ((g << 8) / f))) + ((g * n + b * a1 + 0xFF) >> 8)));
					c = (byte)((r1 + o1 >= t1) ? ((t1 + h * n + c * a1 + 0xFF) >> 8) : ((o1 / (0xFF - ((h << 8) / f))) + ((h * n + c * a1 + 0xFF) >> 8)));
					e = (byte)((s + p >= t1) ? ((t1 + i * n + e * a1 + 0xFF) >> 8) : ((p / (0xFF - ((i << 8) / f))) + ((i * n + e * a1 + 0xFF) >> 8)));
					a = (byte)(f + a - (u1 >> 8));
					lastVariable[valuesPosition + j] = ((a << 24) + (b << 16) + (c << 8) + e);
				}
			}
		}
	}

	/// <summary>
	/// Byte-array variant. Source and destination hold four bytes per pixel, three colour bytes
	/// followed by alpha, while the coverage mask holds one byte per pixel.
	/// </summary>
	internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
	{
		byte a;
		byte b;
		byte c;
		byte e;
		byte f;
		byte g;
		byte h;
		byte i;
        for (int j = 0; j < variableCache; j++)
		{
			if (categoryDisposed[parentColor + j] != 0)
			{
				// The source is indexed with stride 4 from userDataID, so variableLength must hold
				// 4·variableCache bytes past that offset.
				g = variableLength[userDataID + 4 * j];
				h = variableLength[userDataID + 4 * j + 1];
				i = variableLength[userDataID + 4 * j + 2];
				f = variableLength[userDataID + 4 * j + 3];
				if (categoryDisposed[parentColor + j] < 255)
				{
					f = (byte)((f * categoryDisposed[parentColor + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					// The destination is read in the same order as the source: colour bytes at +0,
					// +1, +2 and alpha at +3.
					b = lastVariable[valuesPosition + 4 * j];
					c = lastVariable[valuesPosition + 4 * j + 1];
					e = lastVariable[valuesPosition + 4 * j + 2];
					a = lastVariable[valuesPosition + 4 * j + 3];
					byte n;
					byte a1;
					int n1;
                    int o1;
                    int p;
                    int q1;
                    int r1;
                    int s;
                    int t1;
                    int u1;
                    n = (byte)(0xFF - a);
					a1 = (byte)(0xFF - f);
					n1 = b * f;
					o1 = c * f;
					p = e * f;
					q1 = g * a;
					r1 = h * a;
					s = i * a;
					t1 = f * a;
					u1 = f * a + 0xFF;
					// Same dodge formula as the packed variants; only the way channels are fetched
					// and stored differs.
					b = (byte)((q1 + n1 >= t1) ? ((t1 + g * n + b * a1 + 0xFF) >> 8) : ((n1 / (0xFF - ((g << 8) / f))) + ((g * n + b * a1 + 0xFF) >> 8)));
					c = (byte)((r1 + o1 >= t1) ? ((t1 + h * n + c * a1 + 0xFF) >> 8) : ((o1 / (0xFF - ((h << 8) / f))) + ((h * n + c * a1 + 0xFF) >> 8)));
					e = (byte)((s + p >= t1) ? ((t1 + i * n + e * a1 + 0xFF) >> 8) : ((p / (0xFF - ((i << 8) / f))) + ((i * n + e * a1 + 0xFF) >> 8)));
					a = (byte)(f + a - (u1 >> 8));
					// Writes back in place, so the destination buffer doubles as the output and
					// the old pixel is lost.
					lastVariable[valuesPosition + 4 * j] = b;
					lastVariable[valuesPosition + 4 * j + 1] = c;
					lastVariable[valuesPosition + 4 * j + 2] = e;
					lastVariable[valuesPosition + 4 * j + 3] = a;
				}
			}
		}
	}

	internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
	{
		byte a;
		byte b;
		byte c;
		byte e;
		byte f;
		byte g;
		byte h;
		byte i;
        for (int j = 0; j < variableCache; j++)
		{
			if (userDataID[categoryDisposed + j] != 0)
			{
				f = (byte)((variableLength >> 24) & 0xFF);
				g = (byte)((variableLength >> 16) & 0xFF);
				h = (byte)((variableLength >> 8) & 0xFF);
				i = (byte)(variableLength & 0xFF);
				if (userDataID[categoryDisposed + j] < 255)
				{
					f = (byte)((f * userDataID[categoryDisposed + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					b = lastVariable[valuesPosition + 4 * j];
					c = lastVariable[valuesPosition + 4 * j + 1];
					e = lastVariable[valuesPosition + 4 * j + 2];
					a = lastVariable[valuesPosition + 4 * j + 3];
					byte n;
					byte a1;
					int n1;
                    int o1;
                    int p;
                    int q1;
                    int r1;
                    int s;
                    int t1;
                    int u1;
                    n = (byte)(0xFF - a);
					a1 = (byte)(0xFF - f);
					n1 = b * f;
					o1 = c * f;
					p = e * f;
					q1 = g * a;
					r1 = h * a;
					s = i * a;
					t1 = f * a;
					u1 = f * a + 0xFF;
					b = (byte)((q1 + n1 >= t1) ? ((t1 + g * n + b * a1 + 0xFF) >> 8) : ((n1 / (0xFF - ((g << 8) / f))) + ((g * n + b * a1 + 0xFF) >> 8)));
					c = (byte)((r1 + o1 >= t1) ? ((t1 + h * n + c * a1 + 0xFF) >> 8) : ((o1 / (0xFF - ((h << 8) / f))) + ((h * n + c * a1 + 0xFF) >> 8)));
					e = (byte)((s + p >= t1) ? ((t1 + i * n + e * a1 + 0xFF) >> 8) : ((p / (0xFF - ((i << 8) / f))) + ((i * n + e * a1 + 0xFF) >> 8)));
					a = (byte)(f + a - (u1 >> 8));
					lastVariable[valuesPosition + 4 * j] = b;
					lastVariable[valuesPosition + 4 * j + 1] = c;
					lastVariable[valuesPosition + 4 * j + 2] = e;
					lastVariable[valuesPosition + 4 * j + 3] = a;
				}
			}
		}
	}

	/// <summary>
	/// Destination without alpha: three bytes per pixel, treated as fully opaque through the
	/// constant a = 255.
	/// </summary>
	internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
	{
		const byte a = 0xFF;

        byte b;
		byte c;
		byte e;
		byte f;
		byte g;
		byte h;
		byte i;
        for (int j = 0; j < variableCache; j++)
		{
			if (categoryDisposed[parentColor + j] != 0)
			{
				// Even though the destination has three bytes per pixel, the source still has four
				// per pixel with alpha at +3.
				g = variableLength[userDataID + 4 * j];
				h = variableLength[userDataID + 4 * j + 1];
				i = variableLength[userDataID + 4 * j + 2];
				f = variableLength[userDataID + 4 * j + 3];
				if (categoryDisposed[parentColor + j] < 255)
				{
					f = (byte)((f * categoryDisposed[parentColor + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					b = lastVariable[valuesPosition + 3 * j];
					c = lastVariable[valuesPosition + 3 * j + 1];
					e = lastVariable[valuesPosition + 3 * j + 2];
					byte n;
					byte a1;
					int n1;
                    int o1;
                    int p;
                    int q1;
                    int r1;
                    int s;
                    int t1;
                    // With a = 255, n is 0, so the g·n, h·n and i·n terms vanish and only the
                    // destination's share b·a1 remains beside Sa·Da.
                    n = (byte)(0xFF - a);
					a1 = (byte)(0xFF - f);
					n1 = b * f;
					o1 = c * f;
					p = e * f;
					q1 = g * a;
					r1 = h * a;
					s = i * a;
					t1 = f * a;
					// With a fixed at 255 the test becomes Sc·255 + Dc·Sa ≥ Sa·255. The result
					// alpha is not computed because the destination has no alpha byte to store it
					// in.
					b = (byte)((q1 + n1 >= t1) ? ((t1 + g * n + b * a1 + 0xFF) >> 8) : ((n1 / (0xFF - ((g << 8) / f))) + ((g * n + b * a1 + 0xFF) >> 8)));
					c = (byte)((r1 + o1 >= t1) ? ((t1 + h * n + c * a1 + 0xFF) >> 8) : ((o1 / (0xFF - ((h << 8) / f))) + ((h * n + c * a1 + 0xFF) >> 8)));
					e = (byte)((s + p >= t1) ? ((t1 + i * n + e * a1 + 0xFF) >> 8) : ((p / (0xFF - ((i << 8) / f))) + ((i * n + e * a1 + 0xFF) >> 8)));
					lastVariable[valuesPosition + 3 * j] = b;
					lastVariable[valuesPosition + 3 * j + 1] = c;
					lastVariable[valuesPosition + 3 * j + 2] = e;
				}
			}
		}
	}

	/// <summary>
	/// Solid-colour variant over a three-byte destination. The packed colour is unpacked per pixel
	/// for the same reason as in the RGBA solid overload.
	/// </summary>
	internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
	{
		const byte a = 0xFF;

        byte b;
		byte c;
		byte e;
		byte f;
		byte g;
		byte h;
		byte i;
        for (int j = 0; j < variableCache; j++)
		{
			if (userDataID[categoryDisposed + j] != 0)
			{
				f = (byte)((variableLength >> 24) & 0xFF);
				g = (byte)((variableLength >> 16) & 0xFF);
				h = (byte)((variableLength >> 8) & 0xFF);
				i = (byte)(variableLength & 0xFF);
				if (userDataID[categoryDisposed + j] < 255)
				{
					f = (byte)((f * userDataID[categoryDisposed + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					b = lastVariable[valuesPosition + 3 * j];
					c = lastVariable[valuesPosition + 3 * j + 1];
					e = lastVariable[valuesPosition + 3 * j + 2];
					byte n;
					byte a1;
					int n1;
                    int o1;
                    int p;
                    int q1;
                    int r1;
                    int s;
                    int t1;
                    n = (byte)(0xFF - a);
					a1 = (byte)(0xFF - f);
					n1 = b * f;
					o1 = c * f;
					p = e * f;
					q1 = g * a;
					r1 = h * a;
					s = i * a;
					t1 = f * a;
					b = (byte)((q1 + n1 >= t1) ? ((t1 + g * n + b * a1 + 0xFF) >> 8) : ((n1 / (0xFF - ((g << 8) / f))) + ((g * n + b * a1 + 0xFF) >> 8)));
					c = (byte)((r1 + o1 >= t1) ? ((t1 + h * n + c * a1 + 0xFF) >> 8) : ((o1 / (0xFF - ((h << 8) / f))) + ((h * n + c * a1 + 0xFF) >> 8)));
					e = (byte)((s + p >= t1) ? ((t1 + i * n + e * a1 + 0xFF) >> 8) : ((p / (0xFF - ((i << 8) / f))) + ((i * n + e * a1 + 0xFF) >> 8)));
					lastVariable[valuesPosition + 3 * j] = b;
					lastVariable[valuesPosition + 3 * j + 1] = c;
					lastVariable[valuesPosition + 3 * j + 2] = e;
				}
			}
		}
	}

	/// <summary>
	/// Gray variant. The destination holds one byte per pixel and is treated as opaque. The source
	/// holds two bytes per pixel.
	/// </summary>
	internal override void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
	{
		const byte a = 0xFF;

        byte b;
		byte c;
		byte e;
        for (int f = 0; f < variableCache; f++)
		{
			if (categoryDisposed[parentColor + f] != 0)
			{
				// The source byte at +0 is the gray value (e) and the byte at +1 is its alpha (c);
				// coverage scales only c.
				e = variableLength[userDataID + 2 * f];
				c = variableLength[userDataID + 2 * f + 1];
				if (categoryDisposed[parentColor + f] < 255)
				{
					c = (byte)((c * categoryDisposed[parentColor + f] + 0xFF) >> 8);
				}
				if (c != 0)
				{
					b = lastVariable[valuesPosition + f];
					byte g;
					byte h;
					int i;
                    int k;
                    int j;
                    g = (byte)(0xFF - a);
					h = (byte)(0xFF - c);
					i = b * c;
					k = e * a;
					j = c * a;
					// Single-channel form of the dodge formula. For example, destination 100,
					// source 200 and alpha 255 give 51000 + 25500 ≥ 65025, so the result is (65025
					// + 255) >> 8 = 255.
					b = (byte)((k + i >= j) ? ((j + e * g + b * h + 0xFF) >> 8) : ((i / (0xFF - ((e << 8) / c))) + ((e * g + b * h + 0xFF) >> 8)));
					lastVariable[valuesPosition + f] = b;
				}
			}
		}
	}

	/// <summary>
	/// Solid gray variant. Only the low 16 bits of variableLength are used: alpha in bits 8–15 and
	/// the gray value in bits 0–7.
	/// </summary>
	internal override void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
	{
		const byte a = 0xFF;

        byte b;
		byte c;
		byte e;
        for (int f = 0; f < variableCache; f++)
		{
			if (userDataID[categoryDisposed + f] != 0)
			{
				// Re-extracted on each pixel because c is reduced by that pixel's coverage just
				// below.
				c = (byte)((variableLength >> 8) & 0xFF);
				e = (byte)(variableLength & 0xFF);
				if (userDataID[categoryDisposed + f] < 255)
				{
					c = (byte)((c * userDataID[categoryDisposed + f] + 0xFF) >> 8);
				}
				if (c != 0)
				{
					b = lastVariable[valuesPosition + f];
					byte g;
					byte h;
					int i;
                    int k;
                    int j;
                    g = (byte)(0xFF - a);
					h = (byte)(0xFF - c);
					i = b * c;
					k = e * a;
					j = c * a;
					b = (byte)((k + i >= j) ? ((j + e * g + b * h + 0xFF) >> 8) : ((i / (0xFF - ((e << 8) / c))) + ((e * g + b * h + 0xFF) >> 8)));
					lastVariable[valuesPosition + f] = b;
				}
			}
		}
	}
}
