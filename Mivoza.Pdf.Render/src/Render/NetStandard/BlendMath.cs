/*
 * Static integer arithmetic for compositing 0–255 color channels: weighted mixing in 1/256 steps,
 * separable blend modes, and helpers that move an RGB triple's luminosity or saturation and clip
 * it back into range. Luminosity weights are 77, 151 and 28, which sum to 256, and fixed-point
 * factors carry 16 fractional bits rounded with 0x8000.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	using System;

	internal class BlendMath
	{
		/// <summary>
		/// Maps 0–255 onto 0–256 so that 255 is a full weight for the shift-by-8 helpers: 255 gives
		/// 256, 127 stays 127, 128 gives 129.
		/// </summary>
		internal static int ToScale256(int value)
		{
			return value + (value >> 7);
		}

		internal static int Scale(int value, int weight)
		{
			return value * weight >> 8;
		}

		internal static int AddScaled(int value1, int weight1, int value2, int weight2)
		{
			return (value1 * weight1 >> 8) + (value2 * weight2 >> 8);
		}

		internal static int MixArgb(int color1, int weight1, int color2, int weight2)
		{
			// Each channel is weighted on its own and cast to byte, which keeps only the low 8
			// bits; weights summing to 256 keep every sum within 255.
			byte byte3 = (byte)((((color1 >> 24) & 0xFF) * weight1 >> 8) + (((color2 >> 24) & 0xFF) * weight2 >> 8));
			byte byte2 = (byte)((((color1 >> 16) & 0xFF) * weight1 >> 8) + (((color2 >> 16) & 0xFF) * weight2 >> 8));
			byte byte1 = (byte)((((color1 >> 8) & 0xFF) * weight1 >> 8) + (((color2 >> 8) & 0xFF) * weight2 >> 8));
			byte byte0 = (byte)(((color1 & 0xFF) * weight1 >> 8) + ((color2 & 0xFF) * weight2 >> 8));

			return (((int)byte3) << 24) + (((int)byte2) << 16) + (((int)byte1) << 8) + ((int)byte0);
		}

		internal static int MixPixel(int color1, int weight1, int color2, int weight2)
		{
			byte byte3 = (byte)((((color1 >> 24) & 0xFF) * weight1 >> 8) + (((color2 >> 24) & 0xFF) * weight2 >> 8));
			byte byte2 = (byte)((((color1 >> 16) & 0xFF) * weight1 >> 8) + (((color2 >> 16) & 0xFF) * weight2 >> 8));
			byte byte1 = (byte)((((color1 >> 8) & 0xFF) * weight1 >> 8) + (((color2 >> 8) & 0xFF) * weight2 >> 8));
			byte byte0 = (byte)(((color1 & 0xFF) * weight1 >> 8) + ((color2 & 0xFF) * weight2 >> 8));

			return (((int)byte3) << 24) + (((int)byte2) << 16) + (((int)byte1) << 8) + ((int)byte0);
		}

		internal static int Interpolate(int first, int second, int weight)
		{
			// Weight 256 returns first and 0 returns second; first 200, second 100, weight 128
			// gives (12800 + 25600) >> 8 = 150.
			return ((first - second) * weight + (second << 8)) >> 8;
		}

		internal static int Multiply(int first, int second)
		{
			// Rounds first * second / 255 using only shifts: 255 * 255 gives 255, and 128 * 128
			// gives 64.
			int t = first * second + 0x80;
			return (t + (t >> 8)) >> 8;
		}

		internal static int Screen(int first, int second)
		{
			return first + second - Multiply(first, second);
		}

		internal static int HardLight(int backdrop, int source)
		{
			int t = source << 1;

			// Sources up to 127 multiply with twice the source; brighter ones screen with 2 *
			// source - 255, so source 200 screens with 145.
			if (source <= 0x7F)
			{
				return Multiply(backdrop, t);
			}
			else
			{
				return Screen(backdrop, t - 0xFF);
			}
		}

		internal static int ColorDodge(int backdrop, int source)
		{
			// Once the source is inverted, a zero backdrop stays 0 and a backdrop at or above the
			// inverted source gives 255, which covers source 255, so the divisor is never zero.
			// Backdrop 50, source 155: (25500 + 100) / 200 = 128.
			source = 0xFF - source;

			if (backdrop == 0)
			{
				return 0;
			}
			else if (backdrop >= source)
			{
				return 0xFF;
			}

			return (backdrop * 510 + source) / (source << 1);
		}

		internal static int ColorBurn(int backdrop, int source)
		{
			// Backdrop 255 gives 255; an inverted backdrop at or above the source gives 0, which
			// includes source 0, so the division never sees zero.
			backdrop = 0xFF - backdrop;

			if (backdrop == 0)
			{
				return 0xFF;
			}
			else if (backdrop >= source)
			{
				return 0x00;
			}

			return 0xFF - ((backdrop * 510 + source) / (source << 1));
		}

		internal static int SoftLight(int backdrop, int source)
		{
			// Sources below 128 darken the backdrop by a product with its complement; brighter
			// sources pull it toward w, a cubic below 64 and sqrt(255 * backdrop) from 64 up.
			if (source < 128)
			{
				return backdrop - Multiply(Multiply(0xFF - (source << 1), backdrop), 0xFF - backdrop);
			}
			else
			{
				int w;

				if (backdrop < 64)
				{
					w = Multiply(Multiply((backdrop << 4) - 12 * 0xFF, backdrop) + 4 * 0xFF, backdrop);
				}
				else
				{
					w = (int)Math.Sqrt(0xFF * backdrop);
				}

				return backdrop + Multiply((source << 1) - 0xFF, w - backdrop);
			}
		}

		internal static void BlendColor(int backdropRed, int backdropGreen, int backdropBlue, int sourceRed, int sourceGreen, int sourceBlue, out int resultRed, out int resultGreen, out int resultBlue)
		{
			SetLuminosity(sourceRed, sourceGreen, sourceBlue, backdropRed, backdropGreen, backdropBlue, out resultRed, out resultGreen, out resultBlue);
		}

		internal static void BlendHue(int backdropRed, int backdropGreen, int backdropBlue, int sourceRed, int sourceGreen, int sourceBlue, out int resultRed, out int resultGreen, out int resultBlue)
		{
			int red, green, blue;

			SetLuminosity(sourceRed, sourceGreen, sourceBlue, backdropRed, backdropGreen, backdropBlue, out red, out green, out blue);

			SetSaturation(red, green, blue, backdropRed, backdropGreen, backdropBlue, out resultRed, out resultGreen, out resultBlue);
		}

		internal static void SetLuminosity(int red, int green, int blue, int luminosityRed, int luminosityGreen, int luminosityBlue, out int resultRed, out int resultGreen, out int resultBlue)
		{
			int w = ((luminosityRed - red) * 77 + (luminosityGreen - green) * 151 + (luminosityBlue - blue) * 28 + 0x80) >> 8;

			int w2;

			int nr = red + w;
			int ng = green + w;
			int nb = blue + w;

			// Bit 8 is set for any value in -255..-1 or 256..510, the full range reachable here,
			// so this detects a channel out of range; channels are then scaled toward intY until
			// the extreme one lands on 255 or 0.
			if (((nr | ng | nb) & 0x100) != 0)
			{
				int intY = luminosityRed * 77 + luminosityGreen * 151 + luminosityBlue * 28 + 0x80 >> 8;

				if (w > 0)
				{
					int iMax = Math.Max(nr, Math.Max(ng, nb));
					w2 = ((0xFF - intY) << 16) / (iMax - intY);
				}
				else
				{
					int iMin = Math.Min(nr, Math.Min(ng, nb));
					w2 = (intY << 16) / (intY - iMin);
				}

				nr = intY + (((nr - intY) * w2 + 0x8000) >> 16);
				ng = intY + (((ng - intY) * w2 + 0x8000) >> 16);
				nb = intY + (((nb - intY) * w2 + 0x8000) >> 16);
			}

			resultRed = nr;
			resultGreen = ng;
			resultBlue = nb;
		}

		internal static void SetSaturation(int red, int green, int blue, int saturationRed, int saturationGreen, int saturationBlue, out int resultRed, out int resultGreen, out int resultBlue)
		{
			int originalMinValue = Math.Min(red, Math.Min(green, blue));
			int originalMaxValue = Math.Max(red, Math.Max(green, blue));

			if (originalMinValue == originalMaxValue)
			{
				resultRed = green;
				resultGreen = green;
				resultBlue = green;

				return;
			}

			int targetMinValue = Math.Min(saturationRed, Math.Min(saturationGreen, saturationBlue));
			int targetMaxValue = Math.Max(saturationRed, Math.Max(saturationGreen, saturationBlue));

			// Ratio of the target's max-minus-min spread to the input's, in 16.16 fixed point,
			// applied around the input's luminosity intY.
			int w = ((targetMaxValue - targetMinValue) << 16) / (originalMaxValue - originalMinValue);
			int intY = (red * 77 + green * 151 + blue * 28 + 0x80) >> 8;

			int nr = intY + (((red - intY) * w + 0x8000) >> 16);
			int ng = intY + (((green - intY) * w + 0x8000) >> 16);
			int nb = intY + (((blue - intY) * w + 0x8000) >> 16);

			if (((nr | ng | nb) & 0x100) != 0)
			{
				int iMin = Math.Min(nr, Math.Min(ng, nb));
				int iMax = Math.Max(nr, Math.Max(ng, nb));

				int cOld, cNew;

				if (iMin < 0)
				{
					cOld = (intY << 16) / (intY - iMin);
				}
				else
				{
					cOld = 65536;
				}

				if (iMax > 0xFF)
				{
					cNew = ((0xFF - intY) << 16) / (iMax - intY);
				}
				else
				{
					cNew = 65536;
				}

				// cOld and cNew are the largest factors that keep the lowest channel at or above 0
				// and the highest at or below 255; the smaller of the two satisfies both.
				w = Math.Min(cOld, cNew);

				nr = intY + (((nr - intY) * w + 0x8000) >> 16);
				ng = intY + (((ng - intY) * w + 0x8000) >> 16);
				nb = intY + (((nb - intY) * w + 0x8000) >> 16);
			}

			resultRed = nr;
			resultGreen = ng;
			resultBlue = nb;
		}
	}
}
