/*
 * Decodes a wavelet codestream from a stream through a chain of stages: header parsing, bit-stream
 * reading, entropy decoding, region-of-interest de-scaling, dequantization, the inverse wavelet
 * transform and, when enabled, four further component stages. ProcessView builds that chain only
 * to report the final image width, height and component count. RebuildPath builds the same chain
 * and then pulls every tile row by row, writing interleaved 8-bit samples into a block stream.
 * Both start from the option set returned by DisconnectBuilder and record a start time, but only
 * RebuildPath records the end time that CloseAspect subtracts.
 */
using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal class ConditionEditor
    {
        /// <summary>
        /// Start time of the latest decode, set at the top of both ProcessView and RebuildPath.
        /// </summary>
        private DateTime categoryInstance = new DateTime(100L);
        
        /// <summary>
        /// End time, set only at the end of RebuildPath; both fields start at the same 100-tick
        /// value, so CloseAspect is zero before any decode.
        /// </summary>
        private DateTime fontEnabled = new DateTime(100L);

        
        public ConditionEditor()
        {
        }

        /// <summary>
        /// Elapsed time of the last decode. It is only meaningful after RebuildPath has finished,
        /// because ProcessView moves the start time without setting an end time.
        /// </summary>
        internal TimeSpan CloseAspect
        {
            get
            {
                return this.fontEnabled - this.categoryInstance;
            }
        }
        
        /// <summary>
        /// Builds the full stage chain without decoding any samples and reports, from the final
        /// stage, the width in fontEnabled, the height in userDataCollection and the component
        /// count in rootId. Each stage's construction failure is rethrown as an Exception whose
        /// message names that stage.
        /// </summary>
        internal void ProcessView(Stream categoryInstance, out int fontEnabled, out int userDataCollection, out int rootId)
        {
            this.categoryInstance = DateTime.Now;
            
            // One reader over the caller's stream feeds the header probe, the header parser, the
            // bit-stream reader and the component stages, so their reads follow this order from a
            // single stream position.
            ConnectionManager connectionManager = new TextFileInvoker(categoryInstance);
            
            PluginType controlModerator = new PluginType(this.DisconnectBuilder());
            
            // PaneManager probes the start of the stream. When its flag is set, the value it found
            // goes to the reader before the header is parsed, and the same flag later gates the
            // component stages.
            PaneManager entry = new PaneManager(connectionManager);
            entry.CloneServer();
            if (entry.categoryInstance)
            {
                connectionManager.CloseBitmap(entry.DisconnectBuilder);
            }
            OutlineDesigner configName = new OutlineDesigner();
            NodeEventArgs nodeEventArgs;
            // An EndOfStreamException here means the input ended inside the header.
            try
            {
                nodeEventArgs = new NodeEventArgs(connectionManager, controlModerator, configName);
            }
            catch (EndOfStreamException innerException)
            {
                throw new Exception("Codestream too short or bad header, unable to decode.", innerException);
            }
            int deleteReference = nodeEventArgs.DeleteReference;
            
            BookmarkTable bookmarkTable = nodeEventArgs.HidePackage;
            
            // Holds one header value per component, indexed by component number; it is passed to
            // the dequantizer and to the PartitionStream stage.
            int[] array = new int[deleteReference];
            for (int i = 0; i < deleteReference; i++)
            {
                array[i] = nodeEventArgs.DisableToolbar(i);
            }
            MenuItemFactory menuItemFactory;
            // The bit-stream reader reads on from where the header parser stopped. IOException
            // during header reading or packet parsing and ArgumentException at construction get
            // separate messages.
            try
            {
                menuItemFactory = MenuItemFactory.BatchBuildMemory(connectionManager, nodeEventArgs, controlModerator, bookmarkTable, false, configName);
            }
            catch (IOException innerException2)
            {
                throw new Exception("Error while reading bit stream header or parsing packets.", innerException2);
            }
            catch (ArgumentException innerException3)
            {
                throw new Exception("Cannot instantiate bit stream reader.", innerException3);
            }
            QueueInfo entropyDecoder;
            // Each following stage wraps the one built before it: entropy decoder over the
            // bit-stream reader, region-of-interest de-scaler over the entropy decoder,
            // dequantizer over that with the per-component values, and the inverse transform over
            // the dequantizer.
            try
            {
                entropyDecoder = nodeEventArgs.DisposeDatabase(menuItemFactory, controlModerator);
            }
            catch (ArgumentException innerException4)
            {
                throw new Exception("Cannot instantiate entropy decoder.", innerException4);
            }
            ContextQueue roiDeScaler;
            try
            {
                roiDeScaler = nodeEventArgs.BuildProject(entropyDecoder, controlModerator, bookmarkTable);
            }
            catch (ArgumentException innerException5)
            {
                throw new Exception("Cannot instantiate roi de-scaler.", innerException5);
            }
            PcitureLoader dequantizer;
            try
            {
                dequantizer = nodeEventArgs.CheckBitmap(roiDeScaler, array, bookmarkTable);
            }
            catch (ArgumentException innerException6)
            {
                throw new Exception("Cannot instantiate dequantizer.", innerException6);
            }
            MenuItemSet inverseWaveletTransform;
            try
            {
                inverseWaveletTransform = MenuItemSet.AttachProject(dequantizer, bookmarkTable);
            }
            catch (ArgumentException innerException7)
            {
                throw new Exception("Cannot instantiate inverse wavelet transform.", innerException7);
            }
            // The inverse transform receives this value from the bit-stream reader before any
            // sample is pulled through it.
            int wtileHeight = menuItemFactory.OpenActivator;
            inverseWaveletTransform.ExitProcess = wtileHeight;
            // PartitionStream wraps the inverse transform at index 0 and is the final stage
            // whenever the component stages are skipped.
            PartitionStream partitionStream = new PartitionStream(new AspectLoader(inverseWaveletTransform, 0), bookmarkTable, array, controlModerator);
            CommandLoader tagTree;
            // The component stages run only when the probe flag is set and the "nocolorspace"
            // option reads "Off", which is the default from DisconnectBuilder.
            if (entry.categoryInstance && controlModerator.ProcessView("nocolorspace").Equals("Off"))
            {
                try
                {
                    // Four stages chain on PartitionStream, each wrapping the previous result. Any
                    // exception inside them surfaces as a plain Exception with no message and no
                    // inner exception.
                    DeploymentInfo specSetup = new DeploymentInfo(connectionManager, nodeEventArgs, controlModerator);
                    CommandLoader client = nodeEventArgs.DeleteGroup(partitionStream, specSetup);
                    CommandLoader updater = nodeEventArgs.PublishDisk(client, specSetup);
                    CommandLoader casesId = nodeEventArgs.AllocateNode(updater, specSetup);
                    tagTree = nodeEventArgs.SplitTemplate(casesId, specSetup);
                }
                catch (Exception)
                {
                    throw new Exception();
                }
            }
            else
            {
                tagTree = partitionStream;
            }
            // If the stage chain returned null, the plain PartitionStream is used instead.
            CommandLoader whole = tagTree ?? partitionStream;
            fontEnabled = whole.SortEditor;
            userDataCollection = whole.ListConfig;
            rootId = whole.SearchXmlFile;
        }

        
        /// <summary>
        /// Decodes the whole image into fontEnabled, resized to width × components × height bytes
        /// with the components of each pixel interleaved. On return, the incoming values of the ref
        /// parameters are replaced by the width and the height.
        /// </summary>
        internal void RebuildPath(Stream categoryInstance, Mivoza.Pdf.Core.PdfBlockStream fontEnabled, ref int userDataCollection, ref int rootId)
        {
            this.categoryInstance = DateTime.Now;
            ConnectionManager connectionManager = new TextFileInvoker(categoryInstance);
            PluginType controlModerator = new PluginType(this.DisconnectBuilder());
            PaneManager entry = new PaneManager(connectionManager);
            entry.CloneServer();
            if (entry.categoryInstance)
            {
                connectionManager.CloseBitmap(entry.DisconnectBuilder);
            }
            OutlineDesigner configName = new OutlineDesigner();
            NodeEventArgs nodeEventArgs;
            try
            {
                nodeEventArgs = new NodeEventArgs(connectionManager, controlModerator, configName);
            }
            catch (EndOfStreamException innerException)
            {
                throw new Exception("Codestream too short or bad header, unable to decode.", innerException);
            }
            int deleteReference = nodeEventArgs.DeleteReference;
            
            BookmarkTable hidePackage = nodeEventArgs.HidePackage;
            
            int[] array = new int[deleteReference];
            for (int i = 0; i < deleteReference; i++)
            {
                array[i] = nodeEventArgs.DisableToolbar(i);
            }
            MenuItemFactory menuItemFactory;
            try
            {
                menuItemFactory = MenuItemFactory.BatchBuildMemory(connectionManager, nodeEventArgs, controlModerator, hidePackage, false, configName);
            }
            catch (IOException innerException2)
            {
                throw new Exception("Error while reading bit stream header or parsing packets.", innerException2);
            }
            catch (ArgumentException innerException3)
            {
                throw new Exception("Cannot instantiate bit stream reader.", innerException3);
            }
            QueueInfo entropyDecoder;
            try
            {
                entropyDecoder = nodeEventArgs.DisposeDatabase(menuItemFactory, controlModerator);
            }
            catch (ArgumentException innerException4)
            {
                throw new Exception("Cannot instantiate entropy decoder.", innerException4);
            }
            ContextQueue roiDeScaler;
            try
            {
                roiDeScaler = nodeEventArgs.BuildProject(entropyDecoder, controlModerator, hidePackage);
            }
            catch (ArgumentException innerException5)
            {
                throw new Exception("Cannot instantiate roi de-scaler.", innerException5);
            }
            PcitureLoader dequantizer;
            try
            {
                dequantizer = nodeEventArgs.CheckBitmap(roiDeScaler, array, hidePackage);
            }
            catch (ArgumentException innerException6)
            {
                throw new Exception("Cannot instantiate dequantizer.", innerException6);
            }
            MenuItemSet inverseWaveletTransform;
            try
            {
                inverseWaveletTransform = MenuItemSet.AttachProject(dequantizer, hidePackage);
            }
            catch (ArgumentException innerException7)
            {
                throw new Exception("Cannot instantiate inverse wavelet transform.", innerException7);
            }
            int wtileHeight = menuItemFactory.OpenActivator;
            inverseWaveletTransform.ExitProcess = wtileHeight;
            PartitionStream partitionStream = new PartitionStream(new AspectLoader(inverseWaveletTransform, 0), hidePackage, array, controlModerator);
            CommandLoader tagTree;
            if (entry.categoryInstance && controlModerator.ProcessView("nocolorspace").Equals("Off"))
            {
                try
                {
                    DeploymentInfo specSetup = new DeploymentInfo(connectionManager, nodeEventArgs, controlModerator);
                    CommandLoader client = nodeEventArgs.DeleteGroup(partitionStream, specSetup);
                    CommandLoader updater = nodeEventArgs.PublishDisk(client, specSetup);
                    CommandLoader casesId = nodeEventArgs.AllocateNode(updater, specSetup);
                    tagTree = nodeEventArgs.SplitTemplate(casesId, specSetup);
                }
                catch (Exception)
                {
                    throw new Exception();
                }
            }
            else
            {
                tagTree = partitionStream;
            }
            CommandLoader whole = tagTree ?? partitionStream;
            // Both maximumHeight and width hold the component count, which is also the byte count
            // of one pixel. Example: 3 components and 100 pixels across give rowStride 300, and 50
            // rows give a stream length of 15000.
            int maximumHeight = whole.SearchXmlFile;
            int width = maximumHeight;
            int rowStride = whole.SortEditor * width;
            fontEnabled.SetLength((long)(rowStride * whole.ListConfig));
            userDataCollection = whole.SortEditor;
            rootId = whole.ListConfig;
            // The tile grid has fontEnabled rows and categoryInstance columns. tileIndex counts
            // tiles in row-major order, so it matches the (j, l) tile being decoded.
            AddinDictionary imageAreaInTile = whole.JoinDisk(null);
            int tileIndex = 0;
            for (int l = 0; l < imageAreaInTile.fontEnabled; l++)
            {
                int j = 0;
                while (j < imageAreaInTile.categoryInstance)
                {
                    // The tile at column j, row l is selected before its size is read. The tile is
                    // h rows tall and g samples wide, taken from component 0.
                    whole.ResolveDisk(j, l);
                    int h = whole.LoadReference(tileIndex, 0);
                    int g = whole.CheckIcon(tileIndex, 0);
                    // Pixel column and row of the tile in the output, counted from the image
                    // origin and derived from component 0. Both feed streamOffset.
                    int leftMargin = whole.ResolveAssistant(0) - (int)Math.Ceiling(whole.TestVector / (float)whole.AllocateDrive(0));
                    int topMargin = whole.ListProject(0) - (int)Math.Ceiling(whole.ResolveTemplate / (float)whole.SearchControl(0));
                    AddinConverter[] blocks = new AddinConverter[maximumHeight];
                    int[] levelShifts = new int[maximumHeight];
                    int[] maxValues = new int[maximumHeight];
                    int[] fractionBits = new int[maximumHeight];
                    // Level shift and clamp limit come from component 0's bit depth: for 8 bits
                    // the shift is 128 and the maximum is 255. fractionBits are shifted off each
                    // sample first.
                    for (int k = 0; k < maximumHeight; k++)
                    {
                        blocks[k] = new AddinConverter();
                        levelShifts[k] = 1 << whole.DeleteForm(0) - 1;
                        maxValues[k] = (1 << whole.DeleteForm(0)) - 1;
                        fractionBits[k] = whole.ListMemory(0);
                    }
                    byte[] rowBuffer = new byte[g * width];
                    for (int m = 0; m < h; m++)
                    {
                        for (int n = maximumHeight - 1; n >= 0; n--)
                        {
                            // Each block asks for a single row at position (0, m) with width g and
                            // height 1. BatchBuildAssembly then fills it from component n, from
                            // the last component down to the first.
                            blocks[n].syncObjectToken = 0;
                            blocks[n].childId = m;
                            blocks[n].pathPosition = g;
                            blocks[n].parentUrl = 1;
                            whole.BatchBuildAssembly(blocks[n], n);
                        }
                        int[] positions = new int[maximumHeight];
                        for (int c = maximumHeight - 1; c >= 0; c--)
                        {
                            // Each position starts at the row's last sample, at offset previousUri
                            // inside the block's buffer, and is decremented as x walks leftwards.
                            positions[c] = blocks[c].previousUri + g - 1;
                        }
                        for (int x = g - 1; x >= 0; x--)
                        {
                            int[] values = new int[maximumHeight];
                            for (int c = maximumHeight - 1; c >= 0; c--)
                            {
                                // With fractionBits 0 and an 8-bit depth, a raw sample of -128
                                // becomes 0, and a raw 200 becomes 328, which is clamped to 255.
                                values[c] = (blocks[c].parentQuery[positions[c]--] >> fractionBits[c]) + levelShifts[c];
                                values[c] = ((values[c] < 0) ? 0 : ((values[c] > maxValues[c]) ? maxValues[c] : values[c]));
                                // Depths other than 8 are rescaled to 0–255 as value / 2^depth ×
                                // 255, rounded. Example: a 12-bit value of 2048 gives 127.5, which
                                // Math.Round's default to-even rounding turns into 128.
                                if (whole.DeleteForm(c) != 8)
                                {
                                    values[c] = (int)Math.Round(values[c] / Math.Pow(2.0, (double)whole.DeleteForm(c)) * 255.0);
                                }
                            }
                            int pixelOffset = x * width;
                            // Only 1, 3 or 4 components are stored; with any other count the row
                            // buffer stays zero.
                            switch (maximumHeight)
                            {
                                case 1:
                                    rowBuffer[pixelOffset] = (byte)values[0];
                                    break;
                                case 3:
                                    rowBuffer[pixelOffset] = (byte)values[0];
                                    rowBuffer[pixelOffset + 1] = (byte)values[1];
                                    rowBuffer[pixelOffset + 2] = (byte)values[2];
                                    break;
                                case 4:
                                    rowBuffer[pixelOffset] = (byte)values[0];
                                    rowBuffer[pixelOffset + 1] = (byte)values[1];
                                    rowBuffer[pixelOffset + 2] = (byte)values[2];
                                    rowBuffer[pixelOffset + 3] = (byte)values[3];
                                    break;
                            }
                        }
                        // Byte offset of this row in the output. A row that would run past the
                        // stream's end is skipped whole, not truncated.
                        int streamOffset = (topMargin + m) * rowStride + leftMargin * width;
                        if (streamOffset + rowBuffer.Length <= fontEnabled.Length)
                        {
                            fontEnabled.Position = (long)streamOffset;
                            fontEnabled.Write(rowBuffer, 0, rowBuffer.Length);
                        }
                    }
                    j++;
                    tileIndex++;
                }
            }
            // Marks the end of the decode for CloseAspect.
            this.fontEnabled = DateTime.Now;
        }

        
        /// <summary>
        /// Builds the default option set, keyed by name; entries with a null value are present keys
        /// with no value. Of these, only "nocolorspace" is read in this file, and its "Off" lets
        /// the component stages run.
        /// </summary>
        internal PluginType DisconnectBuilder()
        {
            return new PluginType
            {

                {
                    "Cverber",
                    "on"
                },

                {
                    "Cer",
                    "on"
                },

                {
                    "Rno_roi",
                    null
                },

                {
                    "IcolorSpacedebug",
                    null
                },

                {
                    "res",
                    "5"
                },

                {
                    "rate",
                    "-1"
                },

                {
                    "nbytes",
                    "-1"
                },

                {
                    "parsing",
                    "on"
                },

                {
                    "ncb_quit",
                    "-1"
                },

                {
                    "l_quit",
                    "-1"
                },

                {
                    "poc_quit",
                    "Off"
                },

                {
                    "m_quit",
                    "-1"
                },

                {
                    "one_tp",
                    "Off"
                },

                {
                    "comp_transf",
                    "on"
                },

                {
                    "cdstr_info",
                    "Off"
                },

                {
                    "nocolorspace",
                    "Off"
                },

                {
                    "colorspace_debug",
                    "Off"
                }
            };
        }
    }
}
