/*
 * Composites source pixels onto destination pixels with a darken blend in place: each colour
 * channel takes the smaller of the two layers' alpha-weighted values. Each overload walks
 * variableCache pixels and gates each one by a coverage byte from a mask array. A pixel is skipped
 * when its coverage is zero or the source alpha becomes zero after scaling. The overloads mirror
 * the other compositor's layouts: packed ints with alpha in the top byte, four bytes per pixel,
 * three opaque bytes, or one gray byte. The source is either a parallel array or one packed colour
 * reused for every pixel. Division by 255 is approximated with (x + 0xFF) >> 8.
 */
namespace Mivoza.Pdf.Render.NetStandard;

/// <summary>
/// In the colour overloads, coverage below 255 scales all four source channels, colour as well as
/// alpha. In the gray overloads, it scales only the alpha.
/// </summary>
internal class DarkenCompositor : BlendCompositor
{
	public DarkenCompositor()
    {
		
	}
	
	/// <summary>
	/// Packed-int variant. Source pixels are at variableLength from userDataID, coverage at
	/// categoryDisposed from parentColor, and destination at lastVariable from valuesPosition, each
	/// advancing by one element per pixel.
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
			if (categoryDisposed[parentColor + j] != 0)
			{
				f = (byte)((variableLength[userDataID + j] >> 24) & 0xFF);
				g = (byte)((variableLength[userDataID + j] >> 16) & 0xFF);
				h = (byte)((variableLength[userDataID + j] >> 8) & 0xFF);
				i = (byte)(variableLength[userDataID + j] & 0xFF);
				// Each source channel is multiplied by the coverage. For example, a source colour
				// byte of 200 with coverage 128 gives (25600 + 255) >> 8 = 101. Full coverage
				// skips this so values stay exact.
				if (categoryDisposed[parentColor + j] < 255)
				{
					g = (byte)((g * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					h = (byte)((h * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					i = (byte)((i * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					f = (byte)((f * categoryDisposed[parentColor + j] + 0xFF) >> 8);
				}
				// A source with zero alpha after masking leaves the destination unchanged.
				if (f != 0)
				{
					a = (byte)((lastVariable[valuesPosition + j] >> 24) & 0xFF);
					b = (byte)((lastVariable[valuesPosition + j] >> 16) & 0xFF);
					c = (byte)((lastVariable[valuesPosition + j] >> 8) & 0xFF);
					e = (byte)(lastVariable[valuesPosition + j] & 0xFF);
					byte k;
					byte l;
					// k is the destination's transparency and l the source's; they weight the
					// parts of each layer not covered by the other.
					k = (byte)(0xFF - a);
					l = (byte)(0xFF - f);
					// Computes min(Sc·Da, Dc·Sa) + Sc·(255 − Da) + Dc·(255 − Sa). Because + binds
					// tighter than >>, the whole sum plus 0xFF is shifted, not just the last term.
					// For example, source 200 and destination 100, both opaque, give (25500 + 255)
					// >> 8 = 100.
					b = (byte)((int) System.Math.Min(g * a, b * f) + g * k + b * l + 0xFF >> 8);
					c = (byte)((int) System.Math.Min(h * a, c * f) + h * k + c * l + 0xFF >> 8);
					e = (byte)((int) System.Math.Min(i * a, e * f) + i * k + e * l + 0xFF >> 8);
					// Result alpha is Sa + Da − Sa·Da. For example, f = 255 with any a gives 255 +
					// a − a = 255, because (255·a + 255) >> 8 equals a.
					a = (byte)(f + a - (f * a + 0xFF >> 8));
					lastVariable[valuesPosition + j] = ((a << 24) + (b << 16) + (c << 8) + e);
				}
			}
		}
	}

	/// <summary>
	/// Solid-colour variant. One packed colour in variableLength is applied to each pixel, with
	/// coverage from userDataID at categoryDisposed.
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
				// The colour is unpacked again per pixel because the scaling below overwrites f,
				// g, h and i; reusing them would compound one pixel's coverage into the next.
				f = (byte)((variableLength >> 24) & 0xFF);
				g = (byte)((variableLength >> 16) & 0xFF);
				h = (byte)((variableLength >> 8) & 0xFF);
				i = (byte)(variableLength & 0xFF);
				if (userDataID[categoryDisposed + j] < 255)
				{
					g = (byte)((g * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					h = (byte)((h * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					i = (byte)((i * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					f = (byte)((f * userDataID[categoryDisposed + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					a = (byte)((lastVariable[valuesPosition + j] >> 24) & 0xFF);
					b = (byte)((lastVariable[valuesPosition + j] >> 16) & 0xFF);
					c = (byte)((lastVariable[valuesPosition + j] >> 8) & 0xFF);
					e = (byte)(lastVariable[valuesPosition + j] & 0xFF);
					byte k;
					byte l;
					k = (byte)(0xFF - a);
					l = (byte)(0xFF - f);
					b = (byte)((int) System.Math.Min(g * a, b * f) + g * k + b * l + 0xFF >> 8);
					c = (byte)((int) System.Math.Min(h * a, c * f) + h * k + c * l + 0xFF >> 8);
					e = (byte)((int) System.Math.Min(i * a, e * f) + i * k + e * l + 0xFF >> 8);
					a = (byte)(f + a - (f * a + 0xFF >> 8));
					lastVariable[valuesPosition + j] = ((a << 24) + (b << 16) + (c << 8) + e);
				}
			}
		}
	}

	/// <summary>
	/// Byte-array variant with four bytes per pixel in both source and destination (colour bytes
	/// then alpha) and one coverage byte per pixel.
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
				// Source stride is 4, so variableLength needs 4·variableCache bytes after
				// userDataID.
				g = variableLength[userDataID + 4 * j];
				h = variableLength[userDataID + 4 * j + 1];
				i = variableLength[userDataID + 4 * j + 2];
				f = variableLength[userDataID + 4 * j + 3];
				if (categoryDisposed[parentColor + j] < 255)
				{
					g = (byte)((g * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					h = (byte)((h * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					i = (byte)((i * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					f = (byte)((f * categoryDisposed[parentColor + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					b = lastVariable[valuesPosition + 4 * j];
					c = lastVariable[valuesPosition + 4 * j + 1];
					e = lastVariable[valuesPosition + 4 * j + 2];
					a = lastVariable[valuesPosition + 4 * j + 3];
					byte k;
					byte l;
					k = (byte)(0xFF - a);
					l = (byte)(0xFF - f);
					// Same darken formula as the packed variants, applied to channels fetched from
					// byte positions +0 to +2.
					b = (byte)((int) System.Math.Min(g * a, b * f) + g * k + b * l + 0xFF >> 8);
					c = (byte)((int) System.Math.Min(h * a, c * f) + h * k + c * l + 0xFF >> 8);
					e = (byte)((int) System.Math.Min(i * a, e * f) + i * k + e * l + 0xFF >> 8);
					a = (byte)(f + a - (f * a + 0xFF >> 8));
					// Stored back at the positions they were read from, overwriting the
					// destination pixel.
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
					g = (byte)((g * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					h = (byte)((h * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					i = (byte)((i * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					f = (byte)((f * userDataID[categoryDisposed + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					b = lastVariable[valuesPosition + 4 * j];
					c = lastVariable[valuesPosition + 4 * j + 1];
					e = lastVariable[valuesPosition + 4 * j + 2];
					a = lastVariable[valuesPosition + 4 * j + 3];
					byte k;
					byte l;
					k = (byte)(0xFF - a);
					l = (byte)(0xFF - f);
					b = (byte)((int) System.Math.Min(g * a, b * f) + g * k + b * l + 0xFF >> 8);
					c = (byte)((int) System.Math.Min(h * a, c * f) + h * k + c * l + 0xFF >> 8);
					e = (byte)((int) System.Math.Min(i * a, e * f) + i * k + e * l + 0xFF >> 8);
					a = (byte)(f + a - (f * a + 0xFF >> 8));
					lastVariable[valuesPosition + 4 * j] = b;
					lastVariable[valuesPosition + 4 * j + 1] = c;
					lastVariable[valuesPosition + 4 * j + 2] = e;
					lastVariable[valuesPosition + 4 * j + 3] = a;
				}
			}
		}
	}

	/// <summary>
	/// Three-byte destination without alpha, read and written with stride 3. The source is still
	/// four bytes per pixel with alpha at +3.
	/// </summary>
	internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
	{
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
				g = variableLength[userDataID + 4 * j];
				h = variableLength[userDataID + 4 * j + 1];
				i = variableLength[userDataID + 4 * j + 2];
				f = variableLength[userDataID + 4 * j + 3];
				if (categoryDisposed[parentColor + j] < 255)
				{
					g = (byte)((g * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					h = (byte)((h * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					i = (byte)((i * categoryDisposed[parentColor + j] + 0xFF) >> 8);
					f = (byte)((f * categoryDisposed[parentColor + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					b = lastVariable[valuesPosition + 3 * j];
					c = lastVariable[valuesPosition + 3 * j + 1];
					e = lastVariable[valuesPosition + 3 * j + 2];
					byte a;
					byte k;
					byte l;
					// The destination is treated as opaque, so a = 255 and k = 0. The source-only
					// term drops out, and no result alpha is written.
					a = 0xFF;
					k = (byte)(0xFF - a);
					l = (byte)(0xFF - f);
					// With a = 255 this reduces to min(Sc·255, Dc·Sa) + Dc·(255 − Sa), blending
					// the darker value over the destination by the source alpha.
					b = (byte)((int) System.Math.Min(g * a, b * f) + g * k + b * l + 0xFF >> 8);
					c = (byte)((int) System.Math.Min(h * a, c * f) + h * k + c * l + 0xFF >> 8);
					e = (byte)((int) System.Math.Min(i * a, e * f) + i * k + e * l + 0xFF >> 8);
					lastVariable[valuesPosition + 3 * j] = b;
					lastVariable[valuesPosition + 3 * j + 1] = c;
					lastVariable[valuesPosition + 3 * j + 2] = e;
				}
			}
		}
	}

	/// <summary>
	/// Solid-colour variant over a three-byte opaque destination; the colour is unpacked per pixel
	/// because coverage scaling overwrites it.
	/// </summary>
	internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
	{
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
					g = (byte)((g * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					h = (byte)((h * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					i = (byte)((i * userDataID[categoryDisposed + j] + 0xFF) >> 8);
					f = (byte)((f * userDataID[categoryDisposed + j] + 0xFF) >> 8);
				}
				if (f != 0)
				{
					b = lastVariable[valuesPosition + 3 * j];
					c = lastVariable[valuesPosition + 3 * j + 1];
					e = lastVariable[valuesPosition + 3 * j + 2];
					byte a;
					byte k;
					byte l;
					a = 0xFF;
					k = (byte)(0xFF - a);
					l = (byte)(0xFF - f);
					b = (byte)((int) System.Math.Min(g * a, b * f) + g * k + b * l + 0xFF >> 8);
					c = (byte)((int) System.Math.Min(h * a, c * f) + h * k + c * l + 0xFF >> 8);
					e = (byte)((int) System.Math.Min(i * a, e * f) + i * k + e * l + 0xFF >> 8);
					lastVariable[valuesPosition + 3 * j] = b;
					lastVariable[valuesPosition + 3 * j + 1] = c;
					lastVariable[valuesPosition + 3 * j + 2] = e;
				}
			}
		}
	}

	/// <summary>
	/// Gray variant. The destination holds one byte per pixel and is treated as opaque, and the
	/// source holds two bytes per pixel: value at +0 and alpha at +1.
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
					g = (byte)(0xFF - a);
					h = (byte)(0xFF - c);
					// Computes min(Sc·255, Dc·Sa) + Dc·(255 − Sa), since g is 0. For example,
					// source 50, destination 120 and alpha 128 give min(12750, 15360) + 120·127 +
					// 255 = 28245, and 28245 >> 8 = 110.
					b = (byte)((int) System.Math.Min(e * a, b * c) + e * g + b * h + 0xFF >> 8);
					lastVariable[valuesPosition + f] = b;
				}
			}
		}
	}

	/// <summary>
	/// Solid gray variant. Only the low 16 bits of variableLength are read: alpha in bits 8–15 and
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
				// Extracted per pixel because c is reduced by each pixel's coverage below.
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
					g = (byte)(0xFF - a);
					h = (byte)(0xFF - c);
					b = (byte)((int) System.Math.Min(e * a, b * c) + e * g + b * h + 0xFF >> 8);
					lastVariable[valuesPosition + f] = b;
				}
			}
		}
	}
}
