/*
 * Applies a "lighten" blend in place, pixel by pixel, for five destination layouts: packed 32-bit
 * ints, four bytes of color then alpha, three color bytes, one gray byte, and gray followed by
 * alpha. Each layout has two overloads: one reads a per-pixel source buffer, the other repeats one
 * packed source value across the run. In every overload a per-pixel coverage byte scales the
 * source alpha. A zero coverage or a zero scaled alpha leaves the pixel untouched. Colors are
 * premultiplied and then combined as max(source*destAlpha, dest*sourceAlpha) plus the uncovered
 * remainders, and layouts without a destination alpha treat the destination as opaque.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Supplies the lighten rule by overriding the BlendCompositor pixel methods; it declares no
    /// fields, so each call depends only on its arguments. Products of two 0..255 values are scaled
    /// back with (x*y+255)&gt;&gt;8, which maps 0 to 0 and 255*255 to 255.
    /// </summary>
    internal class LightenCompositor:BlendCompositor
    {

        /// <summary>
        /// Packed-int variant with a per-pixel source. lastVariable from valuesPosition is read and
        /// overwritten, variableLength from userDataID supplies source pixels, categoryDisposed
        /// from parentColor gives one coverage byte per pixel, and variableCache is the pixel
        /// count.
        /// </summary>
        override internal void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {

            byte ia, irb, ib, ig, ie, im, im2, im3, ia2;
            byte va;
            byte va2, vr2, vg2, vb2;
            for (int i = 0; i < variableCache; i++)
            {
                // A coverage of zero skips the pixel, so masked-out pixels keep their destination
                // value.
                if (categoryDisposed[parentColor + i] != 0)
                {
                    // The top byte is used as alpha and the lower three bytes as color channels,
                    // in the same order they are packed again at the end.
                    ia2 = (byte)((variableLength[userDataID + i] >> 24) & 0xff);
                    vr2 = (byte)((variableLength[userDataID + i] >> 16) & 0xff);
                    vg2 = (byte)((variableLength[userDataID + i] >> 8) & 0xff);
                    vb2 = (byte)((variableLength[userDataID + i]) & 0xff);

                    // Coverage 255 leaves the alpha as is; lower coverage scales it, e.g. alpha
                    // 255 with coverage 128 gives (32640+255)>>8 = 128.
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        ia2 = (byte)((ia2 * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    // A zero scaled alpha means the source adds nothing, so the destination is
                    // neither read nor written.
                    if (ia2 != 0)
                    {
                        // Premultiplies the source channels by the scaled source alpha.
                        im = (byte)((int)(vr2 * ia2 + 255) >> 8);
                        im2 = (byte)((int)(vg2 * ia2 + 255) >> 8);
                        im3 = (byte)((int)(vb2 * ia2 + 255) >> 8);


                        // In this overload ia is the destination alpha and ia2 the source alpha;
                        // the single-color overloads swap these names.
                        ia = (byte)((lastVariable[valuesPosition + i] >> 24) & 0xff);
                        irb = (byte)((lastVariable[valuesPosition + i] >> 16) & 0xff);
                        ig = (byte)((lastVariable[valuesPosition + i] >> 8) & 0xff);
                        ie = (byte)((lastVariable[valuesPosition + i]) & 0xff);

                        // Premultiplies the destination channels by the destination alpha, reusing
                        // the channel locals for the results.
                        ib = (byte)((int)(irb * ia + 255) >> 8);
                        ig = (byte)((int)(ig * ia + 255) >> 8);
                        ie = (byte)((int)(ie * ia + 255) >> 8);

                        va = (byte)(255 - ia);
                        va2 = (byte)(255 - ia2);
                        // Lighten on premultiplied values: max(source*destAlpha, dest*sourceAlpha)
                        // + source*(255-destAlpha) + dest*(255-sourceAlpha), then >>8. Opaque
                        // source 100 over opaque 200 gives max(25500, 51000) + 0 + 0 + 255 =
                        // 51255, and >>8 gives 200, so the lighter channel wins.
                        irb = (byte)((int)(Math.Max(im * ia, ib * ia2) + im * va + ib * va2 + 255) >> 8);
                        ig = (byte)((int)(Math.Max(im2 * ia, ig * ia2) + im2 * va + ig * va2 + 255) >> 8);
                        ie = (byte)((int)(Math.Max(im3 * ia, ie * ia2) + im3 * va + ie * va2 + 255) >> 8);
                        // Result alpha is the union a+b-a*b: two alphas of 128 give 256 -
                        // ((16384+255)>>8) = 256 - 64 = 192.
                        ia = (byte)(ia2 + ia - ((ia2 * ia + 255) >> 8));
                        // Packs the new alpha and the three blended channels in the unpacked
                        // order, replacing the destination pixel.
                        lastVariable[valuesPosition + i] = (ia << 24) + (irb << 16) + (ig << 8) + ie;

                    }
                }
            }
        }
        /// <summary>
        /// Packed-int variant with one source color: variableLength is a packed value whose top
        /// byte is alpha, and userDataID from categoryDisposed gives the per-pixel coverage.
        /// </summary>
        override internal void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte ia, irb, ib, ig, ie;

            // The color channels are the same for the whole run, so they are unpacked once before
            // the loop.
            byte vr2 = (byte)((variableLength >> 16) & 0xff);
            byte vg2 = (byte)((variableLength >> 8) & 0xff);
            byte vb2 = (byte)((variableLength) & 0xff);

            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // The alpha is taken afresh for each pixel because coverage scaling overwrites
                    // ia.
                    ia = (byte)((variableLength >> 24) & 0xff);

                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        ia = (byte)((ia * userDataID[categoryDisposed + i] + 255) >> 8);
                    }
                    // Here ia is the source alpha and ia2 the destination alpha, so the formula
                    // below is the same lighten rule with the names swapped.
                    if (ia != 0)
                    {
                        byte im, im2, im3, ia2;
                        byte va;
                        byte va2;

                        im = (byte)((int)(vr2 * ia + 255) >> 8);
                        im2 = (byte)((int)(vg2 * ia + 255) >> 8);
                        im3 = (byte)((int)(vb2 * ia + 255) >> 8);

                        ia2 = (byte)((lastVariable[valuesPosition + i] >> 24) & 0xff);
                        irb = (byte)((lastVariable[valuesPosition + i] >> 16) & 0xff);
                        ig = (byte)((lastVariable[valuesPosition + i] >> 8) & 0xff);
                        ie = (byte)((lastVariable[valuesPosition + i]) & 0xff);

                        ib = (byte)((int)(irb * ia2 + 255) >> 8);
                        ig = (byte)((int)(ig * ia2 + 255) >> 8);
                        ie = (byte)((int)(ie * ia2 + 255) >> 8);

                        va = (byte)(255 - ia2);
                        va2 = (byte)(255 - ia);
                        // The premultiplied source channel is weighted by the destination alpha
                        // ia2 and the premultiplied destination by the source alpha ia, each
                        // remainder using 255 minus the other alpha.
                        irb = (byte)((int)(Math.Max(im * ia2, ib * ia) + im * va + ib * va2 + 255) >> 8);
                        ig = (byte)((int)(Math.Max(im2 * ia2, ig * ia) + im2 * va + ig * va2 + 255) >> 8);
                        ie = (byte)((int)(Math.Max(im3 * ia2, ie * ia) + im3 * va + ie * va2 + 255) >> 8);
                        // The union alpha is written into ia2 so the packed result carries the
                        // combined alpha.
                        ia2 = (byte)(ia + ia2 - ((ia * ia2 + 255) >> 8));
                        lastVariable[valuesPosition + i] = (ia2 << 24) + (irb << 16) + (ig << 8) + ie;
                    }
                }
            }
        }
        /// <summary>
        /// Byte-buffer variant with a per-pixel source: both buffers hold four bytes per pixel,
        /// three color bytes then alpha, so pixel i sits at offset 4*i; coverage is one byte per
        /// pixel from parentColor.
        /// </summary>
        override internal void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {

            byte ia, ib, ig, ie, im, im2, im3, ia2, ib2, ig2, ie2;
            byte va;
            byte va2, vr2, vg2, vb2;
            for (int i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {

                    vr2 = variableLength[userDataID + 4 * i];
                    vg2 = variableLength[userDataID + 4 * i + 1];
                    vb2 = variableLength[userDataID + 4 * i + 2];
                    // The source alpha is the fourth byte and is scaled by coverage before the
                    // zero-alpha test.
                    ia2 = variableLength[userDataID + 4 * i + 3];
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        ia2 = (byte)((ia2 * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    if (ia2 != 0)
                    {
                        im = (byte)((int)(vr2 * ia2 + 255) >> 8);
                        im2 = (byte)((int)(vg2 * ia2 + 255) >> 8);
                        im3 = (byte)((int)(vb2 * ia2 + 255) >> 8);

                        // The destination bytes are read into ib, ig, ie, ia, while premultiplied
                        // copies go to ib2, ig2, ie2. The formula uses only the copies, after
                        // which ib, ig, ie receive the blended results.
                        ib = lastVariable[valuesPosition + 4 * i];
                        ig = lastVariable[valuesPosition + 4 * i + 1];
                        ie = lastVariable[valuesPosition + 4 * i + 2];
                        ia = lastVariable[valuesPosition + 4 * i + 3];


                        ib2 = (byte)((int)(ib * ia + 255) >> 8);
                        ig2 = (byte)((int)(ig * ia + 255) >> 8);
                        ie2 = (byte)((int)(ie * ia + 255) >> 8);

                        va = (byte)(255 - ia);
                        va2 = (byte)(255 - ia2);
                        // Half-covered white (im = 128, ia2 = 128) over opaque 100: max(32640,
                        // 12800) + 0 + 100*127 + 255 = 45595, and >>8 gives 178.
                        ib = (byte)((int)(Math.Max(im * ia, ib2 * ia2) + im * va + ib2 * va2 + 255) >> 8);
                        ig = (byte)((int)(Math.Max(im2 * ia, ig2 * ia2) + im2 * va + ig2 * va2 + 255) >> 8);
                        ie = (byte)((int)(Math.Max(im3 * ia, ie2 * ia2) + im3 * va + ie2 * va2 + 255) >> 8);
                        // The union alpha is stored in the fourth byte next to the blended
                        // channels.
                        ia = (byte)(ia2 + ia - ((ia2 * ia + 255) >> 8));
                        lastVariable[valuesPosition + 4 * i] = ib;
                        lastVariable[valuesPosition + 4 * i + 1] = ig;
                        lastVariable[valuesPosition + 4 * i + 2] = ie;
                        lastVariable[valuesPosition + 4 * i + 3] = ia;
                    }
                }
            }
        }
        /// <summary>
        /// Byte-buffer variant with one packed source color whose top byte is alpha; destination
        /// pixels are four bytes with alpha last, and coverage comes from userDataID at
        /// categoryDisposed.
        /// </summary>
        override internal void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte ia, ib, ig, ie;

            byte vr2 = (byte)((variableLength >> 16) & 0xff);
            byte vg2 = (byte)((variableLength >> 8) & 0xff);
            byte vb2 = (byte)((variableLength) & 0xff);

            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // The constant source alpha is reloaded for each pixel because the coverage
                    // scaling below replaces it.
                    ia = (byte)((variableLength >> 24) & 0xff);

                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        ia = (byte)((ia * userDataID[categoryDisposed + i] + 255) >> 8);
                    }
                    if (ia != 0)
                    {
                        byte im, im2, im3, ia2, ib2, ig2, ie2;
                        byte va;
                        byte va2;

                        im = (byte)((int)(vr2 * ia + 255) >> 8);
                        im2 = (byte)((int)(vg2 * ia + 255) >> 8);
                        im3 = (byte)((int)(vb2 * ia + 255) >> 8);

                        ib = lastVariable[valuesPosition + 4 * i];
                        ig = lastVariable[valuesPosition + 4 * i + 1];
                        ie = lastVariable[valuesPosition + 4 * i + 2];
                        // ia2 holds the destination alpha here, read from the fourth byte.
                        ia2 = lastVariable[valuesPosition + 4 * i + 3];


                        ib2 = (byte)((int)(ib * ia2 + 255) >> 8);
                        ig2 = (byte)((int)(ig * ia2 + 255) >> 8);
                        ie2 = (byte)((int)(ie * ia2 + 255) >> 8);

                        va = (byte)(255 - ia2);
                        va2 = (byte)(255 - ia);
                        // Same lighten rule with swapped names: the premultiplied source im is
                        // weighted by the destination alpha ia2, and the premultiplied destination
                        // by the source alpha ia.
                        ib = (byte)((int)(Math.Max(im * ia2, ib2 * ia) + im * va + ib2 * va2 + 255) >> 8);
                        ig = (byte)((int)(Math.Max(im2 * ia2, ig2 * ia) + im2 * va + ig2 * va2 + 255) >> 8);
                        ie = (byte)((int)(Math.Max(im3 * ia2, ie2 * ia) + im3 * va + ie2 * va2 + 255) >> 8);
                        ia2 = (byte)(ia + ia2 - ((ia * ia2 + 255) >> 8));
                        lastVariable[valuesPosition + 4 * i] = ib;
                        lastVariable[valuesPosition + 4 * i + 1] = ig;
                        lastVariable[valuesPosition + 4 * i + 2] = ie;
                        lastVariable[valuesPosition + 4 * i + 3] = ia2;
                    }
                }
            }
        }
        /// <summary>
        /// Three-byte destination variant with a per-pixel source: the source still has four bytes
        /// per pixel with alpha last, but the destination has three color bytes per pixel and no
        /// alpha.
        /// </summary>
        override internal void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {


            // The destination is treated as opaque, so ia stays at 255 and every im*(255-ia) term
            // below is zero.
            byte ia = 255;
            byte im, im2, im3, ia2, ib2, ig2, ie2;
            byte vr2, vg2, vb2;

            for (int i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    vr2 = variableLength[userDataID + 4 * i];
                    vg2 = variableLength[userDataID + 4 * i + 1];
                    vb2 = variableLength[userDataID + 4 * i + 2];

                    ia2 = variableLength[userDataID + 4 * i + 3];
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        ia2 = (byte)((ia2 * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    if (ia2 != 0)
                    {

                        im = (byte)((int)(vr2 * ia2 + 255) >> 8);
                        im2 = (byte)((int)(vg2 * ia2 + 255) >> 8);
                        im3 = (byte)((int)(vb2 * ia2 + 255) >> 8);

                        // The destination bytes are used as read; with an opaque destination no
                        // premultiplying step is applied.
                        ib2 = lastVariable[valuesPosition + 3 * i];
                        ig2 = lastVariable[valuesPosition + 3 * i + 1];
                        ie2 = lastVariable[valuesPosition + 3 * i + 2];


                        // This reduces to max(source*255, dest*sourceAlpha) +
                        // dest*(255-sourceAlpha). For example, opaque source 100 over 200 gives
                        // (51000+255)>>8 = 200, and im, im2, im3 are reused for the outputs.
                        im = (byte)((int)(Math.Max(im * ia, ib2 * ia2) + im * (255 - ia) + ib2 * (255 - ia2) + 255) >> 8);
                        im2 = (byte)((int)(Math.Max(im2 * ia, ig2 * ia2) + im2 * (255 - ia) + ig2 * (255 - ia2) + 255) >> 8);
                        im3 = (byte)((int)(Math.Max(im3 * ia, ie2 * ia2) + im3 * (255 - ia) + ie2 * (255 - ia2) + 255) >> 8);
                        lastVariable[valuesPosition + 3 * i] = im;
                        lastVariable[valuesPosition + 3 * i + 1] = im2;
                        lastVariable[valuesPosition + 3 * i + 2] = im3;

                    }
                }
            }
        }
        /// <summary>
        /// Three-byte destination variant with one packed color: the top byte is alpha, and the
        /// lower three bytes blend into offsets 3*i, 3*i+1 and 3*i+2.
        /// </summary>
        override internal void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {

            byte ia = 255;
            byte im, im2, im3, ia2, ib2, ig2, ie2;

            byte vr2 = (byte)((variableLength >> 16) & 0xff);
            byte vg2 = (byte)((variableLength >> 8) & 0xff);
            byte vb2 = (byte)((variableLength) & 0xff);
            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // ia2 is the source alpha, reloaded per pixel and scaled by coverage; the
                    // destination alpha ia stays at 255.
                    ia2 = (byte)((variableLength >> 24) & 0xff);
                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        ia2 = (byte)((ia2 * userDataID[categoryDisposed + i] + 255) >> 8);
                    }


                    if (ia2 != 0)
                    {

                        im = (byte)((int)(vr2 * ia2 + 255) >> 8);
                        im2 = (byte)((int)(vg2 * ia2 + 255) >> 8);
                        im3 = (byte)((int)(vb2 * ia2 + 255) >> 8);

                        ib2 = lastVariable[valuesPosition + 3 * i];
                        ig2 = lastVariable[valuesPosition + 3 * i + 1];
                        ie2 = lastVariable[valuesPosition + 3 * i + 2];


                        // Same opaque-destination lighten as the per-pixel form, with the constant
                        // color premultiplied by the per-pixel alpha.
                        im = (byte)((int)(Math.Max(im * ia, ib2 * ia2) + im * (255 - ia) + ib2 * (255 - ia2) + 255) >> 8);
                        im2 = (byte)((int)(Math.Max(im2 * ia, ig2 * ia2) + im2 * (255 - ia) + ig2 * (255 - ia2) + 255) >> 8);
                        im3 = (byte)((int)(Math.Max(im3 * ia, ie2 * ia2) + im3 * (255 - ia) + ie2 * (255 - ia2) + 255) >> 8);
                        lastVariable[valuesPosition + 3 * i] = im;
                        lastVariable[valuesPosition + 3 * i + 1] = im2;
                        lastVariable[valuesPosition + 3 * i + 2] = im3;

                    }
                }
            }
        }
        /// <summary>
        /// Gray variant with a per-pixel source: the source holds a gray byte and an alpha byte per
        /// pixel at 2*i and 2*i+1, while the destination has one gray byte per pixel and is treated
        /// as opaque.
        /// </summary>
        override internal void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {


            byte ia = 255;

            for (int i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    byte im, im2, ia2;

                    // ic2 first holds the source gray and is later reused for the destination
                    // value.
                    byte ic2 = variableLength[userDataID + 2 * i];
                    ia2 = variableLength[userDataID + 2 * i + 1];
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        ia2 = (byte)((ia2 * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    if (ia2 != 0)
                    {
                        im = (byte)((int)(ic2 * ia2 + 255) >> 8);

                        im2 = lastVariable[valuesPosition + i];
                        // Multiplying by ia = 255 leaves the gray as it was, e.g. (200*255+255)>>8
                        // = 51255>>8 = 200.
                        ic2 = (byte)((int)(im2 * ia + 255) >> 8);


                        // With ia at 255 this is max(sourceGray*255, destGray*sourceAlpha) +
                        // destGray*(255-sourceAlpha), then >>8.
                        im2 = (byte)((int)(Math.Max(im * ia, ic2 * ia2) + im * (255 - ia) + ic2 * (255 - ia2) + 255) >> 8);

                        lastVariable[valuesPosition + i] = im2;

                    }
                }
            }
        }
        /// <summary>
        /// Gray variant with one packed value: the low byte of variableLength is the gray level and
        /// the next byte its alpha; higher bytes are not read.
        /// </summary>
        override internal void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {


            byte ia = 255;
            byte im;
            byte im2, ia2;
            byte ic2 = (byte)((variableLength) & 0xff);
            for (int i = 0; i < variableCache; i++)
            {

                if (userDataID[categoryDisposed + i] != 0)
                {

                    // The source alpha is reloaded per pixel because coverage scaling replaces it.
                    ia2 = (byte)((variableLength >> 8) & 0xff);
                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        ia2 = (byte)((ia2 * userDataID[categoryDisposed + i] + 255) >> 8);
                    }

                    if (ia2 != 0)
                    {
                        im = (byte)((int)(ic2 * ia2 + 255) >> 8);

                        im2 = lastVariable[valuesPosition + i];
                        // id2 is the destination gray multiplied by the opaque alpha, which leaves
                        // it unchanged.
                        byte id2 = (byte)((int)(im2 * ia + 255) >> 8);


                        im2 = (byte)((int)(Math.Max(im * ia, id2 * ia2) + im * (255 - ia) + id2 * (255 - ia2) + 255) >> 8);



                        lastVariable[valuesPosition + i] = im2;

                    }
                }
            }
        }
        /// <summary>
        /// Gray-plus-alpha variant with a per-pixel source: both buffers hold two bytes per pixel,
        /// gray then alpha. The destination alpha takes part in the blend and is updated.
        /// </summary>
        override internal void BlendGrayAlpha(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {


            byte ia, im, im2, ia2;
            byte vc2;
            byte va;
            for (int i = 0; i < variableCache; i++)
            {
                if (categoryDisposed[parentColor + i] != 0)
                {
                    vc2 = variableLength[userDataID + 2 * i];

                    ia2 = variableLength[userDataID + 2 * i + 1];
                    if (categoryDisposed[parentColor + i] < 255)
                    {
                        ia2 = (byte)((ia2 * categoryDisposed[parentColor + i] + 255) >> 8);
                    }
                    if (ia2 != 0)
                    {
                        im = (byte)((int)(vc2 * ia2 + 255) >> 8);

                        // vc2 held the source gray and now receives the destination gray
                        // premultiplied by the destination alpha ia.
                        im2 = lastVariable[valuesPosition + 2 * i];
                        ia = lastVariable[valuesPosition + 2 * i + 1];
                        vc2 = (byte)((int)(im2 * ia + 255) >> 8);
                        va = (byte)(255 - ia);
                        byte va2 = (byte)(255 - ia2);
                        // Addition binds tighter than the shift, so >>8 applies to the whole sum,
                        // as in the parenthesized forms elsewhere.
                        im2 = (byte)(Math.Max(im * ia, vc2 * ia2) + im * va + vc2 * va2 + 255 >> 8);
                        // The union alpha is written to the second byte of the pixel.
                        ia = (byte)(ia2 + ia - ((ia2 * ia + 255) >> 8));
                        lastVariable[valuesPosition + 2 * i] = im2;
                        lastVariable[valuesPosition + 2 * i + 1] = ia;
                    }
                }
            }
        }
        /// <summary>
        /// Gray-plus-alpha variant with one packed value: the low byte is gray and the next byte
        /// alpha, with coverage from userDataID at categoryDisposed.
        /// </summary>
        override internal void BlendGrayAlpha(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {

            byte ia, im, im2, ia2;

            byte vc2 = (byte)((variableLength) & 0xff);

            for (int i = 0; i < variableCache; i++)
            {

                if (userDataID[categoryDisposed + i] != 0)
                {

                    // The source alpha is reloaded per pixel because the coverage scaling replaces
                    // it.
                    ia2 = (byte)((variableLength >> 8) & 0xff);

                    if (userDataID[categoryDisposed + i] < 255)
                    {
                        ia2 = (byte)((ia2 * userDataID[categoryDisposed + i] + 255) >> 8);
                    }
                    if (ia2 != 0)
                    {
                        im = (byte)((int)(vc2 * ia2 + 255) >> 8);

                        im2 = lastVariable[valuesPosition + 2 * i];
                        ia = lastVariable[valuesPosition + 2 * i + 1];
                        // Premultiplies the destination gray by its own alpha, while im was
                        // premultiplied by the scaled source alpha.
                        byte vd2 = (byte)((int)(im2 * ia + 255) >> 8);


                        byte va = (byte)(255 - ia);
                        byte va2 = (byte)(255 - ia2);


                        // Two opaque grays, 80 over 150, give (max(20400, 38250) + 0 + 0 + 255)>>8
                        // = 38505>>8 = 150.
                        im2 = (byte)(Math.Max(im * ia, vd2 * ia2) + im * va + vd2 * va2 + 255 >> 8);
                        ia = (byte)(ia2 + ia - ((ia2 * ia + 255) >> 8));
                        lastVariable[valuesPosition + 2 * i] = im2;
                        lastVariable[valuesPosition + 2 * i + 1] = ia;



                    }
                }
            }

        }

    }
}
