/*
 * Blends a run of source pixels into a destination buffer in place, one pixel at a time, using
 * either a screen rule or a soft-light rule. Every method walks variableCache pixels and reads one
 * coverage byte per pixel: zero skips the pixel, values below 255 scale the source down, and 255
 * leaves it as it is. The overloads differ in how pixels are stored: packed ARGB ints with alpha
 * in the top byte, four bytes per pixel in R, G, B, A order, three-byte RGB, or one-byte gray.
 * They also differ in whether the source is an array of pixels or one packed color repeated for
 * every pixel. Screen works in 8-bit integer arithmetic, while soft light converts channels to
 * doubles in 0..1 and rounds them back. No state is shared between calls, and each call writes
 * only the destination pixels it blends.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Screen blending in 8-bit fixed point. Each color channel becomes roughly s + d - s*d/255,
    /// where s is the source channel premultiplied by its coverage-scaled alpha. The value d is the
    /// destination channel premultiplied by the destination alpha, or taken as it is when the
    /// destination stores no alpha.
    /// </summary>
    internal class ScreenCompositor : BlendCompositor
    {
        /// <summary>
        /// Per-pixel overload for packed ints. lastVariable from valuesPosition is the destination,
        /// variableLength from userDataID gives one source pixel per destination pixel, and
        /// categoryDisposed from parentColor holds one coverage byte per pixel. All three arrays
        /// are indexed by the same i, so each needs at least variableCache entries past its start
        /// offset.
        /// </summary>
        internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            byte a, r, g, b, A, R, G, B, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                // A coverage of zero leaves the destination pixel untouched, so an uncovered pixel
                // costs only this test.
                if (categoryDisposed[parentColor + i] != 0)
                {
                    // The >> operator on int is arithmetic, so a pixel whose alpha is 128 or more
                    // is a negative int. Masking with 255 after each shift drops the copied sign
                    // bits and leaves a value in 0..255.
                    cA = (byte)((variableLength[userDataID + i] >> 24) & 255);
                    cR = (byte)((variableLength[userDataID + i] >> 16) & 255);
                    cG = (byte)((variableLength[userDataID + i] >> 8) & 255);
                    cB = (byte)((variableLength[userDataID + i]) & 255);
                    // (x*m + 255) >> 8 approximates x*m/255 in integer math. For x = 200 and m =
                    // 128 it gives 25855 >> 8 = 100, against an exact 100.39. At m = 255 it
                    // returns x exactly, which is why full coverage can skip this step.
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        cR = (byte)((cR * categoryDisposed[parentColor + i] + 255) >> 8);
                        cG = (byte)((cG * categoryDisposed[parentColor + i] + 255) >> 8);
                        cB = (byte)((cB * categoryDisposed[parentColor + i] + 255) >> 8);
                        cA = (byte)((cA * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    // Coverage is nonzero here, and (x*m + 255) >> 8 is zero only when x*m is
                    // zero, so cA is zero only for a fully transparent source pixel. Such a pixel
                    // leaves the destination unchanged.
                    if (cA != 0)
                    {
                        // A, R and G hold the source red, green and blue premultiplied by cA. They
                        // do not hold alpha, red and green, as the names might suggest.
                        A = (byte)((cR * cA + 255) >> 8);
                        R = (byte)((cG * cA + 255) >> 8);
                        G = (byte)((cB * cA + 255) >> 8);
                        a = (byte)((lastVariable[valuesPosition + i] >> 24) & 255);
                        r = (byte)((lastVariable[valuesPosition + i] >> 16) & 255);
                        g = (byte)((lastVariable[valuesPosition + i] >> 8) & 255);
                        b = (byte)((lastVariable[valuesPosition + i]) & 255);
                        // cR, cG and cB are reused for the destination color premultiplied by its
                        // own alpha a. Their source values are no longer needed, because A, R and
                        // G now carry them.
                        cR = (byte)((r * a + 255) >> 8);
                        cG = (byte)((g * a + 255) >> 8);
                        cB = (byte)((b * a + 255) >> 8);
                        // Screen per channel is s + d - ((s*d + 255) >> 8). With s = d = 128 the
                        // product term is 16639 >> 8 = 64, so the result is 192. With s = 255 the
                        // result is 255 whatever d is, and with s = 0 it is d.
                        r = (byte)(A + cR - ((A * cR + 255) >> 8));
                        g = (byte)(R + cG - ((R * cG + 255) >> 8));
                        b = (byte)(G + cB - ((G * cB + 255) >> 8));
                        // Alpha uses the same form, which gives the union of both coverages. cA =
                        // 128 over a = 128 yields 192, and an opaque side on either input yields
                        // 255.
                        a = (byte)(cA + a - ((cA * a + 255) >> 8));
                        // Repacks the pixel with alpha in the top byte. The color bytes written
                        // are the screened premultiplied values.
                        lastVariable[valuesPosition + i] = (int)((a << 24) + (r << 16) + (g << 8) + b);
                    }
                }
            }
        }

        /// <summary>
        /// Solid-color overload: variableLength is one packed ARGB color used for every pixel, and
        /// userDataID from categoryDisposed holds the coverage bytes. The color is unpacked again
        /// on each pass because coverage scaling and the destination temporaries overwrite cR, cG,
        /// cB and cA.
        /// </summary>
        internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte a, r, g, b, A, R, G, B, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    cA = (byte)((variableLength >> 24) & 255);
                    cR = (byte)((variableLength >> 16) & 255);
                    cG = (byte)((variableLength >> 8) & 255);
                    cB = (byte)((variableLength) & 255);
                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        cR = (byte)((cR * userDataID[categoryDisposed + i] + 255) >> 8);
                        cG = (byte)((cG * userDataID[categoryDisposed + i] + 255) >> 8);
                        cB = (byte)((cB * userDataID[categoryDisposed + i] + 255) >> 8);
                        cA = (byte)((cA * userDataID[categoryDisposed + i] + 255) >> 8);
                    }
                    if (cA != 0)
                    {
                        A = (byte)((cR * cA + 255) >> 8);
                        R = (byte)((cG * cA + 255) >> 8);
                        G = (byte)((cB * cA + 255) >> 8);
                        a = (byte)((lastVariable[valuesPosition + i] >> 24) & 255);
                        r = (byte)((lastVariable[valuesPosition + i] >> 16) & 255);
                        g = (byte)((lastVariable[valuesPosition + i] >> 8) & 255);
                        b = (byte)((lastVariable[valuesPosition + i]) & 255);
                        cR = (byte)((r * a + 255) >> 8);
                        cG = (byte)((g * a + 255) >> 8);
                        cB = (byte)((b * a + 255) >> 8);
                        r = (byte)(A + cR - ((A * cR + 255) >> 8));
                        g = (byte)(R + cG - ((R * cG + 255) >> 8));
                        b = (byte)(G + cB - ((G * cB + 255) >> 8));
                        a = (byte)(cA + a - ((cA * a + 255) >> 8));
                        lastVariable[valuesPosition + i] = (int)((a << 24) + (r << 16) + (g << 8) + b);
                    }
                }
            }
        }

        /// <summary>
        /// Byte-array overload. Each pixel takes four bytes in R, G, B, A order in both
        /// lastVariable and variableLength, so pixel i starts at offset + 4*i. The coverage array
        /// still holds one byte per pixel, at parentColor + i.
        /// </summary>
        internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            byte a, r, g, b, A, R, G, B, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    // Alpha is the last byte of the four here, not the top byte as in the
                    // packed-int form.
                    cR = variableLength[userDataID + 4 * i];
                    cG = variableLength[userDataID + 4 * i + 1];
                    cB = variableLength[userDataID + 4 * i + 2];
                    cA = variableLength[userDataID + 4 * i + 3];
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        cR = (byte)((cR * categoryDisposed[parentColor + i] + 255) >> 8);
                        cG = (byte)((cG * categoryDisposed[parentColor + i] + 255) >> 8);
                        cB = (byte)((cB * categoryDisposed[parentColor + i] + 255) >> 8);
                        cA = (byte)((cA * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    if (cA != 0)
                    {
                        A = (byte)((cR * cA + 255) >> 8);
                        R = (byte)((cG * cA + 255) >> 8);
                        G = (byte)((cB * cA + 255) >> 8);
                        r = lastVariable[valuesPosition + 4 * i];
                        g = lastVariable[valuesPosition + 4 * i + 1];
                        b = lastVariable[valuesPosition + 4 * i + 2];
                        a = lastVariable[valuesPosition + 4 * i + 3];
                        // The destination color is premultiplied by its own alpha before
                        // screening, exactly as in the packed-int path.
                        cR = (byte)((r * a + 255) >> 8);
                        cG = (byte)((g * a + 255) >> 8);
                        cB = (byte)((b * a + 255) >> 8);
                        r = (byte)(A + cR - ((A * cR + 255) >> 8));
                        g = (byte)(R + cG - ((R * cG + 255) >> 8));
                        b = (byte)(G + cB - ((G * cB + 255) >> 8));
                        a = (byte)(cA + a - ((cA * a + 255) >> 8));
                        // Writes back in the same R, G, B, A order the pixel was read in.
                        lastVariable[valuesPosition + 4 * i] = r;
                        lastVariable[valuesPosition + 4 * i + 1] = g;
                        lastVariable[valuesPosition + 4 * i + 2] = b;
                        lastVariable[valuesPosition + 4 * i + 3] = a;
                    }
                }
            }
        }
        /// <summary>
        /// Solid color over a four-byte R, G, B, A destination. The color in variableLength keeps
        /// alpha in its top byte, while the destination stores alpha last.
        /// </summary>
        internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte a, r, g, b, A, R, G, B, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    cA = (byte)((variableLength >> 24) & 255);
                    cR = (byte)((variableLength >> 16) & 255);
                    cG = (byte)((variableLength >> 8) & 255);
                    cB = (byte)((variableLength) & 255);
                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        cR = (byte)((cR * userDataID[categoryDisposed + i] + 255) >> 8);
                        cG = (byte)((cG * userDataID[categoryDisposed + i] + 255) >> 8);
                        cB = (byte)((cB * userDataID[categoryDisposed + i] + 255) >> 8);
                        cA = (byte)((cA * userDataID[categoryDisposed + i] + 255) >> 8);
                    }
                    if (cA != 0)
                    {
                        A = (byte)((cR * cA + 255) >> 8);
                        R = (byte)((cG * cA + 255) >> 8);
                        G = (byte)((cB * cA + 255) >> 8);
                        r = lastVariable[valuesPosition + 4 * i];
                        g = lastVariable[valuesPosition + 4 * i + 1];
                        b = lastVariable[valuesPosition + 4 * i + 2];
                        a = lastVariable[valuesPosition + 4 * i + 3];
                        cR = (byte)((r * a + 255) >> 8);
                        cG = (byte)((g * a + 255) >> 8);
                        cB = (byte)((b * a + 255) >> 8);
                        r = (byte)(A + cR - ((A * cR + 255) >> 8));
                        g = (byte)(R + cG - ((R * cG + 255) >> 8));
                        b = (byte)(G + cB - ((G * cB + 255) >> 8));
                        a = (byte)(cA + a - ((cA * a + 255) >> 8));
                        lastVariable[valuesPosition + 4 * i] = r;
                        lastVariable[valuesPosition + 4 * i + 1] = g;
                        lastVariable[valuesPosition + 4 * i + 2] = b;
                        lastVariable[valuesPosition + 4 * i + 3] = a;
                    }
                }
            }
        }

        /// <summary>
        /// Screen onto an RGB destination with three bytes per pixel and no alpha, from a four-byte
        /// R, G, B, A source. The destination is treated as opaque, and source alpha only gates the
        /// pixel and premultiplies the source color; no alpha is written anywhere.
        /// </summary>
        internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            // With destA fixed at 255, (d*255 + 255) >> 8 equals d for every byte d. That is
            // because 255*(d+1) is 256*d + (255 - d), and that remainder is below 256. So d = 100
            // stays 100, and the destination color enters the screen step unscaled.
            byte destA = 255;
            byte a, r, g, b, dR, dG, dB, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    cR = variableLength[userDataID + 4 * i];
                    cG = variableLength[userDataID + 4 * i + 1];
                    cB = variableLength[userDataID + 4 * i + 2];
                    cA = variableLength[userDataID + 4 * i + 3];
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        cR = (byte)((cR * categoryDisposed[parentColor + i] + 255) >> 8);
                        cG = (byte)((cG * categoryDisposed[parentColor + i] + 255) >> 8);
                        cB = (byte)((cB * categoryDisposed[parentColor + i] + 255) >> 8);
                        cA = (byte)((cA * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    if (cA != 0)
                    {
                        // r, g and b hold the source color premultiplied by its coverage-scaled
                        // alpha.
                        r = (byte)((cR * cA + 255) >> 8);
                        g = (byte)((cG * cA + 255) >> 8);
                        b = (byte)((cB * cA + 255) >> 8);
                        dR = lastVariable[valuesPosition + 3 * i];
                        dG = lastVariable[valuesPosition + 3 * i + 1];
                        dB = lastVariable[valuesPosition + 3 * i + 2];
                        // a, cR and cG are reused to hold the destination red, green and blue, not
                        // an alpha or source colors.
                        a = (byte)((dR * destA + 255) >> 8);
                        cR = (byte)((dG * destA + 255) >> 8);
                        cG = (byte)((dB * destA + 255) >> 8);
                        // Same screen form as the RGBA overloads: s + d - ((s*d + 255) >> 8) for
                        // each channel.
                        dR = (byte)(r + a - ((r * a + 255) >> 8));
                        dG = (byte)(g + cR - ((g * cR + 255) >> 8));
                        dB = (byte)(b + cG - ((b * cG + 255) >> 8));
                        lastVariable[valuesPosition + 3 * i] = dR;
                        lastVariable[valuesPosition + 3 * i + 1] = dG;
                        lastVariable[valuesPosition + 3 * i + 2] = dB;
                    }
                }
            }
        }

        /// <summary>
        /// Solid packed-ARGB color screened onto a three-byte RGB destination, with coverage bytes
        /// in userDataID from categoryDisposed. The per-pixel math matches the array-source RGB
        /// overload; only the origin of the source color differs.
        /// </summary>
        internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte destA = 255;
            byte a, r, g, b, dR, dG, dB, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // The color is unpacked inside the loop because coverage scaling and the
                    // destination values overwrite these variables on each pass.
                    cA = (byte)((variableLength >> 24) & 255);
                    cR = (byte)((variableLength >> 16) & 255);
                    cG = (byte)((variableLength >> 8) & 255);
                    cB = (byte)((variableLength) & 255);
                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        cR = (byte)((cR * userDataID[categoryDisposed + i] + 255) >> 8);
                        cG = (byte)((cG * userDataID[categoryDisposed + i] + 255) >> 8);
                        cB = (byte)((cB * userDataID[categoryDisposed + i] + 255) >> 8);
                        cA = (byte)((cA * userDataID[categoryDisposed + i] + 255) >> 8);
                    }
                    if (cA != 0)
                    {
                        r = (byte)((cR * cA + 255) >> 8);
                        g = (byte)((cG * cA + 255) >> 8);
                        b = (byte)((cB * cA + 255) >> 8);
                        dR = lastVariable[valuesPosition + 3 * i];
                        dG = lastVariable[valuesPosition + 3 * i + 1];
                        dB = lastVariable[valuesPosition + 3 * i + 2];
                        a = (byte)((dR * destA + 255) >> 8);
                        cR = (byte)((dG * destA + 255) >> 8);
                        cG = (byte)((dB * destA + 255) >> 8);
                        dR = (byte)(r + a - ((r * a + 255) >> 8));
                        dG = (byte)(g + cR - ((g * cR + 255) >> 8));
                        dB = (byte)(b + cG - ((b * cG + 255) >> 8));
                        lastVariable[valuesPosition + 3 * i] = (byte)dR;
                        lastVariable[valuesPosition + 3 * i + 1] = (byte)dG;
                        lastVariable[valuesPosition + 3 * i + 2] = (byte)dB;
                    }
                }
            }
        }

        /// <summary>
        /// Screen onto a one-byte gray destination from two-byte source pixels that hold gray then
        /// alpha. The source is read at userDataID + 2*i and the destination at valuesPosition + i.
        /// </summary>
        internal override void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            byte destA = 255;
            byte a, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    // cR holds the source gray and cB its alpha, and coverage scales both.
                    cR = variableLength[userDataID + 2 * i];
                    cB = variableLength[userDataID + 2 * i + 1];
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        cR = (byte)((cR * categoryDisposed[parentColor + i] + 255) >> 8);
                        cB = (byte)((cB * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    // cB is the alpha here. Because coverage is nonzero, cB is zero only for a
                    // transparent source pixel, which leaves the destination as it is.
                    if (cB != 0)
                    {
                        // cA is the premultiplied source gray. cG is the destination gray, which
                        // passes through the destA = 255 step unchanged, as in the RGB overloads.
                        cA = (byte)((cR * cB + 255) >> 8);
                        a = lastVariable[valuesPosition + i];
                        cG = (byte)((a * destA + 255) >> 8);
                        // One-channel screen: gray 100 over destination 200 gives 300 - ((20000 +
                        // 255) >> 8) = 300 - 79 = 221.
                        a = (byte)(cA + cG - ((cA * cG + 255) >> 8));
                        lastVariable[valuesPosition + i] = a;
                    }
                }
            }
        }

        /// <summary>
        /// Solid-color gray overload. Only the low 16 bits of variableLength are read, with alpha
        /// in bits 8 to 15 and gray in bits 0 to 7.
        /// </summary>
        internal override void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte destA = 255;
            byte a, cA, cR, cG, cB;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    cB = (byte)((variableLength >> 8) & 255);
                    cR = (byte)((variableLength) & 255);
                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        cR = (byte)((cR * userDataID[categoryDisposed + i] + 255) >> 8);
                        cB = (byte)((cB * userDataID[categoryDisposed + i] + 255) >> 8);
                    }
                    if (cB != 0)
                    {
                        cA = (byte)((cR * cB + 255) >> 8);
                        a = lastVariable[valuesPosition + i];
                        cG = (byte)((a * destA + 255) >> 8);
                        a = (byte)(cA + cG - ((cA * cG + 255) >> 8));
                        lastVariable[valuesPosition + i] = a;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Soft-light blending in double precision for packed-int and four-byte R, G, B, A pixels,
    /// under the same coverage-mask convention as ScreenCompositor.
    /// </summary>
    internal class SoftLightCompositor : BlendCompositor
    {
        /// <summary>
        /// Soft light with one packed ARGB source pixel per destination pixel. Each covered pixel
        /// is converted to doubles, run through a three-case formula per color channel, then
        /// rounded back to bytes and repacked. Alpha is combined in integer math, as in the screen
        /// compositor.
        /// </summary>
        internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            byte dA, dR, dG, dB, sA, sR, sG, sB;
            double sComp, dComp, fsComp, myA, novA;
            double tmpR, tmpG, tmpB, tmpA;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    sA = (byte)((variableLength[userDataID + i] >> 24) & 255);
                    sR = (byte)((variableLength[userDataID + i] >> 16) & 255);
                    sG = (byte)((variableLength[userDataID + i] >> 8) & 255);
                    sB = (byte)((variableLength[userDataID + i]) & 255);
                    // Each source channel and alpha is multiplied by the coverage byte and divided
                    // by 255*255 = 65025, giving a value in 0..1 that already includes coverage.
                    // For example, alpha 255 at coverage 128 gives 32640 / 65025, about 0.502. The
                    // color channels are not multiplied by the source alpha.
                    tmpR = sR * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    tmpG = sG * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    tmpB = sB * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    tmpA = sA * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    // Coverage is nonzero here, so tmpA is positive exactly when the source alpha
                    // is nonzero. Otherwise the pixel is skipped.
                    if (tmpA > 0)
                    {
                        dA = (byte)((lastVariable[valuesPosition + i] >> 24) & 255);
                        dR = (byte)((lastVariable[valuesPosition + i] >> 16) & 255);
                        dG = (byte)((lastVariable[valuesPosition + i] >> 8) & 255);
                        dB = (byte)((lastVariable[valuesPosition + i]) & 255);
                        // myA, novA and fsComp hold the destination red, green and blue in 0..1,
                        // despite their names. They are used directly as the destination color
                        // terms of the formula.
                        myA = (double)dR / 255.0;
                        novA = (double)dG / 255.0;
                        fsComp = (double)dB / 255.0;
                        // sComp is the destination alpha in 0..1. A zero alpha is read as 1, that
                        // is 1/255, so sComp is at least 1/255 and the divisions by it below never
                        // divide by zero.
                        sComp = (double)(dA == 0 ? 1 : dA) / 255.0;
                        // sA is scaled by coverage in place, and only the alpha result at the end
                        // uses it; the color formulas use tmpA, which already includes coverage.
                        // Overwriting sA works because it is read again from the source for the
                        // next pixel.
                        if (categoryDisposed[parentColor + i] < 255)
                        {
                            sA = (byte)((sA * categoryDisposed[parentColor + i] + 255) >> 8);
                        }
                        // First case, used when twice the source channel is below the source
                        // alpha. With sComp = 1, tmpA = 1 and source red 0, the formula reduces to
                        // d*d, so a destination of 0.5 becomes 0.25 and is stored as 64.
                        if (2.0 * tmpR < tmpA)
                        {
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else if (8.0 * myA <= sComp)
                        {
                            // Second case, used when the source channel is at least half its alpha
                            // and the destination is dark, with 8*d at or below sComp. With sComp
                            // = 1, tmpA = 1, tmpR = 1 and d = 0.1 it gives 0.1 * (1 + 0.9 * 1 *
                            // 2.2) = 0.298, stored as 76.
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA) * (3.0 - 8.0 * myA / sComp)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else
                        {
                            // Third case, for lighter destinations, uses the square root of
                            // d/sComp. With sComp = 1, tmpA = 1, tmpR = 1 and d = 0.25 it gives
                            // 0.25 + (0.5 - 0.25) * 1 = 0.5, stored as 128.
                            myA = myA * tmpA + (Math.Sqrt(myA / sComp) * sComp - myA) * (2.0 * tmpR - tmpA) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        // Green and blue go through the same three cases with their own source and
                        // destination values, and each channel chooses its case on its own.
                        if (2.0 * tmpG < tmpA)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else if (8.0 * novA <= sComp)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA) * (3.0 - 8.0 * novA / sComp)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else
                        {
                            novA = novA * tmpA + (Math.Sqrt(novA / sComp) * sComp - novA) * (2.0 * tmpG - tmpA) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        if (2.0 * tmpB < tmpA)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else if (8.0 * fsComp <= sComp)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA) * (3.0 - 8.0 * fsComp / sComp)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else
                        {
                            fsComp = fsComp * tmpA + (Math.Sqrt(fsComp / sComp) * sComp - fsComp) * (2.0 * tmpB - tmpA) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        // The cast truncates, so adding 0.5 first rounds a non-negative result to
                        // the nearest byte: 0.25 becomes 64.25 and then 64.
                        dR = (byte)(myA * 255.0 + 0.5);
                        dG = (byte)(novA * 255.0 + 0.5);
                        dB = (byte)(fsComp * 255.0 + 0.5);
                        // Alpha is combined from the coverage-scaled sA and the original
                        // destination alpha with the same union form as screen. It does not use
                        // the doubles above.
                        dA = (byte)(sA + dA - ((sA * dA + 255) >> 8));
                        lastVariable[valuesPosition + i] = (int)((dA << 24) + (dR << 16) + (dG << 8) + dB);
                    }
                }
            }
        }
        /// <summary>
        /// Solid-color soft light. The packed source color is unpacked once before the loop, and
        /// only the coverage byte changes from pixel to pixel.
        /// </summary>
        internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte dA, dR, dG, dB, sA, sR, sG, sB;
            double sComp, dComp, fsComp, myA, novA;
            double tmpR, tmpG, tmpB, tmpA;
            int i;
            sA = (byte)((variableLength >> 24) & 255);
            sR = (byte)((variableLength >> 16) & 255);
            sG = (byte)((variableLength >> 8) & 255);
            sB = (byte)((variableLength) & 255);
            for (i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // Only the coverage byte differs between pixels, so these four values change
                    // only through it.
                    tmpR = sR * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    tmpG = sG * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    tmpB = sB * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    tmpA = sA * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    if (tmpA > 0)
                    {
                        dA = (byte)((lastVariable[valuesPosition + i] >> 24) & 255);
                        dR = (byte)((lastVariable[valuesPosition + i] >> 16) & 255);
                        dG = (byte)((lastVariable[valuesPosition + i] >> 8) & 255);
                        dB = (byte)((lastVariable[valuesPosition + i]) & 255);
                        myA = (double)dR / 255.0;
                        novA = (double)dG / 255.0;
                        fsComp = (double)dB / 255.0;
                        sComp = (double)(dA == 0 ? 1 : dA) / 255.0;
                        // coverA takes the coverage-scaled alpha instead of overwriting sA. sA was
                        // unpacked once before the loop and must keep its full value for later
                        // pixels.
                        byte coverA = sA;
                        if (userDataID[categoryDisposed + i] < 255)
                        {
                            coverA = (byte)((sA * userDataID[categoryDisposed + i] + 255) >> 8);
                        }
                        if (2.0 * tmpR < tmpA)
                        {
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else if (8.0 * myA <= sComp)
                        {
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA) * (3.0 - 8.0 * myA / sComp)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else
                        {
                            myA = myA * tmpA + (Math.Sqrt(myA / sComp) * sComp - myA) * (2.0 * tmpR - tmpA) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        if (2.0 * tmpG < tmpA)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else if (8.0 * novA <= sComp)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA) * (3.0 - 8.0 * novA / sComp)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else
                        {
                            novA = novA * tmpA + (Math.Sqrt(novA / sComp) * sComp - novA) * (2.0 * tmpG - tmpA) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        if (2.0 * tmpB < tmpA)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else if (8.0 * fsComp <= sComp)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA) * (3.0 - 8.0 * fsComp / sComp)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else
                        {
                            fsComp = fsComp * tmpA + (Math.Sqrt(fsComp / sComp) * sComp - fsComp) * (2.0 * tmpB - tmpA) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        dR = (byte)(myA * 255.0 + 0.5);
                        dG = (byte)(novA * 255.0 + 0.5);
                        dB = (byte)(fsComp * 255.0 + 0.5);
                        // The alpha union uses coverA, which equals sA at full coverage.
                        dA = (byte)(coverA + dA - ((coverA * dA + 255) >> 8));
                        lastVariable[valuesPosition + i] = (int)((dA << 24) + (dR << 16) + (dG << 8) + dB);
                    }
                }
            }
        }
        /// <summary>
        /// Per-pixel soft light over four-byte R, G, B, A pixels. Source and destination are both
        /// read at offset + 4*i with alpha as the last byte, and the math matches the packed-int
        /// overload.
        /// </summary>
        internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            byte dA, dR, dG, dB, sA, sR, sG, sB;
            double sComp, dComp, fsComp, myA, novA;
            double tmpR, tmpG, tmpB, tmpA;
            int i;
            for (i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    // The source pixel is read fresh on each pass, so overwriting sA further down
                    // does not affect the next pixel.
                    sR = variableLength[userDataID + 4 * i];
                    sG = variableLength[userDataID + 4 * i + 1];
                    sB = variableLength[userDataID + 4 * i + 2];
                    sA = variableLength[userDataID + 4 * i + 3];
                    tmpR = sR * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    tmpG = sG * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    tmpB = sB * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    tmpA = sA * categoryDisposed[parentColor + i] / (255.0 * 255.0);
                    if (tmpA > 0)
                    {
                        dR = lastVariable[valuesPosition + 4 * i];
                        dG = lastVariable[valuesPosition + 4 * i + 1];
                        dB = lastVariable[valuesPosition + 4 * i + 2];
                        dA = lastVariable[valuesPosition + 4 * i + 3];
                        myA = (double)dR / 255.0;
                        novA = (double)dG / 255.0;
                        fsComp = (double)dB / 255.0;
                        sComp = (double)(dA == 0 ? 1 : dA) / 255.0;
                        if (categoryDisposed[parentColor + i] < 255)
                        {
                            // As in the packed-int overload, sA is replaced by its coverage-scaled
                            // value and is used only for the alpha result.
                            sA = (byte)((sA * categoryDisposed[parentColor + i] + 255) >> 8);
                        }
                        if (2.0 * tmpR < tmpA)
                        {
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else if (8.0 * myA <= sComp)
                        {
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA) * (3.0 - 8.0 * myA / sComp)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else
                        {
                            myA = myA * tmpA + (Math.Sqrt(myA / sComp) * sComp - myA) * (2.0 * tmpR - tmpA) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        if (2.0 * tmpG < tmpA)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else if (8.0 * novA <= sComp)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA) * (3.0 - 8.0 * novA / sComp)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else
                        {
                            novA = novA * tmpA + (Math.Sqrt(novA / sComp) * sComp - novA) * (2.0 * tmpG - tmpA) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        if (2.0 * tmpB < tmpA)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else if (8.0 * fsComp <= sComp)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA) * (3.0 - 8.0 * fsComp / sComp)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else
                        {
                            fsComp = fsComp * tmpA + (Math.Sqrt(fsComp / sComp) * sComp - fsComp) * (2.0 * tmpB - tmpA) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        dR = (byte)(myA * 255.0 + 0.5);
                        dG = (byte)(novA * 255.0 + 0.5);
                        dB = (byte)(fsComp * 255.0 + 0.5);
                        dA = (byte)(sA + dA - ((sA * dA + 255) >> 8));
                        // Writes back in R, G, B, A order, the same order the pixel was read in.
                        lastVariable[valuesPosition + 4 * i] = dR;
                        lastVariable[valuesPosition + 4 * i + 1] = dG;
                        lastVariable[valuesPosition + 4 * i + 2] = dB;
                        lastVariable[valuesPosition + 4 * i + 3] = dA;
                    }
                }
            }
        }
        /// <summary>
        /// Solid packed ARGB color soft-lit onto four-byte R, G, B, A pixels. The color keeps alpha
        /// in its top byte while the destination keeps it last, and the color is unpacked once
        /// before the loop.
        /// </summary>
        internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte dA, dR, dG, dB, sA, sR, sG, sB;
            double sComp, dComp, fsComp, myA, novA;
            double tmpR, tmpG, tmpB, tmpA;
            int i;
            sA = (byte)((variableLength >> 24) & 255);
            sR = (byte)((variableLength >> 16) & 255);
            sG = (byte)((variableLength >> 8) & 255);
            sB = (byte)((variableLength) & 255);
            for (i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    tmpR = sR * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    tmpG = sG * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    tmpB = sB * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    tmpA = sA * userDataID[categoryDisposed + i] / (255.0 * 255.0);
                    if (tmpA > 0)
                    {
                        dR = lastVariable[valuesPosition + 4 * i];
                        dG = lastVariable[valuesPosition + 4 * i + 1];
                        dB = lastVariable[valuesPosition + 4 * i + 2];
                        dA = lastVariable[valuesPosition + 4 * i + 3];
                        myA = (double)dR / 255.0;
                        novA = (double)dG / 255.0;
                        fsComp = (double)dB / 255.0;
                        sComp = (double)(dA == 0 ? 1 : dA) / 255.0;
                        // coverA leaves sA intact for later pixels, as in the packed-int solid
                        // overload.
                        byte coverA = sA;
                        if (userDataID[categoryDisposed + i] < 255)
                        {
                            coverA = (byte)((sA * userDataID[categoryDisposed + i] + 255) >> 8);
                        }
                        if (2.0 * tmpR < tmpA)
                        {
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else if (8.0 * myA <= sComp)
                        {
                            myA = myA * (tmpA + (1.0 - myA / sComp) * (2.0 * tmpR - tmpA) * (3.0 - 8.0 * myA / sComp)) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        else
                        {
                            myA = myA * tmpA + (Math.Sqrt(myA / sComp) * sComp - myA) * (2.0 * tmpR - tmpA) + tmpR * (1.0 - sComp) + myA * (1.0 - tmpA);
                        }
                        if (2.0 * tmpG < tmpA)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else if (8.0 * novA <= sComp)
                        {
                            novA = novA * (tmpA + (1.0 - novA / sComp) * (2.0 * tmpG - tmpA) * (3.0 - 8.0 * novA / sComp)) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        else
                        {
                            novA = novA * tmpA + (Math.Sqrt(novA / sComp) * sComp - novA) * (2.0 * tmpG - tmpA) + tmpG * (1.0 - sComp) + novA * (1.0 - tmpA);
                        }
                        if (2.0 * tmpB < tmpA)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else if (8.0 * fsComp <= sComp)
                        {
                            fsComp = fsComp * (tmpA + (1.0 - fsComp / sComp) * (2.0 * tmpB - tmpA) * (3.0 - 8.0 * fsComp / sComp)) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        else
                        {
                            fsComp = fsComp * tmpA + (Math.Sqrt(fsComp / sComp) * sComp - fsComp) * (2.0 * tmpB - tmpA) + tmpB * (1.0 - sComp) + fsComp * (1.0 - tmpA);
                        }
                        dR = (byte)(myA * 255.0 + 0.5);
                        dG = (byte)(novA * 255.0 + 0.5);
                        dB = (byte)(fsComp * 255.0 + 0.5);
                        // Alpha union from coverA and the stored destination alpha; the color
                        // bytes come from the rounded doubles above.
                        dA = (byte)(coverA + dA - ((coverA * dA + 255) >> 8));
                        lastVariable[valuesPosition + 4 * i] = dR;
                        lastVariable[valuesPosition + 4 * i + 1] = dG;
                        lastVariable[valuesPosition + 4 * i + 2] = dB;
                        lastVariable[valuesPosition + 4 * i + 3] = dA;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Holds five double fields, x, y, red, green and blue, with no behavior of its own. Nothing
    /// here checks their ranges, and each starts at 0.0 until it is set.
    /// </summary>
    internal class MeshVertex
    {
        internal double x, y, red, green, blue;
    }
}
