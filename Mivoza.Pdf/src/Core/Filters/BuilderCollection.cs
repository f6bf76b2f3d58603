using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Decodes JPEG 2000 data from a stream and keeps the duration of the last full decode.
    /// </summary>
    internal class BuilderCollection
    {
        /// <summary>
        /// Both times start equal, so BuildBuilder is zero until a decode sets them.
        /// </summary>
        private DateTime startTime = new DateTime(100);

        private DateTime endTime = new DateTime(100);

        public BuilderCollection()
        {
        }

        /// <summary>
        /// endTime is set only at the end of a full SearchPartition run.
        /// </summary>
        internal TimeSpan BuildBuilder
        {
            get
            {
                return (this.endTime - this.startTime);
            }
        }

        /// <summary>
        /// Runs the JPEG 2000 decoder chain only far enough to learn the output width, height and
        /// component count.
        /// </summary>
        internal void SearchPlugin(System.IO.Stream input, out int width, out int height, out int components)
        {
            startTime = DateTime.Now;

            Resource caStream = new StreamConverter(input);
            LineService parameterList = new LineService(UpdateAspect());

            ContextType jp2Header = new ContextType(caStream);
            // CopyAction reads the file header and sets lastVariable when the input is a JP2 file.
            jp2Header.CopyAction();

            // For a JP2 file the codestream starts after the file header, so the reader is moved
            // to the offset the header reports.
            if (jp2Header.lastVariable)
            {
                caStream.DisconnectOptions(jp2Header.UpdateAspect);
            }

            XmlFileType pi = new XmlFileType();

            ActivatorProvider decoder;
            try
            {
                decoder = new ActivatorProvider(caStream, parameterList, pi);
            }
            catch (IOException e)
            {
                // The IOException is kept as the inner exception.
                throw new Exception("Codestream too short or bad header, unable to decode.", e);
            }

            int numComp = decoder.ListResource;

            ClientService breader = decoder.SaveOptions;

            // One value per codestream component. The array is passed to the dequantizer and to
            // the image stage.
            int[] res = new int[numComp];
            for (int n = 0; n < numComp; n++)
            {
                res[n] = decoder.SelectSolution(n);
            }

            DomainManager hi;
            try
            {
                hi = DomainManager.NavigateEditor(caStream, decoder, parameterList, breader, false, pi);
            }
            catch (IOException e)
            {
                throw new Exception("Error while reading bit stream header or parsing packets.", e);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate bit stream reader.", e);
            }

            DatabaseSite entropyDecoder;
            try
            {
                entropyDecoder = decoder.DeleteDisk(hi, parameterList);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate entropy decoder.", e);
            }

            DirectoryContext roiDeScaler;
            try
            {
                roiDeScaler = (DirectoryContext)decoder.ListCommand(entropyDecoder, parameterList, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate roi de-scaler.", e);
            }

            SymbolList dequantizer;
            try
            {
                dequantizer = (SymbolList)decoder.SaveComponent(roiDeScaler, res, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate dequantizer.", e);
            }

            ResourceInfo invWT;
            try
            {
                invWT = ResourceInfo.SelectCommand(dequantizer, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate inverse wavelet transform.", e);
            }

            int otherPrefBitNum = hi.ReplaceConfig;
            invWT.PublishPath = otherPrefBitNum;

            PaneContext img2b = new PaneContext(new FormStream(invWT, 0), breader, res, parameterList);

            PartitionService output;
            // Colour handling runs only for JP2 files and only when the nocolorspace parameter is
            // "Off"; a plain codestream uses the wavelet output directly.
            if (jp2Header.lastVariable)
            {
                string colorSpace = parameterList.SearchPlugin("nocolorspace");
                // The comparison is case-sensitive, so only "Off" spelled exactly like this
                // enables the colour stages.
                if (colorSpace.Equals("Off"))
                {
                    try
                    {
                        // Each colour stage wraps the output of the one before it, so the order of
                        // these calls matters.
                        BitmapProvider cm = new BitmapProvider(caStream, decoder, parameterList);
                        PartitionService pcm = decoder.UncheckProcess(img2b, cm);
                        PartitionService fs = decoder.DisablePackage(pcm, cm);
                        PartitionService min_max = decoder.QuoteEmulator(fs, cm);
                        PartitionService channel = decoder.NavigateCondition(min_max, cm);

                        output = channel;
                    }
                    catch (Exception)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    output = img2b;
                }
            }
            else
            {
                output = img2b;
            }

            PartitionService lastChainedPPMorGDX = output;
            // Falls back to the wavelet output if the colour chain produced nothing.
            if (output == null)
            {
                lastChainedPPMorGDX = img2b;
            }

            // The size and component count come from the last stage of the chain, not from
            // numComp.
            width = lastChainedPPMorGDX.DeleteAssembly;
            height = lastChainedPPMorGDX.ProcessDrive;
            components = lastChainedPPMorGDX.ReplaceDisk;
        }

        /// <summary>
        /// Decodes into a new PdfBlockStream and returns it.
        /// </summary>
        internal Mivoza.Pdf.Core.PdfBlockStream SearchPartition(System.IO.Stream input, ref int width, ref int height)
        {
            var decoded = new PdfBlockStream();
            SearchPartition(input, decoded, ref width, ref height);
            return decoded;
        }

        /// <summary>
        /// Decodes the image tile by tile into pixels, interleaving components as 8-bit samples.
        /// </summary>
        internal void SearchPartition(System.IO.Stream input, Mivoza.Pdf.Core.PdfStream pixels, ref int imageWidth, ref int imageHeight)
        {
            // The decoder chain is built here the same way as in SearchPlugin. A change to one
            // chain must be made in the other as well.
            startTime = DateTime.Now;

            Resource caStream = new StreamConverter(input);
            LineService parameterList = new LineService(UpdateAspect());

            ContextType jp2Header = new ContextType(caStream);
            jp2Header.CopyAction();

            if (jp2Header.lastVariable)
            {
                caStream.DisconnectOptions(jp2Header.UpdateAspect);
            }

            XmlFileType pi = new XmlFileType();

            ActivatorProvider decoder;
            try
            {
                decoder = new ActivatorProvider(caStream, parameterList, pi);
            }
            catch (IOException e)
            {
                throw new Exception("Codestream too short or bad header, unable to decode.", e);
            }

            int numComp = decoder.ListResource;

            ClientService breader = decoder.SaveOptions;

            int[] res = new int[numComp];
            for (int n = 0; n < numComp; n++)
            {
                res[n] = decoder.SelectSolution(n);
            }

            DomainManager hi;
            try
            {
                hi = DomainManager.NavigateEditor(caStream, decoder, parameterList, breader, false, pi);
            }
            catch (IOException e)
            {
                throw new Exception("Error while reading bit stream header or parsing packets.", e);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate bit stream reader.", e);
            }

            DatabaseSite entropyDecoder;
            try
            {
                entropyDecoder = decoder.DeleteDisk(hi, parameterList);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate entropy decoder.", e);
            }

            DirectoryContext roiDeScaler;
            try
            {
                roiDeScaler = (DirectoryContext)decoder.ListCommand(entropyDecoder, parameterList, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate roi de-scaler.", e);
            }

            SymbolList dequantizer;
            try
            {
                dequantizer = (SymbolList)decoder.SaveComponent(roiDeScaler, res, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate dequantizer.", e);
            }

            ResourceInfo invWT;
            try
            {
                invWT = ResourceInfo.SelectCommand(dequantizer, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate inverse wavelet transform.", e);
            }

            int otherPrefBitNum = hi.ReplaceConfig;
            invWT.PublishPath = otherPrefBitNum;

            PaneContext img2b = new PaneContext(new FormStream(invWT, 0), breader, res, parameterList);

            PartitionService output;
            if (jp2Header.lastVariable)
            {
                string colorSpace = parameterList.SearchPlugin("nocolorspace");
                if (colorSpace.Equals("Off"))
                {
                    try
                    {
                        BitmapProvider cm = new BitmapProvider(caStream, decoder, parameterList);
                        PartitionService pcm = decoder.UncheckProcess(img2b, cm);
                        PartitionService fs = decoder.DisablePackage(pcm, cm);
                        PartitionService min_max = decoder.QuoteEmulator(fs, cm);
                        PartitionService channel = decoder.NavigateCondition(min_max, cm);

                        output = channel;
                    }
                    catch (Exception)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    output = img2b;
                }
            }
            else
            {
                output = img2b;
            }

            PartitionService lastChainedPPMorGDX = output;
            if (output == null)
            {
                lastChainedPPMorGDX = img2b;
            }

            int components = lastChainedPPMorGDX.ReplaceDisk;
            // rowSize is computed in long so large images do not overflow; for example 1000 pixels
            // with 3 components gives 3000 bytes per row.
            long rowSize = (long)lastChainedPPMorGDX.DeleteAssembly * components;

            // The pixel stream is sized to the whole image before any tile is written.
            pixels.SetLength(rowSize * lastChainedPPMorGDX.ProcessDrive);

            // The ref parameters are assigned only after the whole chain is built, so they keep
            // the caller's values if any stage throws.
            imageWidth = lastChainedPPMorGDX.DeleteAssembly;
            imageHeight = lastChainedPPMorGDX.ProcessDrive;

            MethodTable tilesize = lastChainedPPMorGDX.ReduceDrive(null);

            // m counts tiles in visiting order, n in the outer loop and t in the inner one. It is
            // the tile index passed to IncreaseServer and HideComponent.
            int m = 0;
            for (int n = 0; n < tilesize.valuesPosition; n++)
            {
                for (int t = 0; t < tilesize.lastVariable; t++)
                {
                    lastChainedPPMorGDX.PrintTemplate(t, n);

                    int width = lastChainedPPMorGDX.IncreaseServer(m, 0);
                    // Component 0 gives the size used for every component of the tile.
                    int height = lastChainedPPMorGDX.HideComponent(m, 0);

                    // Offsets of the current tile inside the output, taken as the tile origin
                    // minus the image offset divided by subsampling and rounded up.
                    int hoff = lastChainedPPMorGDX.CloneBitmap(0) - (int)Math.Ceiling((float)lastChainedPPMorGDX.EnableActivator / lastChainedPPMorGDX.FreeSelection(0));
                    // For example, an offset of 5 with subsampling 2 gives ceil(2.5) = 3 to
                    // subtract.
                    int voff = lastChainedPPMorGDX.LoadView(0) - (int)Math.Ceiling((float)lastChainedPPMorGDX.DisconnectReference / lastChainedPPMorGDX.TestActivity(0));

                    DiskContext[] blk = new DiskContext[lastChainedPPMorGDX.ReplaceDisk];
                    int[] offset = new int[lastChainedPPMorGDX.ReplaceDisk];
                    int[] maxval = new int[lastChainedPPMorGDX.ReplaceDisk];
                    int[] bitsshift = new int[lastChainedPPMorGDX.ReplaceDisk];
                    for (int i = 0; i < lastChainedPPMorGDX.ReplaceDisk; i++)
                    {
                        blk[i] = new DiskContext();
                        // Level shift back to unsigned samples: for 8 bits the offset is 128 and
                        // the largest value 255.
                        offset[i] = (1 << (lastChainedPPMorGDX.ClosePlugin(0) - 1));
                        maxval[i] = (1 << lastChainedPPMorGDX.ClosePlugin(0)) - 1;
                        bitsshift[i] = lastChainedPPMorGDX.OpenTreeNode(0);
                    }

                    // One buffer holds height samples for each component, interleaved.
                    byte[] bytesBuf = new byte[height * lastChainedPPMorGDX.ReplaceDisk];

                    // k runs from 0 to width - 1, and each pass writes one run of height pixels
                    // into output row voff + k.
                    for (int k = 0; k < width; k++)
                    {
                        // copy tile line segment
                        for (int i = lastChainedPPMorGDX.ReplaceDisk - 1; i >= 0; i--)
                        {
                            blk[i].activeOptions = 0;
                            blk[i].timerAvailable = k;
                            blk[i].categoryDisposed = height;
                            blk[i].userDataID = 1;

                            // Components are requested in reverse order; each block covers one run
                            // of height samples at position k.
                            lastChainedPPMorGDX.UnregisterCommand(blk[i], i);
                        }

                        int[] idx = new int[lastChainedPPMorGDX.ReplaceDisk];
                        for (int i = lastChainedPPMorGDX.ReplaceDisk - 1; i >= 0; i--)
                        {
                            // Reading starts at the last sample of each block and moves backwards
                            // while j counts down.
                            idx[i] = blk[i].parentColor + height - 1;
                        }

                        // j counts down together with idx, so sample j lands at byte j *
                        // components of bytesBuf.
                        for (int j = height - 1; j >= 0; j--)
                        {
                            int[] outComp = new int[lastChainedPPMorGDX.ReplaceDisk];
                            for (int i = lastChainedPPMorGDX.ReplaceDisk - 1; i >= 0; i--)
                            {
                                // Samples are shifted by the fractional bit count, then
                                // level-shifted into the unsigned range.
                                outComp[i] = (blk[i].uriMap[idx[i]--] >> bitsshift[i]) + offset[i];

                                outComp[i] = (outComp[i] < 0) ? 0 : ((outComp[i] > maxval[i]) ? maxval[i] : outComp[i]); // clip dc shifted value to available dynamic range

                                // Other depths are scaled by 255 / 2^bits. For 12 bits, 4095 gives
                                // 254.94, rounded to 255, and for 10 bits, 512 gives 127.5, which
                                // Math.Round takes to the even value 128.
                                if (lastChainedPPMorGDX.ClosePlugin(i) != 8)
                                {
                                    // rescale value to 8 bits
                                    outComp[i] = (int)Math.Round((outComp[i] / Math.Pow(2, lastChainedPPMorGDX.ClosePlugin(i))) * 255.0);
                                }
                            }

                            // For example, j = 2 with 3 components starts at byte 6.
                            int b_index = j * lastChainedPPMorGDX.ReplaceDisk;

                            // Only 1, 3 or 4 components are copied; other counts leave the buffer
                            // zero.
                            switch (lastChainedPPMorGDX.ReplaceDisk)
                            {
                                case 1:
                                    {
                                        bytesBuf[b_index] = (byte)outComp[0];
                                    }
                                    break;

                                case 3:
                                    {
                                        bytesBuf[b_index] = (byte)(outComp[0]);
                                        bytesBuf[b_index + 1] = (byte)(outComp[1]);
                                        bytesBuf[b_index + 2] = (byte)(outComp[2]);
                                    }
                                    break;

                                case 4:
                                    {
                                        bytesBuf[b_index] = (byte)(outComp[0]);
                                        bytesBuf[b_index + 1] = (byte)(outComp[1]);
                                        bytesBuf[b_index + 2] = (byte)(outComp[2]);
                                        bytesBuf[b_index + 3] = (byte)(outComp[3]);
                                    }

                                    break;
                            }
                        }

                        // Each run goes to row voff + k starting at column hoff, counted in bytes
                        // of the interleaved row.
                        long seek = ((long)(voff + k) * rowSize) + (long)hoff * lastChainedPPMorGDX.ReplaceDisk;

                        // Runs that would fall outside the pixel stream are skipped rather than
                        // written.
                        if (seek >= 0 && seek + bytesBuf.Length <= pixels.Length)
                        {
                            pixels.Position = seek;
                            pixels.Write(bytesBuf, 0, bytesBuf.Length);
                        }
                    }

                    // m advances once per tile, after all of the tile's runs are written.
                    m++;
                }
            }

            // endTime is set only when the decode finishes, so a decode that throws leaves the
            // previous value in place.
            this.endTime = DateTime.Now;
        }

        /// <summary>
        /// Default parameter set for the decoder; nocolorspace "Off" turns the colour stages on.
        /// </summary>
        internal LineService UpdateAspect()
        {
            // A new set is built on every call, so changes made to one decoder's parameters do not
            // carry into the next.
            return new LineService
            {
                { "Cverber", "on" }, { "Cer", "on" }, { "Rno_roi", null }, { "IcolorSpacedebug", null }, { "res", "5" }, { "rate", "-1" }, { "nbytes", "-1" }, { "parsing", "on" }, { "ncb_quit", "-1" }, { "l_quit", "-1" }, { "poc_quit", "Off" }, { "m_quit", "-1" }, { "one_tp", "Off" }, { "comp_transf", "on" }, { "cdstr_info", "Off" }, { "nocolorspace", "Off" }, { "colorspace_debug", "Off" }
            };
        }
    }
}
