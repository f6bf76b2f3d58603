namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Normal alpha blending. A pixel is left untouched where its mask value is zero or its source
    /// alpha is zero, so empty coverage or a fully transparent source never writes to the
    /// destination.
    /// </summary>
    internal class NormalCompositor : BlendCompositor
    {
        public NormalCompositor() { }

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
            unchecked
            {
                // Channel bytes are unpacked once per pixel; the 0xFF masks after each shift keep
                // the sign bit of a negative int from leaking into the byte.
                byte asset, authenticated, bitmap, camera, saved, pane, key, component;
                double compatBlit1, compatBlit2, compatBlit3;

                for (int i = 0; i < variableCache; i++)
                {
                    // A zero mask value means no coverage, so the pixel is skipped before any
                    // source or destination is read.
                    if (categoryDisposed[parentColor + i] != 0)
                    {
                        saved = (byte)((variableLength[userDataID + i] >> 24) & 0xFF);

                        // A zero source alpha contributes nothing; skipping here also keeps the
                        // later division by the combined alpha away from zero.
                        if (saved != 0)
                        {
                            // Scales source alpha by coverage in integer math, with +0xFF and >>8
                            // standing in for a division by 255. Example: alpha 255 and mask 255
                            // give (65025 + 255) >> 8 = 255, so full coverage of an opaque source
                            // stays exactly opaque; alpha 128 and mask 128 give (16384 + 255) >> 8
                            // = 64.
                            saved = (byte)((saved * categoryDisposed[parentColor + i] + 0XFF) >> 8);

                            // An effective alpha of 255 replaces the destination outright, source
                            // alpha byte included, which avoids rounding drift in the floating
                            // point path.
                            if (saved == 0xFF)
                            {
                                lastVariable[valuesPosition + i] = variableLength[userDataID + i];
                            }
                            else
                            {
                                pane = (byte)((variableLength[userDataID + i] >> 16) & 0xFF);
                                key = (byte)((variableLength[userDataID + i] >> 8) & 0xFF);
                                component = (byte)(variableLength[userDataID + i] & 0xFF);

                                asset = (byte)((lastVariable[valuesPosition + i] >> 24) & 0xFF);
                                authenticated = (byte)((lastVariable[valuesPosition + i] >> 16) & 0xFF);
                                bitmap = (byte)((lastVariable[valuesPosition + i] >> 8) & 0xFF);
                                camera = (byte)(lastVariable[valuesPosition + i] & 0xFF);

                                compatBlit1 = (double)saved / 0xFF;

                                // An opaque destination keeps alpha 255 and uses the source alpha
                                // directly as the mix weight. Otherwise the result alpha is a + b
                                // − a·b, and the weight becomes source alpha divided by result
                                // alpha so that color stays correct over a partly transparent
                                // backdrop.
                                if (asset != 0xFF)
                                {
                                    compatBlit3 = (double)asset / 0xFF;
                                    // Example: destination alpha 0.5 and source alpha 0.5 give 0.5
                                    // + 0.5 − 0.25 = 0.75, so the weight becomes 0.5 / 0.75 ≈
                                    // 0.667.
                                    compatBlit3 = compatBlit3 + compatBlit1 - compatBlit3 * compatBlit1;
                                    asset = (byte)(compatBlit3 * 0xFF);
                                    // The divisor is at least the source alpha, which is nonzero
                                    // at this point, so the division cannot be by zero and the
                                    // weight stays within 0..1.
                                    compatBlit1 /= compatBlit3;
                                }

                                compatBlit2 = 1 - compatBlit1;

                                // The casts to byte truncate rather than round. Each result is a
                                // convex mix of two bytes, so it stays within 0..255.
                                camera = (byte)(camera * compatBlit2 + component * compatBlit1);
                                bitmap = (byte)(bitmap * compatBlit2 + key * compatBlit1);
                                authenticated = (byte)(authenticated * compatBlit2 + pane * compatBlit1);

                                // The alpha is shifted as a uint so that alpha values of 128 and
                                // above set the top bit without a signed overflow; the unchecked
                                // block keeps the final cast to int from throwing.
                                lastVariable[valuesPosition + i] = (int)((uint)(asset << 24) + (authenticated << 16) + (bitmap << 8) + camera);
                            }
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
            // Color channels of the fixed source are unpacked once outside the loop. The alpha is
            // read again per pixel because the mask scaling overwrites it.
            byte asset, authenticated, bitmap, camera, saved;
            byte compatBlit1 = (byte)((variableLength >> 16) & 0xFF);
            byte compatBlit2 = (byte)((variableLength >> 8) & 0xFF);
            byte compatBlit3 = (byte)(variableLength & 0xFF);

            unchecked
            {
                double compatBlit4, compatBlit5, compatBlit6;

                for (int i = 0; i < variableCache; i++)
                {
                    if (userDataID[categoryDisposed + i] != 0)
                    {
                        saved = (byte)((variableLength >> 24) & 0xFF);

                        if (saved != 0)
                        {
                            // Scales the color's alpha by coverage with the same +0xFF, >>8
                            // approximation of /255 as in the buffer overload.
                            saved = (byte)((saved * userDataID[categoryDisposed + i] + 0XFF) >> 8);
                            if (saved == 0xFF)
                            {
                                // At full effective alpha the packed source color is stored as is,
                                // which also sets the destination alpha to 255.
                                lastVariable[valuesPosition + i] = variableLength;
                            }
                            else
                            {
                                asset = (byte)((lastVariable[valuesPosition + i] >> 24) & 0xFF);
                                authenticated = (byte)((lastVariable[valuesPosition + i] >> 16) & 0xFF);
                                bitmap = (byte)((lastVariable[valuesPosition + i] >> 8) & 0xFF);
                                camera = (byte)(lastVariable[valuesPosition + i] & 0xFF);

                                compatBlit4 = (double)saved / 0xFF;

                                if (asset != 0xFF)
                                {
                                    compatBlit6 = (double)asset / 0xFF;
                                    compatBlit6 = compatBlit6 + compatBlit4 - compatBlit6 * compatBlit4;
                                    asset = (byte)(compatBlit6 * 0xFF);
                                    compatBlit4 /= compatBlit6;
                                }

                                compatBlit5 = 1 - compatBlit4;

                                camera = (byte)(camera * compatBlit5 + compatBlit3 * compatBlit4);
                                bitmap = (byte)(bitmap * compatBlit5 + compatBlit2 * compatBlit4);
                                authenticated = (byte)(authenticated * compatBlit5 + compatBlit1 * compatBlit4);

                                lastVariable[valuesPosition + i] = (int)((uint)(asset << 24) + (authenticated << 16) + (bitmap << 8) + camera);
                            }
                        }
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
                byte fileTree, toast, settings, dialog, i, input, summary, plugin;
                double image, ptr, webidl;

                for (int background = 0; background < variableCache; background++)
                {
                    if (categoryDisposed[parentColor + background] != 0)
                    {
                        // In this layout the source alpha is byte 3 of each 4-byte pixel.
                        i = variableLength[userDataID + 4 * background + 3];

                        if (i != 0)
                        {
                            input = variableLength[userDataID + 4 * background];
                            summary = variableLength[userDataID + 4 * background + 1];
                            plugin = variableLength[userDataID + 4 * background + 2];

                            toast = lastVariable[valuesPosition + 4 * background];
                            settings = lastVariable[valuesPosition + 4 * background + 1];
                            dialog = lastVariable[valuesPosition + 4 * background + 2];
                            fileTree = lastVariable[valuesPosition + 4 * background + 3];

                            // Coverage and alpha are combined in floating point here, not with the
                            // integer >>8 path, so a full mask over an opaque source gives exactly
                            // 1.0 and needs no separate copy branch. Example: mask 255 and alpha
                            // 128 give 255·128/255/255 ≈ 0.502.
                            image = (double)categoryDisposed[parentColor + background] * i / 0xFF / 0xFF;

                            // The result alpha is formed the same way as in the ARGB overloads: a
                            // + b − a·b, with the color weight divided by it.
                            if (fileTree != 0xFF)
                            {
                                webidl = (double)fileTree / 0xFF;
                                webidl = webidl + image - webidl * image;
                                fileTree = (byte)(webidl * 0xFF);
                                image /= webidl;
                            }

                            ptr = 1 - image;

                            dialog = (byte)(dialog * ptr + plugin * image);
                            settings = (byte)(settings * ptr + summary * image);
                            toast = (byte)(toast * ptr + input * image);

                            lastVariable[valuesPosition + 4 * background] = toast;
                            lastVariable[valuesPosition + 4 * background + 1] = settings;
                            lastVariable[valuesPosition + 4 * background + 2] = dialog;
                            lastVariable[valuesPosition + 4 * background + 3] = fileTree;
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
            // The source color is packed as ARGB, but it is written out in the byte order of the
            // destination: red-position byte first and alpha last.
            byte fileTree, toast, settings, dialog, image;
            byte ptr = (byte)((variableLength >> 16) & 0xFF);
            byte webidl = (byte)((variableLength >> 8) & 0xFF);
            byte midi = (byte)(variableLength & 0xFF);

            unchecked
            {
                double G3D, wav, Xm;

                for (int network = 0; network < variableCache; network++)
                {
                    if (userDataID[categoryDisposed + network] != 0)
                    {
                        image = (byte)((variableLength >> 24) & 0xFF);

                        if (image != 0)
                        {
                            // Uses integer scaling with rounding, so a full mask over an alpha of
                            // 255 reaches 255 exactly and takes the direct copy branch.
                            image = (byte)((image * userDataID[categoryDisposed + network] + 0XFF) >> 8);

                            if (image == 0xFF)
                            {
                                lastVariable[valuesPosition + 4 * network] = ptr;
                                lastVariable[valuesPosition + 4 * network + 1] = webidl;
                                lastVariable[valuesPosition + 4 * network + 2] = midi;
                                // The stored alpha is the scaled value, and here that value is
                                // 255.
                                lastVariable[valuesPosition + 4 * network + 3] = image;
                            }
                            else
                            {
                                toast = lastVariable[valuesPosition + 4 * network];
                                settings = lastVariable[valuesPosition + 4 * network + 1];
                                dialog = lastVariable[valuesPosition + 4 * network + 2];
                                fileTree = lastVariable[valuesPosition + 4 * network + 3];

                                G3D = (double)image / 0xFF;

                                if (fileTree != 0xFF)
                                {
                                    Xm = (double)fileTree / 0xFF;
                                    Xm = Xm + G3D - Xm * G3D;
                                    fileTree = (byte)(Xm * 0xFF);
                                    G3D /= Xm;
                                }

                                wav = 1 - G3D;

                                dialog = (byte)(dialog * wav + midi * G3D);
                                settings = (byte)(settings * wav + webidl * G3D);
                                toast = (byte)(toast * wav + ptr * G3D);

                                lastVariable[valuesPosition + 4 * network] = toast;
                                lastVariable[valuesPosition + 4 * network + 1] = settings;
                                lastVariable[valuesPosition + 4 * network + 2] = dialog;
                                lastVariable[valuesPosition + 4 * network + 3] = fileTree;
                            }
                        }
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
            unchecked
            {
                byte fileTree, image, input;
                double summary, plugin;

                for (int toast = 0; toast < variableCache; toast++)
                {
                    if (categoryDisposed[parentColor + toast] != 0)
                    {
                        // Each source pixel is two bytes, gray first and alpha second. The
                        // destination holds only gray, one byte per pixel, so no destination alpha
                        // is kept.
                        image = variableLength[userDataID + 2 * toast + 1];

                        if (image != 0)
                        {
                            input = variableLength[userDataID + 2 * toast];
                            fileTree = lastVariable[valuesPosition + toast];

                            // With no destination alpha, the weight is just coverage times source
                            // alpha. Example: mask 255 and alpha 51 give 0.2, so the result is 80%
                            // destination gray plus 20% source gray.
                            summary = (double)categoryDisposed[parentColor + toast] * image / 0xFF / 0xFF;
                            plugin = 1 - summary;

                            fileTree = (byte)(fileTree * plugin + input * summary);

                            lastVariable[valuesPosition + toast] = fileTree;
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
            byte fileTree;
            // The packed color holds alpha in bits 8..15 and gray in bits 0..7.
            byte image = (byte)((variableLength >> 8) & 0xFF);
            byte input = (byte)(variableLength & 0xFF);

            unchecked
            {
                double summary, plugin;

                for (int toast = 0; toast < variableCache; toast++)
                {
                    // A zero color alpha fails this test on every pixel, so the whole call writes
                    // nothing.
                    if (userDataID[categoryDisposed + toast] != 0 && image != 0)
                    {
                        fileTree = lastVariable[valuesPosition + toast];

                        summary = (double)userDataID[categoryDisposed + toast] * image / 0xFF / 0xFF;
                        plugin = 1 - summary;

                        fileTree = (byte)(fileTree * plugin + input * summary);

                        lastVariable[valuesPosition + toast] = fileTree;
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
                byte fileTree, image, input, summary;
                double plugin, render, feedback;

                for (int toast = 0; toast < variableCache; toast++)
                {
                    if (categoryDisposed[parentColor + toast] != 0)
                    {
                        // The source alpha is the second byte of each two-byte pixel. The
                        // destination uses the same gray and alpha layout.
                        input = variableLength[userDataID + 2 * toast + 1];

                        if (input != 0)
                        {
                            summary = variableLength[userDataID + 2 * toast];
                            fileTree = lastVariable[valuesPosition + 2 * toast];
                            image = lastVariable[valuesPosition + 2 * toast + 1];

                            plugin = (double)categoryDisposed[parentColor + toast] * input / 0xFF / 0xFF;

                            // The destination alpha is merged with a + b − a·b, and the gray
                            // weight is renormalized by that result, as in the color overloads.
                            if (image != 0xFF)
                            {
                                feedback = (double)image / 0xFF;
                                feedback = feedback + plugin - feedback * plugin;
                                image = (byte)(feedback * 0xFF);
                                plugin /= feedback;
                            }

                            render = 1 - plugin;

                            fileTree = (byte)(fileTree * render + summary * plugin);

                            lastVariable[valuesPosition + 2 * toast] = fileTree;
                            lastVariable[valuesPosition + 2 * toast + 1] = image;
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
            byte fileTree, image;
            byte plugin = (byte)((variableLength >> 8) & 0xFF);
            byte image2 = (byte)(variableLength & 0xFF);

            unchecked
            {
                double feedback, image3, input;

                for (int toast = 0; toast < variableCache; toast++)
                {
                    if (userDataID[categoryDisposed + toast] != 0 && plugin != 0)
                    {
                        fileTree = lastVariable[valuesPosition + 2 * toast];
                        image = lastVariable[valuesPosition + 2 * toast + 1];

                        feedback = (double)userDataID[categoryDisposed + toast] * plugin / 0xFF / 0xFF;

                        if (image != 0xFF)
                        {
                            input = (double)image / 0xFF;
                            input = input + feedback - input * feedback;
                            image = (byte)(input * 0xFF);
                            feedback /= input;
                        }

                        image3 = 1 - feedback;

                        fileTree = (byte)(fileTree * image3 + image2 * feedback);

                        lastVariable[valuesPosition + 2 * toast] = fileTree;
                        lastVariable[valuesPosition + 2 * toast + 1] = image;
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
            unchecked
            {
                byte fileTree, image, summary, plugin, feedback, image2, input;
                double render, asset;

                for (int toast = 0; toast < variableCache; toast++)
                {
                    if (categoryDisposed[parentColor + toast] != 0)
                    {
                        // The source alpha is byte 3 of the 4-byte source pixel. The destination
                        // is 3 bytes per pixel with no alpha, so it is treated as opaque and only
                        // the three color bytes are mixed.
                        plugin = variableLength[userDataID + 4 * toast + 3];

                        if (plugin != 0)
                        {
                            feedback = variableLength[userDataID + 4 * toast];
                            image2 = variableLength[userDataID + 4 * toast + 1];
                            input = variableLength[userDataID + 4 * toast + 2];
                            fileTree = lastVariable[valuesPosition + 3 * toast];
                            image = lastVariable[valuesPosition + 3 * toast + 1];
                            summary = lastVariable[valuesPosition + 3 * toast + 2];

                            render = (double)categoryDisposed[parentColor + toast] * plugin / 0xFF / 0xFF;
                            asset = 1 - render;

                            summary = (byte)(summary * asset + input * render);
                            image = (byte)(image * asset + image2 * render);
                            fileTree = (byte)(fileTree * asset + feedback * render);

                            lastVariable[valuesPosition + 3 * toast] = fileTree;
                            lastVariable[valuesPosition + 3 * toast + 1] = image;
                            lastVariable[valuesPosition + 3 * toast + 2] = summary;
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
            byte fileTree, image, summary;
            // The alpha is taken once outside the loop, and the loop test on it skips every pixel
            // when it is zero.
            byte plugin = (byte)((variableLength >> 24) & 0xFF);
            byte feedback = (byte)((variableLength >> 16) & 0xFF);
            byte image2 = (byte)((variableLength >> 8) & 0xFF);
            byte input = (byte)(variableLength & 0xFF);

            unchecked
            {
                double render, asset;

                for (int background = 0; background < variableCache; background++)
                {
                    if (userDataID[categoryDisposed + background] != 0 && plugin != 0)
                    {
                        fileTree = lastVariable[valuesPosition + 3 * background];
                        image = lastVariable[valuesPosition + 3 * background + 1];
                        summary = lastVariable[valuesPosition + 3 * background + 2];

                        // The weight is coverage times color alpha, each scaled from 0..255 to
                        // 0..1. Example: mask 128 and alpha 255 give ≈0.502.
                        render = (double)userDataID[categoryDisposed + background] * plugin / 0xFF / 0xFF;
                        asset = 1 - render;

                        summary = (byte)(summary * asset + input * render);
                        image = (byte)(image * asset + image2 * render);
                        fileTree = (byte)(fileTree * asset + feedback * render);

                        lastVariable[valuesPosition + 3 * background] = fileTree;
                        lastVariable[valuesPosition + 3 * background + 1] = image;
                        lastVariable[valuesPosition + 3 * background + 2] = summary;
                    }
                }
            }
        }
    }
}
