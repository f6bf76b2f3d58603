/*
 * Darkens destination pixels in place by a source, for every pixel layout that BlendCompositor
 * declares: packed 32-bit ARGB ints, 4-byte alpha-last pixels, 3-byte pixels without alpha, gray
 * bytes and gray-plus-alpha pairs, each fed either from a source buffer or from one packed color.
 * Every override runs the same steps for each of count pixels: skip a zero mask byte, scale the
 * source alpha by the mask, skip a zero result, then mix each color channel with an integer
 * formula whose branch depends on whether source and destination together exceed their joint
 * alpha. Layouts that store alpha also get a union alpha written back, while those without alpha
 * use a fixed 255 as the destination alpha. The class holds no fields, so calls need no order and
 * only the caller's destination array changes.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Overrides all ten virtual methods of BlendCompositor, so no call through this type reaches
    /// the base bodies, which throw NotSupportedException or, for the single-color 3-byte case, do
    /// nothing.
    /// </summary>
    internal class ColorBurnCompositor : BlendCompositor
    {
        public ColorBurnCompositor() { }

        /// <summary>
        /// Blends pixels of a 32-bit ARGB source buffer into a 32-bit ARGB destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            // Inside unchecked, the int products and the (byte) and (int) casts below drop high
            // bits instead of throwing, even if the project turns on overflow checking.
            unchecked
            {
                // Source channels are camera (alpha), pane, bitmap and component, taken from bits
                // 24, 16, 8 and 0; destination channels are asset (alpha), authenticated, saved
                // and key in the same bit order. bitmap and key are later reused to hold results.
                byte asset, authenticated, bitmap, camera, saved, pane, key, component;

                // A count of zero or less runs no iteration and reads none of the arrays.
                // Otherwise source and destination need offset + count ints and the mask offset +
                // count bytes, or the runtime throws IndexOutOfRangeException after earlier pixels
                // have already been written.
                for (int i = 0; i < variableCache; i++)
                {
                    // A zero mask byte leaves the destination pixel exactly as it was.
                    if (categoryDisposed[parentColor + i] != 0)
                    {
                        camera = (byte)(((variableLength[userDataID + i] >> 24) & 0xFF));
                        pane = (byte)(((variableLength[userDataID + i] >> 16) & 0xFF));
                        bitmap = (byte)(((variableLength[userDataID + i] >> 8) & 0xFF));
                        component = (byte)((variableLength[userDataID + i] & 0xFF));

                        // Full coverage only skips work: (a × 255 + 255) >> 8 equals 255 × (a + 1)
                        // / 256, which rounds down to a for every a from 0 to 255.
                        if (categoryDisposed[parentColor + i] < 0xFF)
                        {
                            // (alpha × mask + 255) >> 8 approximates alpha × mask / 255; alpha 200
                            // under mask 128 gives 25855 >> 8 = 100. The +255 keeps any nonzero
                            // alpha times a nonzero mask at 1 or more, so the result is 0 only
                            // when the source alpha is 0.
                            camera = (byte)((camera * categoryDisposed[parentColor + i] + 0XFF) >> 8);
                        }

                        // A fully transparent source pixel leaves the destination untouched, alpha
                        // included.
                        if (camera != 0)
                        {
                            asset = (byte)(((lastVariable[valuesPosition + i] >> 24) & 0xFF));
                            authenticated = (byte)(((lastVariable[valuesPosition + i] >> 16) & 0xFF));
                            saved = (byte)(((lastVariable[valuesPosition + i] >> 8) & 0xFF));
                            key = (byte)((lastVariable[valuesPosition + i] & 0xFF));

                            // normTop and normBottom are the transparency of destination and
                            // source; each weights the other side's color where only that side
                            // covers the pixel.
                            byte normTop = (byte)(255 - asset);
                            byte normBottom = (byte)(255 - camera);

                            // Destination channels times source alpha. The suffixes do not follow
                            // channel order here: multTop2 goes with red (bits 16) and multTop1
                            // with green (bits 8).
                            int multTop2 = authenticated * camera;
                            int multTop1 = saved * camera;
                            int multTop3 = key * camera;

                            // Source channels times destination alpha, compared against blendMult
                            // below.
                            int multBottom1 = pane * asset;
                            int multBottom2 = bitmap * asset;
                            int multBottom3 = component * asset;

                            int blendMult = camera * asset;

                            // If srcC × dA + dstC × sA ≤ sA × dA, only the uncovered parts remain:
                            // (srcC × (255 − dA) + dstC × (255 − sA)) >> 8. Otherwise the excess
                            // over sA × dA, times sA and divided by the source channel, is added
                            // to those parts plus 255, then shifted. Opaque red 200 over red 200:
                            // 102000 > 65025, so 255 × 36975 / 200 = 47143, + 255 = 47398, >> 8 =
                            // 185, close to 255 × (1 − (1 − 0.784) / 0.784) ≈ 185. Opaque 100 over
                            // 100 gives 51000 ≤ 65025, so the result is 0.
                            authenticated = (byte)(((multBottom1 + multTop2) <= blendMult ? pane * normTop + authenticated * normBottom : camera * ((multBottom1 + multTop2) - blendMult) / pane + pane * normTop + authenticated * normBottom + 255) >> 8);
                            // Green follows the same rule with source green bitmap and destination
                            // green saved; writing the result into bitmap is harmless because
                            // nothing after this line needs the source green.
                            bitmap = (byte)(((multBottom2 + multTop1) <= blendMult ? bitmap * normTop + saved * normBottom : camera * ((multBottom2 + multTop1) - blendMult) / bitmap + bitmap * normTop + saved * normBottom + 255) >> 8);
                            // Blue follows the same rule; the result replaces key, the destination
                            // blue.
                            key = (byte)(((multBottom3 + multTop3) <= blendMult ? component * normTop + key * normBottom : camera * ((multBottom3 + multTop3) - blendMult) / component + component * normTop + key * normBottom + 255) >> 8);
                            // Union alpha sA + dA − sA × dA / 255: sA 100 over dA 200 gives (20000
                            // + 255) >> 8 = 79, so 100 + 200 − 79 = 221.
                            asset = (byte)(camera + asset - ((camera * asset + 0xFF) >> 8));

                            // Repacks as alpha << 24, red << 16, green << 8, blue. Adding uint to
                            // int yields a long, and the outer (int) keeps the low 32 bits, so an
                            // alpha of 128 or more lands in the sign bit.
                            lastVariable[valuesPosition + i] = (int)((uint)(asset << 24) + (authenticated << 16) + (bitmap << 8) + key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blends a single ARGB color into a 32-bit ARGB destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal override void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte asset, authenticated, bitmap, camera, saved;
            // The three color channels of the packed source color are the same for every pixel, so
            // they are read once before the loop.
            byte pane = (byte)((variableLength >> 16) & 0xFF);
            byte key = (byte)((variableLength >> 8) & 0xFF);
            byte component = (byte)(variableLength & 0xFF);

            // Only the destination and mask arrays are indexed, each from its own offset; the
            // destination needs offset + count ints.
            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // Alpha is re-read from the packed color on every pixel because the mask
                    // scaling below overwrites camera; reading it once would compound the scaling
                    // across pixels.
                    camera = (byte)(((variableLength >> 24) & 0xFF));

                    if (userDataID[categoryDisposed + i] < 0XFF)
                    {
                        // Same rounding as the buffer overload: alpha 255 under mask 64 gives
                        // (16320 + 255) >> 8 = 64.
                        camera = (byte)((camera * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                    }

                    // Zero only when the packed alpha is zero, since a nonzero mask keeps the
                    // scaled value at 1 or more.
                    if (camera != 0)
                    {
                        // Here bitmap holds destination green and saved destination blue, and
                        // multTop1 to multTop3 follow red, green, blue in order.
                        asset = (byte)(((lastVariable[valuesPosition + i] >> 24) & 0xFF));
                        authenticated = (byte)(((lastVariable[valuesPosition + i] >> 16) & 0xFF));
                        bitmap = (byte)(((lastVariable[valuesPosition + i] >> 8) & 0xFF));
                        saved = (byte)((lastVariable[valuesPosition + i] & 0xFF));

                        byte normTop = (byte)(255 - asset);
                        byte normBottom = (byte)(255 - camera);

                        int multTop1 = authenticated * camera;
                        int multTop2 = bitmap * camera;
                        int multTop3 = saved * camera;

                        int multBottom1 = pane * asset;
                        int multBottom2 = key * asset;
                        int multBottom3 = component * asset;

                        int blendMult = camera * asset;

                        // Same burn formula as the buffer overload, with pane, key and component
                        // fixed for all pixels. Opaque red 100 over opaque red 100 takes the first
                        // branch: 25500 + 25500 ≤ 65025, giving (0 + 0) >> 8 = 0.
                        authenticated = (byte)(((multBottom1 + multTop1) <= blendMult ? pane * normTop + authenticated * normBottom : camera * ((multBottom1 + multTop1) - blendMult) / pane + pane * normTop + authenticated * normBottom + 255) >> 8);
                        bitmap = (byte)(((multBottom2 + multTop2) <= blendMult ? key * normTop + bitmap * normBottom : camera * ((multBottom2 + multTop2) - blendMult) / key + key * normTop + bitmap * normBottom + 255) >> 8);
                        saved = (byte)(((multBottom3 + multTop3) <= blendMult ? component * normTop + saved * normBottom : camera * ((multBottom3 + multTop3) - blendMult) / component + component * normTop + saved * normBottom + 255) >> 8);
                        // Union alpha as in the buffer overload; the pixel is repacked in the same
                        // bit order just below.
                        asset = (byte)(camera + asset - ((camera * asset + 0xFF) >> 8));

                        lastVariable[valuesPosition + i] = (int)((uint)(asset << 24) + (authenticated << 16) + (bitmap << 8) + saved);
                    }
                }
            }
        }

        /// <summary>
        /// Blends pixels of a 4-byte source buffer (alpha last) into a 4-byte destination buffer (alpha last) through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            unchecked
            {
                // Each pixel is four bytes with alpha last: pane, key, component and camera hold
                // source bytes 0 to 3, and authenticated, bitmap, saved and asset destination
                // bytes 0 to 3.
                byte asset, authenticated, bitmap, camera, saved, pane, key, component;

                // Source and destination advance 4 bytes per pixel and the mask 1, so the byte
                // arrays need offset + 4 × count bytes and the mask offset + count.
                for (int i = 0; i < variableCache; i++)
                {
                    if (categoryDisposed[parentColor + i] != 0)
                    {
                        pane = variableLength[userDataID + 4 * i];
                        key = variableLength[userDataID + 4 * i + 1];
                        component = variableLength[userDataID + 4 * i + 2];

                        camera = variableLength[userDataID + 4 * i + 3];

                        if (categoryDisposed[parentColor + i] < 0xFF)
                        {
                            // Same mask rounding as the ARGB overloads; a zero result occurs only
                            // when the source alpha byte is 0.
                            camera = (byte)((camera * categoryDisposed[parentColor + i] + 0XFF) >> 8);
                        }

                        if (camera != 0)
                        {
                            authenticated = lastVariable[valuesPosition + 4 * i];
                            bitmap = lastVariable[valuesPosition + 4 * i + 1];
                            saved = lastVariable[valuesPosition + 4 * i + 2];
                            asset = lastVariable[valuesPosition + 4 * i + 3];

                            // Same weights, products and branch rule as the ARGB overload, applied
                            // to byte positions 0, 1 and 2 instead of bit fields.
                            byte normTop = (byte)(255 - asset);
                            byte normBottom = (byte)(255 - camera);

                            int multTop2 = authenticated * camera;
                            int multTop1 = bitmap * camera;
                            int multTop3 = saved * camera;

                            int multBottom1 = pane * asset;
                            int multBottom2 = key * asset;
                            int multBottom3 = component * asset;

                            int blendMult = camera * asset;

                            // Byte 0 result; an opaque source byte 200 over an opaque destination
                            // byte 200 gives 185, as traced in the ARGB overload.
                            authenticated = (byte)(((multBottom1 + multTop2) <= blendMult ? pane * normTop + authenticated * normBottom : camera * ((multBottom1 + multTop2) - blendMult) / pane + pane * normTop + authenticated * normBottom + 255) >> 8);
                            bitmap = (byte)(((multBottom2 + multTop1) <= blendMult ? key * normTop + bitmap * normBottom : camera * ((multBottom2 + multTop1) - blendMult) / key + key * normTop + bitmap * normBottom + 255) >> 8);
                            saved = (byte)(((multBottom3 + multTop3) <= blendMult ? component * normTop + saved * normBottom : camera * ((multBottom3 + multTop3) - blendMult) / component + component * normTop + saved * normBottom + 255) >> 8);
                            // Union alpha, stored in byte 3 below.
                            asset = (byte)(camera + asset - ((camera * asset + 0xFF) >> 8));

                            // All four destination bytes are written back in the order they were
                            // read.
                            lastVariable[valuesPosition + 4 * i] = authenticated;
                            lastVariable[valuesPosition + 4 * i + 1] = bitmap;
                            lastVariable[valuesPosition + 4 * i + 2] = saved;
                            lastVariable[valuesPosition + 4 * i + 3] = asset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blends a single ARGB color into a 4-byte destination buffer (alpha last) through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal override void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte asset, authenticated, bitmap, camera, saved;
            // Bits 16, 8 and 0 of the packed color pair with destination bytes 0, 1 and 2; the
            // alpha from bits 24 decides coverage and feeds byte 3.
            byte pane = (byte)((variableLength >> 16) & 0xFF);
            byte key = (byte)((variableLength >> 8) & 0xFF);
            byte component = (byte)(variableLength & 0xFF);

            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // Re-read per pixel because the mask scaling overwrites camera.
                    camera = (byte)(((variableLength >> 24) & 0xFF));

                    if (userDataID[categoryDisposed + i] < 0XFF)
                    {
                        camera = (byte)((camera * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                    }

                    if (camera != 0)
                    {
                        authenticated = lastVariable[valuesPosition + 4 * i];
                        bitmap = lastVariable[valuesPosition + 4 * i + 1];
                        saved = lastVariable[valuesPosition + 4 * i + 2];
                        asset = lastVariable[valuesPosition + 4 * i + 3];

                        byte normTop = (byte)(255 - asset);
                        byte normBottom = (byte)(255 - camera);

                        int multTop1 = authenticated * camera;
                        int multTop2 = bitmap * camera;
                        int multTop3 = saved * camera;

                        int multBottom1 = pane * asset;
                        int multBottom2 = key * asset;
                        int multBottom3 = component * asset;

                        int blendMult = camera * asset;

                        // Same burn formula as the 4-byte buffer overload, with the color bytes
                        // fixed for all pixels.
                        authenticated = (byte)(((multBottom1 + multTop1) <= blendMult ? pane * normTop + authenticated * normBottom : camera * ((multBottom1 + multTop1) - blendMult) / pane + pane * normTop + authenticated * normBottom + 255) >> 8);
                        bitmap = (byte)(((multBottom2 + multTop2) <= blendMult ? key * normTop + bitmap * normBottom : camera * ((multBottom2 + multTop2) - blendMult) / key + key * normTop + bitmap * normBottom + 255) >> 8);
                        saved = (byte)(((multBottom3 + multTop3) <= blendMult ? component * normTop + saved * normBottom : camera * ((multBottom3 + multTop3) - blendMult) / component + component * normTop + saved * normBottom + 255) >> 8);
                        // Union alpha, written to byte 3 together with the three color results.
                        asset = (byte)(camera + asset - ((camera * asset + 0xFF) >> 8));

                        lastVariable[valuesPosition + 4 * i] = authenticated;
                        lastVariable[valuesPosition + 4 * i + 1] = bitmap;
                        lastVariable[valuesPosition + 4 * i + 2] = saved;
                        lastVariable[valuesPosition + 4 * i + 3] = asset;
                    }
                }
            }
        }

        /// <summary>
        /// Blends pixels of a 4-byte source buffer (alpha last) into a 3-byte destination buffer without alpha through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            // normTop is fixed at 255 as the destination alpha, so every destination pixel counts
            // as fully opaque and no alpha is computed or stored.
            byte normTop = 0XFF;

            unchecked
            {
                byte authenticated, bitmap, camera, saved, pane, key, component;

                for (int i = 0; i < variableCache; i++)
                {
                    if (categoryDisposed[parentColor + i] != 0)
                    {
                        pane = variableLength[userDataID + 4 * i];
                        key = variableLength[userDataID + 4 * i + 1];
                        component = variableLength[userDataID + 4 * i + 2];

                        camera = variableLength[userDataID + 4 * i + 3];

                        if (categoryDisposed[parentColor + i] < 0XFF)
                        {
                            camera = (byte)((camera * categoryDisposed[parentColor + i] + 0XFF) >> 8);
                        }

                        if (camera != 0)
                        {
                            // The destination advances 3 bytes per pixel while the source advances
                            // 4 and the mask 1.
                            authenticated = lastVariable[valuesPosition + 3 * i];
                            bitmap = lastVariable[valuesPosition + 3 * i + 1];
                            saved = lastVariable[valuesPosition + 3 * i + 2];

                            // With destination alpha 255, normTop2 is 0, so the source-only term
                            // drops out and only the destination color weighted by 255 − sA
                            // remains outside the joint term.
                            byte normTop2 = (byte)(255 - normTop);
                            byte normTop3 = (byte)(255 - camera);

                            int multTop2 = authenticated * camera;
                            int multTop1 = bitmap * camera;
                            int multTop3 = saved * camera;

                            // Source channels times 255; blendMult is sA × 255 for the same
                            // reason.
                            int multBottom1 = pane * normTop;
                            int multBottom2 = key * normTop;
                            int multBottom3 = component * normTop;

                            int blendMult = camera * normTop;

                            // Opaque byte 200 over 200: 51000 + 51000 > 65025, so 47143 + 255 =
                            // 47398, >> 8 = 185. Source 50 at alpha 128 over destination 50: 12750
                            // + 6400 = 19150 ≤ 32640, so (0 + 50 × 127) >> 8 = 24.
                            authenticated = (byte)(((multBottom1 + multTop2) <= blendMult ? pane * normTop2 + authenticated * normTop3 : camera * ((multBottom1 + multTop2) - blendMult) / pane + pane * normTop2 + authenticated * normTop3 + 255) >> 8);
                            bitmap = (byte)(((multBottom2 + multTop1) <= blendMult ? key * normTop2 + bitmap * normTop3 : camera * ((multBottom2 + multTop1) - blendMult) / key + key * normTop2 + bitmap * normTop3 + 255) >> 8);
                            saved = (byte)(((multBottom3 + multTop3) <= blendMult ? component * normTop2 + saved * normTop3 : camera * ((multBottom3 + multTop3) - blendMult) / component + component * normTop2 + saved * normTop3 + 255) >> 8);

                            // Only the three color bytes change; there is no alpha byte to update.
                            lastVariable[valuesPosition + 3 * i] = authenticated;
                            lastVariable[valuesPosition + 3 * i + 1] = bitmap;
                            lastVariable[valuesPosition + 3 * i + 2] = saved;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blends a single ARGB color into a 3-byte destination buffer without alpha through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal override void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            // The destination counts as opaque here too, with alpha fixed at 255.
            byte normTop = 0XFF;
            byte authenticated, bitmap, saved, camera;
            byte pane, key, component;

            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    // All four components are re-read on every pixel because partial coverage
                    // below scales them in place.
                    camera = (byte)(((variableLength >> 24) & 0xFF));
                    pane = (byte)((variableLength >> 16) & 0xFF);
                    key = (byte)((variableLength >> 8) & 0xFF);
                    component = (byte)(variableLength & 0xFF);

                    // Unlike the other overloads, partial coverage scales the color channels as
                    // well as alpha, each by (c × mask + 255) >> 8; a channel of 200 under mask
                    // 128 becomes 100 before the burn formula uses it.
                    if (userDataID[categoryDisposed + i] < 0XFF)
                    {
                        pane = (byte)((pane * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                        key = (byte)((key * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                        component = (byte)((component * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                        camera = (byte)((camera * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                    }

                    // Zero only when the packed alpha is zero; a nonzero mask keeps it at 1 or
                    // more.
                    if (camera != 0)
                    {
                        authenticated = lastVariable[valuesPosition + 3 * i];
                        bitmap = lastVariable[valuesPosition + 3 * i + 1];
                        saved = lastVariable[valuesPosition + 3 * i + 2];

                        byte normTop2 = (byte)(255 - normTop);
                        byte normTop3 = (byte)(255 - camera);

                        int multTop1 = authenticated * camera;
                        int multTop2 = bitmap * camera;
                        int multTop3 = saved * camera;

                        int multBottom1 = pane * normTop;
                        int multBottom2 = key * normTop;
                        int multBottom3 = component * normTop;

                        int blendMult = camera * normTop;

                        // Formula as in the 3-byte buffer overload, fed with the mask-scaled
                        // channels; only the three color bytes are written.
                        authenticated = (byte)(((multBottom1 + multTop1) <= blendMult ? pane * normTop2 + authenticated * normTop3 : camera * ((multBottom1 + multTop1) - blendMult) / pane + pane * normTop2 + authenticated * normTop3 + 255) >> 8);
                        bitmap = (byte)(((multBottom2 + multTop2) <= blendMult ? key * normTop2 + bitmap * normTop3 : camera * ((multBottom2 + multTop2) - blendMult) / key + key * normTop2 + bitmap * normTop3 + 255) >> 8);
                        saved = (byte)(((multBottom3 + multTop3) <= blendMult ? component * normTop2 + saved * normTop3 : camera * ((multBottom3 + multTop3) - blendMult) / component + component * normTop2 + saved * normTop3 + 255) >> 8);

                        lastVariable[valuesPosition + 3 * i] = authenticated;
                        lastVariable[valuesPosition + 3 * i + 1] = bitmap;
                        lastVariable[valuesPosition + 3 * i + 2] = saved;
                    }
                }
            }
        }

        /// <summary>
        /// Blends pixels of a gray and alpha source buffer into a gray destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal override void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            // The gray destination has no alpha, so normTop fixes it at 255 and the source-only
            // term vanishes.
            byte normTop = 0XFF;

            unchecked
            {
                // Here asset is the source alpha (second byte of each 2-byte source pixel), pane
                // the source gray and authenticated the destination gray.
                byte asset, authenticated, pane;

                for (int i = 0; i < variableCache; i++)
                {
                    if (categoryDisposed[parentColor + i] != 0)
                    {
                        // The source advances 2 bytes per pixel; the destination and mask advance
                        // 1.
                        pane = variableLength[userDataID + 2 * i];
                        asset = variableLength[userDataID + 2 * i + 1];

                        if (categoryDisposed[parentColor + i] < 0XFF)
                        {
                            asset = (byte)((asset * categoryDisposed[parentColor + i] + 0XFF) >> 8);
                        }

                        if (asset != 0)
                        {
                            authenticated = lastVariable[valuesPosition + i];

                            byte normTop2 = (byte)(255 - normTop);
                            byte normTop3 = (byte)(255 - asset);

                            // multTop2 is dest × sA, multTop1 is src × 255 and multTop3 is sA ×
                            // 255, filling the roles of the top, bottom and joint products in the
                            // color overloads.
                            int multTop2 = authenticated * asset;
                            int multTop1 = pane * normTop;
                            int multTop3 = asset * normTop;

                            // An opaque white source over gray 128: 65025 + 32640 > 65025, so 255
                            // × 32640 / 255 = 32640, + 255 = 32895, >> 8 = 128, leaving the gray
                            // unchanged.
                            authenticated = (byte)(((multTop1 + multTop2) <= multTop3 ? pane * normTop2 + authenticated * normTop3 : asset * ((multTop1 + multTop2) - multTop3) / pane + pane * normTop2 + authenticated * normTop3 + 255) >> 8);
                            lastVariable[valuesPosition + i] = authenticated;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blends a single gray and alpha color into a gray destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal override void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte normTop = 0XFF;
            byte authenticated, asset;
            // The gray from the low byte is fixed for all pixels; the alpha from bits 8 to 15 is
            // re-read per pixel because mask scaling overwrites asset.
            byte pane = (byte)(variableLength & 0xFF);

            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    asset = (byte)((variableLength >> 8) & 0xFF);

                    if (userDataID[categoryDisposed + i] < 0XFF)
                    {
                        asset = (byte)((asset * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                    }

                    if (asset != 0)
                    {
                        authenticated = lastVariable[valuesPosition + i];

                        byte normTop2 = (byte)(255 - normTop);
                        byte normTop3 = (byte)(255 - asset);

                        int multTop2 = authenticated * asset;
                        int multTop1 = pane * normTop;
                        int multTop3 = asset * normTop;

                        // Same gray formula as the buffer overload; only the gray byte is written.
                        authenticated = (byte)(((multTop1 + multTop2) <= multTop3 ? pane * normTop2 + authenticated * normTop3 : asset * ((multTop1 + multTop2) - multTop3) / pane + pane * normTop2 + authenticated * normTop3 + 255) >> 8);
                        lastVariable[valuesPosition + i] = authenticated;
                    }
                }
            }
        }

        /// <summary>
        /// Blends pixels of a gray and alpha source buffer into a gray and alpha destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal override void BlendGrayAlpha(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            unchecked
            {
                // summary is the source alpha and pane the source gray; authenticated and asset
                // are the destination gray and alpha.
                byte asset, authenticated, pane, summary;

                for (int i = 0; i < variableCache; i++)
                {
                    if (categoryDisposed[parentColor + i] != 0)
                    {
                        // Both byte arrays hold 2 bytes per pixel, gray then alpha, and the mask
                        // holds 1 per pixel.
                        pane = variableLength[userDataID + 2 * i];
                        summary = variableLength[userDataID + 2 * i + 1];

                        if (categoryDisposed[parentColor + i] < 0XFF)
                        {
                            summary = (byte)((summary * categoryDisposed[parentColor + i] + 0XFF) >> 8);
                        }

                        if (summary != 0)
                        {
                            authenticated = lastVariable[valuesPosition + 2 * i];
                            asset = lastVariable[valuesPosition + 2 * i + 1];

                            // With a real destination alpha the source-only term returns. A
                            // transparent destination with gray 0 under opaque source gray 200
                            // takes the first branch: (200 × 255 + 0) >> 8 = 199, and alpha
                            // becomes 255 + 0 − 0 = 255.
                            byte normTop = (byte)(255 - asset);
                            byte normBottom = (byte)(255 - summary);

                            int multTop2 = authenticated * summary;
                            int multTop1 = pane * asset;
                            int multTop3 = summary * asset;

                            authenticated = (byte)(((multTop1 + multTop2) <= multTop3 ? pane * normTop + authenticated * normBottom : summary * ((multTop1 + multTop2) - multTop3) / pane + pane * normTop + authenticated * normBottom + 255) >> 8);
                            // Union alpha, written to the second byte of the destination pixel.
                            asset = (byte)(summary + asset - ((summary * asset + 0xFF) >> 8));

                            lastVariable[valuesPosition + 2 * i] = authenticated;
                            lastVariable[valuesPosition + 2 * i + 1] = asset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blends a single gray and alpha color into a gray and alpha destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal override void BlendGrayAlpha(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            byte asset, authenticated, summary;
            // The gray from the low byte is fixed for all pixels; the alpha from bits 8 to 15 is
            // re-read per pixel because mask scaling overwrites summary.
            byte pane = (byte)(variableLength & 0xFF);

            for (int i = 0; i < variableCache; i++)
            {
                if (userDataID[categoryDisposed + i] != 0)
                {
                    summary = (byte)((variableLength >> 8) & 0xFF);

                    if (userDataID[categoryDisposed + i] < 0XFF)
                    {
                        summary = (byte)((summary * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                    }

                    if (summary != 0)
                    {
                        authenticated = lastVariable[valuesPosition + 2 * i];
                        asset = lastVariable[valuesPosition + 2 * i + 1];

                        byte normTop = (byte)(255 - asset);
                        byte normBottom = (byte)(255 - summary);

                        int multTop2 = authenticated * summary;
                        int multTop1 = pane * asset;
                        int multTop3 = summary * asset;

                        // Same gray-with-alpha formula as the buffer overload.
                        authenticated = (byte)(((multTop1 + multTop2) <= multTop3 ? pane * normTop + authenticated * normBottom : summary * ((multTop1 + multTop2) - multTop3) / pane + pane * normTop + authenticated * normBottom + 255) >> 8);
                        // Union alpha; both destination bytes are written back below.
                        asset = (byte)(summary + asset - ((summary * asset + 0xFF) >> 8));

                        lastVariable[valuesPosition + 2 * i] = authenticated;
                        lastVariable[valuesPosition + 2 * i + 1] = asset;
                    }
                }
            }
        }
    }
}
