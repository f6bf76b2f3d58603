/*
 * Turns one code's byte program into a GraphicPath. DetachBitmap resets per-glyph state, gets
 * bytes from the DatabaseConverter, runs OpenTreeNode over them and scales the path by the
 * reciprocal of AttachMenuItem. OpenTreeNode decodes inline numbers into one ProjectStream and
 * dispatches operator bytes to private helpers, which read operands and call GraphicPath methods.
 * A second ProjectStream carries values that ProcessPackage writes and PublishRegistry moves back.
 * SearchAssistant and TestDeployment re-enter OpenTreeNode with the same streams, path and
 * dictionary. While ProcessPackage has collection on, three move helpers store offsets in a
 * seven-point buffer instead of drawing.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class StoreManager
    {
        private byte[] previousKeywords; 
        /// <summary>
        /// Supplies the byte programs (DetachCondition, IncreaseReference) and the AttachMenuItem
        /// scale divisor.
        /// </summary>
        private DatabaseConverter childKeywords; 
        /// <summary>
        /// 64 slots written by SortImage and read by RegisterDomain; both ignore indices outside
        /// 0–63.
        /// </summary>
        private double[] addressCollection; 
        /// <summary>
        /// True from ProcessPackage selector 1 until selector 0. While it is set, ClearImage,
        /// SortNetwork and ClearDatabase store offsets in windowHandle instead of drawing.
        /// </summary>
        private bool versionPosition;
        /// <summary>
        /// Indices of programs SearchAssistant is currently running, used to refuse re-entry;
        /// cleared at the start of each DetachBitmap.
        /// </summary>
        private Dictionary<int, int> idLength;
        /// <summary>
        /// Nesting counter for TestDeployment, which returns at once when the count reaches 8.
        /// </summary>
        private int parentGenerator;

        /// <summary>
        /// Seven collected points. ProcessPackage selector 0 adds points 0 and 1 to start the first
        /// curve and uses points 2–6 for the rest of two curves.
        /// </summary>
        private Mivoza.Pdf.Graphics.PdfPoint[] windowHandle;
        
        /// <summary>
        /// Slot for the next collected point. Selector 1 sets it to 0 and selector 2 advances it;
        /// points are stored only for slots 0 to 6.
        /// </summary>
        private int handlerLength;

        internal StoreManager(DatabaseConverter idLength)
        {
            this.childKeywords = idLength;
            this.previousKeywords = new byte[32];
            this.addressCollection = new double[64];
            this.windowHandle = new Mivoza.Pdf.Graphics.PdfPoint[7];
            this.idLength = new Dictionary<int, int>();
        }

        /// <summary>
        /// Returns an empty GlyphDefinition for codes of 256 or more, or when DetachCondition
        /// returns null.
        /// </summary>
        internal GlyphDefinition DetachBitmap(int idLength)
        {
            GlyphDefinition result = new GlyphDefinition();
            if (idLength >= 256)
            {
                return result;
            }

            byte[] array = this.childKeywords.DetachCondition(idLength);
            if (array != null)
            {
                // Resets recursion keys, nesting count and collection state so nothing left over
                // from an earlier glyph carries into this one.
                this.idLength.Clear();
                this.parentGenerator = 0;
                this.versionPosition = false;
                this.handlerLength = 0;

                // The path is seeded with one item of command 1 and two zero coordinates before
                // any operator runs.
                GraphicPathItem initialItem = new GraphicPathItem
                {
                    ItemCommand = 1,
                    Points = new double[2]
                };
                GraphicPath graphicPath = new GraphicPath(initialItem);
                
                // Fresh streams for each glyph. The first holds decoded numbers and operands; the
                // second holds values written by ProcessPackage and read by PublishRegistry.
                ProjectStream idLength2 = new ProjectStream();
                ProjectStream idLength3 = new ProjectStream();
                
                this.OpenTreeNode(array, 0, idLength2, idLength3, graphicPath, this.idLength);
                
                // Scales x and y by 1/AttachMenuItem: with AttachMenuItem 1000, an offset of 500
                // becomes 0.5.
                Mivoza.Pdf.Graphics.PdfMatrix matrix = new Mivoza.Pdf.Graphics.PdfMatrix(1.0 / this.childKeywords.AttachMenuItem, 0.0, 0.0, 1.0 / this.childKeywords.AttachMenuItem, 0.0, 0.0);
                
                graphicPath.DisposeWindow(matrix);
                
                result.ChangeTemplate.Add(graphicPath);
            }
            return result;
        }

        /// <summary>
        /// Walks the bytes once from index 0; the start-index parameter is only passed on to
        /// SearchAssistant. Decoded numbers go to UnregisterResource on the first stream, and the
        /// helpers read them back from there.
        /// </summary>
        private void OpenTreeNode(byte[] idLength, int parentGenerator, ProjectStream previousKeywords, ProjectStream childKeywords, GraphicPath addressCollection, Dictionary<int, int> versionPosition)
        {
            bool flag = true;
            int num = 0;
            double num2 = 0.0;
            for (int i = 0; i < idLength.Length; i++)
            {
                num = (int)idLength[i];
                // One-byte numbers are the byte minus 139: 32 gives -107, 139 gives 0, 246 gives
                // 107.
                if (num >= 32 && num <= 246)
                {
                    num2 = (double)(num - 139);
                    previousKeywords.UnregisterResource(num2);
                    continue;
                }
                // Two-byte positives are (b0-247)*256 + b1 + 108: 247,0 gives 108, and 250,255
                // gives 3*256+255+108 = 1131.
                if (num >= 247 && num <= 250)
                {
                    if (i + 1 < idLength.Length)
                    {
                        int num3 = (int)idLength[i + 1];
                        num2 = (double)((num - 247) * 256 + num3 + 108);
                        previousKeywords.UnregisterResource(num2);
                        i++;
                        continue;
                    }
                    // When the second byte is missing, the operand stream's OpenTreeNode is called
                    // and decoding stops.
                    previousKeywords.OpenTreeNode();
                    break;
                }
                // Two-byte negatives mirror the case above: 251,0 gives -108 and 254,255 gives
                // -1131.
                if (num >= 251 && num <= 254)
                {
                    if (i + 1 < idLength.Length)
                    {
                        int num4 = (int)idLength[i + 1];
                        num2 = (double)(-(num - 251) * 256 - num4 - 108);
                        previousKeywords.UnregisterResource(num2);
                        i++;
                        continue;
                    }
                    previousKeywords.OpenTreeNode();
                    break;
                }
                switch (num)
                {
                    case 1:
                        this.OpenEmulator(previousKeywords);
                        break;
                    // These operators read no operands and draw nothing; values already in the
                    // stream stay there.
                    case 2:
                    case 15:
                    case 16:
                    case 17:
                    case 19:
                    case 20:
                    case 23:
                    case 24:
                    case 25:
                    case 26:
                    case 27:
                    case 29:
                        break;
                    case 3:
                        this.DeleteSelection(previousKeywords);
                        break;
                    case 4:
                        this.ClearDatabase(previousKeywords, addressCollection, ref flag);
                        break;
                    case 5:
                        this.JoinBitmap(previousKeywords, addressCollection);
                        break;
                    case 6:
                        this.DisposeWindow(previousKeywords, addressCollection);
                        break;
                    case 7:
                        this.ExtractDirectory(previousKeywords, addressCollection);
                        break;
                    case 8:
                        this.SaveStore(previousKeywords, addressCollection);
                        break;
                    case 9:
                        this.NavigateClient(previousKeywords, addressCollection);
                        break;
                    case 10:
                        this.SearchAssistant(parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition);
                        break;
                    case 11:
                        this.FormatDatabase();
                        break;
                    // Two-byte operator: the next byte picks the helper and unknown second bytes
                    // are ignored. The i++ below skips that byte whether or not a helper ran.
                    case 12:
                        if (i + 1 < idLength.Length)
                        {
                            switch ((int)idLength[i + 1])
                            {
                                case 1:
                                    this.FormatMenuItem(previousKeywords);
                                    break;
                                case 2:
                                    this.ListWindow(previousKeywords);
                                    break;
                                case 6:
                                    this.TestDeployment(previousKeywords, childKeywords, addressCollection, versionPosition);
                                    break;
                                case 7:
                                    this.ExitDisk(previousKeywords, addressCollection);
                                    break;
                                case 12:
                                    this.EditNode(previousKeywords);
                                    break;
                                case 16:
                                    this.ProcessPackage(previousKeywords, childKeywords, addressCollection);
                                    break;
                                case 17:
                                    this.PublishRegistry(previousKeywords, childKeywords);
                                    break;
                                case 33:
                                    this.RemoveActivator(previousKeywords, addressCollection);
                                    break;
                            }
                        }
                        else
                        {
                            // With no selector byte, only the operand stream's OpenTreeNode is
                            // called.
                            previousKeywords.OpenTreeNode();
                        }
                        i++;
                        break;
                    case 13:
                        this.SearchServer(previousKeywords, addressCollection);
                        break;
                    case 14:
                        this.GenerateWindow(previousKeywords, addressCollection);
                        break;
                    case 18:
                        this.OpenEmulator(previousKeywords);
                        break;
                    case 21:
                        this.ClearImage(previousKeywords, addressCollection, ref flag);
                        break;
                    case 22:
                        this.SortNetwork(previousKeywords, addressCollection, ref flag);
                        break;
                    // Byte 28 carries a big-endian 16-bit signed value: 0xFF,0x38 makes 65336, and
                    // the short cast gives -200.
                    case 28:
                        if (i + 2 < idLength.Length)
                        {
                            num2 = (double)(short)(((int)idLength[i + 1] << 8) + (int)idLength[i + 2]);
                            previousKeywords.UnregisterResource(num2);
                            i += 2;
                        }
                        else
                        {
                            // With fewer than two bytes left, no number is decoded and the operand
                            // stream's OpenTreeNode is called.
                            previousKeywords.OpenTreeNode();
                        }
                        break;
                    case 30:
                        this.ResolveTextFile(previousKeywords, addressCollection);
                        break;
                    case 31:
                        this.ReduceSymbol(previousKeywords, addressCollection);
                        break;
                    default:
                        // Byte 255 carries a big-endian 32-bit value: 0,0,1,0 gives 256. Without
                        // overflow checking, 0xFF,0xFF,0xFF,0xFE wraps to -2.
                        if (num == 255)
                        {
                            if (i + 4 < idLength.Length)
                            {
                                num2 = (double)(((int)idLength[i + 1] << 24) + ((int)idLength[i + 2] << 16) + ((int)idLength[i + 3] << 8) + (int)idLength[i + 4]);
                                previousKeywords.UnregisterResource(num2);
                                i += 4;
                            }
                            else
                            {
                                previousKeywords.OpenTreeNode();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Used for bytes 1 and 18: reads two operands, draws nothing, then calls OpenTreeNode on
        /// the stream.
        /// </summary>
        private void OpenEmulator(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double idLength3 = idLength.QuoteActivity();
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 12 then 2: reads six operands, keeping none for drawing.
        /// </summary>
        private void ListWindow(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            idLength.QuoteActivity();
            double idLength3 = idLength.QuoteActivity();
            double idLength4 = idLength.QuoteActivity();
            double idLength5 = idLength.QuoteActivity();
            double idLength6 = idLength.QuoteActivity();
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 3, and also used by SplitStore and RebuildContext: reads two operands without
        /// drawing.
        /// </summary>
        private void DeleteSelection(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double idLength3 = idLength.QuoteActivity();
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 12 then 1: reads six operands and drops them.
        /// </summary>
        private void FormatMenuItem(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double idLength3 = idLength.QuoteActivity();
            double idLength4 = idLength.QuoteActivity();
            double idLength5 = idLength.QuoteActivity();
            double idLength6 = idLength.QuoteActivity();
            double idLength7 = idLength.QuoteActivity();
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Returns the ceiling of parentGenerator divided by 8: 1 and 8 give 1, 9 gives 2, and 0 or
        /// less gives 0. A non-empty stream first has two operands read through DeleteSelection.
        /// </summary>
        private int SplitStore(ProjectStream idLength, ref int parentGenerator, ref bool previousKeywords)
        {
            int num = 0;
            if (idLength.AddStore > 0)
            {
                this.DeleteSelection(idLength);
            }
            if (parentGenerator > 0)
            {
                num = (parentGenerator - 1) / 8 + 1;
            }
            idLength.OpenTreeNode();
            return num;
        }

        /// <summary>
        /// Computes the same value as SplitStore and handles the stream the same way.
        /// </summary>
        private int RebuildContext(ProjectStream idLength, ref int parentGenerator, ref bool previousKeywords)
        {
            int num = 0;
            if (idLength.AddStore > 0)
            {
                this.DeleteSelection(idLength);
            }
            if (parentGenerator > 0)
            {
                num = (parentGenerator - 1) / 8 + 1;
            }
            idLength.OpenTreeNode();
            return num;
        }

        /// <summary>
        /// Byte 12 then 33: reads two operands and leaves the path unchanged.
        /// </summary>
        private void RemoveActivator(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double idLength2 = idLength.QuoteActivity();
            double idLength3 = idLength.QuoteActivity();
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 13: of the two values read, the second goes to GraphicPath.RebuildContext as its
        /// first argument, with 0 as the second.
        /// </summary>
        private void SearchServer(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double idLength3 = idLength.QuoteActivity();
            double rebuildContext = idLength.QuoteActivity();
            parentGenerator.RebuildContext(rebuildContext, 0.0);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 12 then 7: reads four values and passes the fourth and third to
        /// GraphicPath.RebuildContext in that order; the first two are dropped.
        /// </summary>
        private void ExitDisk(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double idLength4 = idLength.QuoteActivity();
            idLength.QuoteActivity();
            double rebuildContext = idLength.QuoteActivity();
            double idLength5 = idLength.QuoteActivity();
            parentGenerator.RebuildContext(idLength5, rebuildContext);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 21: the second value read becomes X and the first becomes Y. The pair goes to
        /// GraphicPath.SearchServer, or into windowHandle at the current slot while collecting.
        /// </summary>
        private void ClearImage(ProjectStream idLength, GraphicPath parentGenerator, ref bool previousKeywords)
        {
            double rebuildContext = idLength.QuoteActivity();
            double idLength2 = idLength.QuoteActivity();
            // Points are stored only for slots 0–6. Outside that range, or with collection off,
            // the offset goes to the path instead.
            if (this.versionPosition && this.handlerLength >= 0 && this.handlerLength < 7)
            {
                this.windowHandle[this.handlerLength] = new Mivoza.Pdf.Graphics.PdfPoint();
                this.windowHandle[this.handlerLength].X = idLength2;
                this.windowHandle[this.handlerLength].Y = rebuildContext;
            }
            else
            {
                parentGenerator.SearchServer(idLength2, rebuildContext);
            }
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 22: the value read becomes X with Y 0. A stored X passes through a float cast
        /// first.
        /// </summary>
        private void SortNetwork(ProjectStream idLength, GraphicPath parentGenerator, ref bool previousKeywords)
        {
            double dockingPane = idLength.QuoteActivity();
            if (this.versionPosition && this.handlerLength >= 0 && this.handlerLength < 7)
            {
                this.windowHandle[this.handlerLength] = new Mivoza.Pdf.Graphics.PdfPoint();
                this.windowHandle[this.handlerLength].X = (float)dockingPane;
                this.windowHandle[this.handlerLength].Y = 0.0;
            }
            else
            {
                parentGenerator.SearchServer(dockingPane, 0.0);
            }
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 4: the value read becomes Y with X 0, then is stored or passed to
        /// GraphicPath.SearchServer as in ClearImage.
        /// </summary>
        private void ClearDatabase(ProjectStream idLength, GraphicPath parentGenerator, ref bool previousKeywords)
        {
            double rebuildContext = idLength.QuoteActivity();
            if (this.versionPosition && this.handlerLength >= 0 && this.handlerLength < 7)
            {
                this.windowHandle[this.handlerLength] = new Mivoza.Pdf.Graphics.PdfPoint();
                this.windowHandle[this.handlerLength].X = 0.0;
                this.windowHandle[this.handlerLength].Y = rebuildContext;
            }
            else
            {
                parentGenerator.SearchServer(0.0, rebuildContext);
            }
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 5: the second value read is the first argument to GraphicPath.ClearImage, and the
        /// first value read is the second.
        /// </summary>
        private void JoinBitmap(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double rebuildContext = idLength.QuoteActivity();
            double idLength2 = idLength.QuoteActivity();
            parentGenerator.ClearImage(idLength2, rebuildContext);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 6: the value goes to ClearImage as the first argument, with 0 as the second.
        /// </summary>
        private void DisposeWindow(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double rebuildContext = idLength.QuoteActivity();
            parentGenerator.ClearImage(rebuildContext, 0.0);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 7: the value goes to ClearImage as the second argument, with 0 as the first.
        /// </summary>
        private void ExtractDirectory(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double rebuildContext = idLength.QuoteActivity();
            parentGenerator.ClearImage(0.0, rebuildContext);
        }

        /// <summary>
        /// Byte 8: reads six values and passes them to GraphicPath.ClearDatabase in reverse reading
        /// order, last read first.
        /// </summary>
        private void SaveStore(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double rebuildContext = idLength.QuoteActivity();
            double networkMode = idLength.QuoteActivity();
            double logPath = idLength.QuoteActivity();
            double browserVersion = idLength.QuoteActivity();
            double idLength2 = idLength.QuoteActivity();
            double dockingPane = idLength.QuoteActivity();
            parentGenerator.ClearDatabase(dockingPane, idLength2, browserVersion, logPath, networkMode, rebuildContext);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Reads with DetachBitmap and passes values in reading order. While eight or more remain,
        /// six go to ClearDatabase, and the final two go to ClearImage. If AddStore drops by one
        /// per read, 14 values give two ClearDatabase calls (14, 8, 2) and one ClearImage.
        /// </summary>
        private void DetachOutline(ProjectStream idLength, GraphicPath parentGenerator)
        {
            while (idLength.AddStore >= 8)
            {
                double idLength2 = idLength.DetachBitmap();
                double idLength3 = idLength.DetachBitmap();
                double idLength4 = idLength.DetachBitmap();
                double idLength5 = idLength.DetachBitmap();
                double idLength6 = idLength.DetachBitmap();
                double idLength7 = idLength.DetachBitmap();
                parentGenerator.ClearDatabase(idLength2, idLength3, idLength4, idLength5, idLength6, idLength7);
            }
            double rebuildContext = idLength.DetachBitmap();
            double idLength8 = idLength.DetachBitmap();
            parentGenerator.ClearImage(rebuildContext, idLength8);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Reverse of DetachOutline: pairs go to ClearImage while eight or more values remain, then
        /// the last six go to one ClearDatabase call.
        /// </summary>
        private void TestStream(ProjectStream idLength, GraphicPath parentGenerator)
        {
            while (idLength.AddStore >= 8)
            {
                double idLength2 = idLength.DetachBitmap();
                double idLength3 = idLength.DetachBitmap();
                parentGenerator.ClearImage(idLength2, idLength3);
            }
            double idLength4 = idLength.DetachBitmap();
            double idLength5 = idLength.DetachBitmap();
            double idLength6 = idLength.DetachBitmap();
            double idLength7 = idLength.DetachBitmap();
            double idLength8 = idLength.DetachBitmap();
            double idLength9 = idLength.DetachBitmap();
            parentGenerator.ClearDatabase(idLength4, idLength5, idLength6, idLength7, idLength8, idLength9);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// An odd count adds one leading value that becomes the first ClearDatabase argument of the
        /// first group, then resets to 0. Each group of four fills arguments 2, 3, 4 and 6, with
        /// argument 5 fixed at 0. Five values give one call, nine give two.
        /// </summary>
        private void ListCommand(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double idLength2 = 0.0;
            if (idLength.AddStore % 2 == 1)
            {
                idLength2 = idLength.DetachBitmap();
            }
            while (idLength.AddStore >= 4)
            {
                double idLength3 = idLength.DetachBitmap();
                double idLength4 = idLength.DetachBitmap();
                double idLength5 = idLength.DetachBitmap();
                double idLength6 = idLength.DetachBitmap();
                parentGenerator.ClearDatabase(idLength2, idLength3, idLength4, idLength5, 0.0, idLength6);
                idLength2 = 0.0;
            }
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Same grouping as ListCommand, but the leading odd value lands in argument 2. Each group
        /// of four fills arguments 1, 3, 4 and 5, with argument 6 fixed at 0.
        /// </summary>
        private void UpdateComponent(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double idLength2 = 0.0;
            if (idLength.AddStore % 2 == 1)
            {
                idLength2 = idLength.DetachBitmap();
            }
            while (idLength.AddStore >= 4)
            {
                double idLength3 = idLength.DetachBitmap();
                double idLength4 = idLength.DetachBitmap();
                double idLength5 = idLength.DetachBitmap();
                double idLength6 = idLength.DetachBitmap();
                parentGenerator.ClearDatabase(idLength3, idLength2, idLength4, idLength5, idLength6, 0.0);
                idLength2 = 0.0;
            }
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 30: four values read as a, b, c, d become ClearDatabase(0, d, c, b, a, 0).
        /// </summary>
        private void ResolveTextFile(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double idLength2 = idLength.QuoteActivity();
            double networkMode = idLength.QuoteActivity();
            double logPath = idLength.QuoteActivity();
            double browserVersion = idLength.QuoteActivity();
            parentGenerator.ClearDatabase(0.0, browserVersion, logPath, networkMode, idLength2, 0.0);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 31: four values read as a, b, c, d become ClearDatabase(d, 0, c, b, 0, a).
        /// </summary>
        private void ReduceSymbol(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double rebuildContext = idLength.QuoteActivity();
            double networkMode = idLength.QuoteActivity();
            double logPath = idLength.QuoteActivity();
            double dockingPane = idLength.QuoteActivity();
            parentGenerator.ClearDatabase(dockingPane, 0.0, logPath, networkMode, 0.0, rebuildContext);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Twelve values in reading order, split into two ClearDatabase calls of six each.
        /// </summary>
        private void RegisterClient(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double rebuildContext = idLength.DetachBitmap();
            double networkMode = idLength.DetachBitmap();
            double logPath = idLength.DetachBitmap();
            double browserVersion = idLength.DetachBitmap();
            double idLength2 = idLength.DetachBitmap();
            double dockingPane = idLength.DetachBitmap();
            parentGenerator.ClearDatabase(rebuildContext, networkMode, logPath, browserVersion, idLength2, dockingPane);
            
            rebuildContext = idLength.DetachBitmap();
            networkMode = idLength.DetachBitmap();
            logPath = idLength.DetachBitmap();
            browserVersion = idLength.DetachBitmap();
            idLength2 = idLength.DetachBitmap();
            dockingPane = idLength.DetachBitmap();
            parentGenerator.ClearDatabase(rebuildContext, networkMode, logPath, browserVersion, idLength2, dockingPane);
            
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Seven values. The first ClearDatabase call takes values 1–4 as arguments 1, 3, 4 and 5;
        /// the second takes values 5–7 as arguments 1, 3 and 5. Every other argument is 0.
        /// </summary>
        private void ResolveDirectory(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dx1 = idLength.DetachBitmap();
            double dx2 = idLength.DetachBitmap();
            double dy2 = idLength.DetachBitmap();
            double dx3 = idLength.DetachBitmap();
            double dx4 = idLength.DetachBitmap();
            double dx5 = idLength.DetachBitmap();
            double dx6 = idLength.DetachBitmap();
            parentGenerator.ClearDatabase(dx1, 0.0, dx2, dy2, dx3, 0.0);
            parentGenerator.ClearDatabase(dx4, 0.0, dx5, 0.0, dx6, 0.0);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Eleven values. The first ten form five offset pairs. The eleventh goes to x when the
        /// summed x offsets beat the summed y offsets in absolute value, and to y otherwise. Sums
        /// of (50, 10) put it in x; (10, 10) put it in y because the test is strict.
        /// </summary>
        private void DeployLine(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dx1 = idLength.DetachBitmap();
            double dy1 = idLength.DetachBitmap();
            double dx2 = idLength.DetachBitmap();
            double dy2 = idLength.DetachBitmap();
            double dx3 = idLength.DetachBitmap();
            double dy3 = idLength.DetachBitmap();
            double dx4 = idLength.DetachBitmap();
            double dy4 = idLength.DetachBitmap();
            double dx5 = idLength.DetachBitmap();
            double dy5 = idLength.DetachBitmap();
            double num = dx1 + dx2 + dx3 + dx4 + dx5;
            double num2 = dy1 + dy2 + dy3 + dy4 + dy5;
            double num3 = idLength.DetachBitmap();
            double num4 = 0.0;
            double num5 = 0.0;
            if (Math.Abs(num) > Math.Abs(num2))
            {
                num4 = num3;
            }
            else
            {
                num5 = num3;
            }
            parentGenerator.ClearDatabase(dx1, dy1, dx2, dy2, dx3, dy3);
            parentGenerator.ClearDatabase(dx4, dy4, dx5, dy5, num4, num5);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Nine values. The first five fill arguments 1–5 of one ClearDatabase call, and the last
        /// four fill arguments 1, 3, 4 and 5 of the second; the remaining arguments are 0.
        /// </summary>
        private void DisconnectSymbol(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double idLength2 = idLength.DetachBitmap();
            double dy1 = idLength.DetachBitmap();
            double dx2 = idLength.DetachBitmap();
            double idLength3 = idLength.DetachBitmap();
            double idLength4 = idLength.DetachBitmap();
            double dx4 = idLength.DetachBitmap();
            double browserVersion = idLength.DetachBitmap();
            double dockingPane = idLength.DetachBitmap();
            double logPath = idLength.DetachBitmap();
            parentGenerator.ClearDatabase(idLength2, dy1, dx2, idLength3, idLength4, 0.0);
            parentGenerator.ClearDatabase(dx4, 0.0, browserVersion, dockingPane, logPath, 0.0);
            idLength.OpenTreeNode();
        }

        /// <summary>
        /// Byte 9: calls GraphicPath.FormatMenuItem and leaves the operand stream untouched.
        /// GenerateWindow does the same for byte 14.
        /// </summary>
        private void NavigateClient(ProjectStream idLength, GraphicPath parentGenerator)
        {
            parentGenerator.FormatMenuItem();
        }

        private void GenerateWindow(ProjectStream idLength, GraphicPath parentGenerator)
        {
            parentGenerator.FormatMenuItem();
        }

        /// <summary>
        /// Byte 12 then 6: runs the program for one code, calls GraphicPath.RemoveActivator with
        /// the two offsets, then runs the program for a second code. All three steps use the shared
        /// streams, path and recursion dictionary. Nothing runs when either program is null or
        /// fewer than four operands are present.
        /// </summary>
        private void TestDeployment(ProjectStream idLength, ProjectStream parentGenerator, GraphicPath previousKeywords, Dictionary<int, int> childKeywords)
        {
            this.parentGenerator++;
            // Returning once the counter reaches 8 stops nesting at seven running levels.
            if (this.parentGenerator >= 8)
            {
                return;
            }
            this.EnableGroup(idLength, out var text, out var text2, out var rebuildContext, out var idLength2);
            if (text != null && text2 != null)
            {
                // text2 is the program for the third value read and text the one for the fourth;
                // both are run from index 0.
                this.OpenTreeNode(text2, 0, idLength, parentGenerator, previousKeywords, childKeywords);
                previousKeywords.RemoveActivator(rebuildContext, idLength2);
                this.OpenTreeNode(text, 0, idLength, parentGenerator, previousKeywords, childKeywords);
            }
            this.parentGenerator--;
        }

        /// <summary>
        /// Needs at least four values. While five or more remain, DetachBitmap reads one and drops
        /// it, so with five values the first is dropped. The last four are read as x offset, y
        /// offset, base code and accent code, and both programs are fetched with DetachCondition.
        /// </summary>
        private void EnableGroup(ProjectStream idLength, out byte[] accentCharString, out byte[] baseCharString, out double accentX, out double accentY)
        {
            int idLength2 = 0;
            int idLength3 = 0;
            accentX = (accentY = 0.0);
            baseCharString = (accentCharString = null);
            if (idLength.AddStore < 4)
            {
                // With fewer than four values, both arrays stay null and TestDeployment draws
                // nothing.
                return;
            }
            while (idLength.AddStore >= 5)
            {
                idLength.DetachBitmap();
            }
            accentX = idLength.DetachBitmap();
            accentY = idLength.DetachBitmap();
            idLength3 = (int)idLength.DetachBitmap();
            idLength2 = (int)idLength.DetachBitmap();
            accentCharString = this.childKeywords.DetachCondition(idLength2);
            baseCharString = this.childKeywords.DetachCondition(idLength3);
        }

        private void FormatDatabase()
        {
        }

        /// <summary>
        /// Byte 10: reads a program index, runs that program with the same streams and path, then
        /// removes the index. An index already in the dictionary is not re-entered: if program 5
        /// calls 7 and 7 calls 5, the inner call to 5 is skipped.
        /// </summary>
        private void SearchAssistant(int idLength, ProjectStream parentGenerator, ProjectStream previousKeywords, GraphicPath childKeywords, Dictionary<int, int> addressCollection)
        {
            int num = (int)parentGenerator.QuoteActivity();
            if (!addressCollection.ContainsKey(num))
            {
                addressCollection[num] = num;
                // A null program still records and then clears the index, so nothing else changes.
                byte[] array = this.childKeywords.IncreaseReference(num);
                if (array != null)
                {
                    this.OpenTreeNode(array, idLength, parentGenerator, previousKeywords, childKeywords, addressCollection);
                }
                addressCollection.Remove(num);
            }
        }

        /// <summary>
        /// Byte 12 then 16: reads a selector and a count; the count is not used. Selector 1 starts
        /// collection at slot 0, 2 advances the slot, 0 ends collection, and 3 writes 3 to the
        /// second stream. Any other selector only consumes those two values.
        /// </summary>
        private void ProcessPackage(ProjectStream idLength, ProjectStream parentGenerator, GraphicPath previousKeywords)
        {
            int num = (int)idLength.QuoteActivity();
            double idLength2 = idLength.QuoteActivity();
            switch (num)
            {
                case 0:
                    {
                        // Selector 0 reads three more values: the first two go to the second
                        // stream for PublishRegistry, and the third is dropped.
                        int num2 = (int)idLength.QuoteActivity();
                        int num3 = (int)idLength.QuoteActivity();
                        double networkMode = idLength.QuoteActivity();
                        // Curves are built only when the slot index has reached 7.
                        if (this.handlerLength == 7)
                        {
                            double x = this.windowHandle[0].X;
                            double num4 = this.windowHandle[0].Y;
                            // The first curve starts at point 0 plus point 1, so (10, 0) and (5,
                            // 2) give (15, 2); points 2 and 3 supply the other four arguments.
                            double num5 = x + this.windowHandle[1].X;
                            double num6 = num4 + this.windowHandle[1].Y;
                            double x2 = this.windowHandle[2].X;
                            double y = this.windowHandle[2].Y;
                            double x3 = this.windowHandle[3].X;
                            double y2 = this.windowHandle[3].Y;
                            previousKeywords.ClearDatabase(num5, num6, x2, y, x3, y2);
                            // Points 4, 5 and 6 supply the second call unchanged.
                            num5 = this.windowHandle[4].X;
                            num6 = this.windowHandle[4].Y;
                            x2 = this.windowHandle[5].X;
                            y = this.windowHandle[5].Y;
                            x3 = this.windowHandle[6].X;
                            y2 = this.windowHandle[6].Y;
                            previousKeywords.ClearDatabase(num5, num6, x2, y, x3, y2);
                        }
                        // Collection is switched off whether or not curves were built.
                        this.versionPosition = false;
                        this.handlerLength = 0;
                        parentGenerator.UnregisterResource(num2);
                        parentGenerator.UnregisterResource(num3);
                        break;
                    }
                case 1:
                    this.versionPosition = true;
                    this.handlerLength = 0;
                    break;
                case 2:
                    this.handlerLength++;
                    break;
                case 3:
                    parentGenerator.UnregisterResource(3.0);
                    break;
            }
        }

        /// <summary>
        /// Byte 12 then 17: moves one value read from the second stream onto the operand stream, or
        /// writes 0 when the second stream is empty.
        /// </summary>
        private void PublishRegistry(ProjectStream idLength, ProjectStream parentGenerator)
        {
            if (parentGenerator.AddStore > 0)
            {
                double value = parentGenerator.QuoteActivity();
                idLength.UnregisterResource(value);
            }
            else
            {
                idLength.UnregisterResource(0.0);
            }
        }

        /// <summary>
        /// Writes 1 back to the stream when both values read are non-zero, otherwise 0.
        /// </summary>
        private void EditImage(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            if (value != 0.0)
            {
                if (idLength2 != 0.0)
                {
                    idLength.UnregisterResource(1.0);
                    return;
                }
            }
            idLength.UnregisterResource(0.0);
        }

        /// <summary>
        /// Writes 1 back when either value read is non-zero, otherwise 0.
        /// </summary>
        private void ExitAssistant(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            if (value != 0.0 || idLength2 != 0.0)
            {
                idLength.UnregisterResource(1.0);
            }
            else
            {
                idLength.UnregisterResource(0.0);
            }
        }

        /// <summary>
        /// Writes 1 back for a zero value and 0 for any other value.
        /// </summary>
        private void DisableStream(ProjectStream idLength)
        {
            double value = idLength.QuoteActivity();
            if (value != 0.0)
            {
                idLength.UnregisterResource(0.0);
            }
            else
            {
                idLength.UnregisterResource(1.0);
            }
        }

        /// <summary>
        /// Writes 1 back when the two values are equal, otherwise 0; NaN never compares equal, so
        /// it gives 0.
        /// </summary>
        private void RegisterToolbar(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            if (value == idLength2)
            {
                idLength.UnregisterResource(1.0);
            }
            else
            {
                idLength.UnregisterResource(0.0);
            }
        }

        /// <summary>
        /// Reads four values a, b, c, d and writes back d when b &lt;= a, else c. With a 5 and b 3,
        /// the result is d.
        /// </summary>
        private void DisableReference(ProjectStream idLength)
        {
            double add = idLength.QuoteActivity();
            double idLength2 = idLength.QuoteActivity();
            double idLength3 = idLength.QuoteActivity();
            double idLength4 = idLength.QuoteActivity();
            if (idLength2 <= add)
            {
                idLength.UnregisterResource(idLength4);
            }
            else
            {
                idLength.UnregisterResource(idLength3);
            }
        }

        /// <summary>
        /// Reads an index, then a value, and stores the value in that slot. Indices outside 0–63
        /// are ignored, and the int cast truncates 2.9 to 2.
        /// </summary>
        private void SortImage(ProjectStream idLength)
        {
            int num = (int)idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            if (num >= 0 && num < this.addressCollection.Length)
            {
                this.addressCollection[num] = value;
            }
        }

        /// <summary>
        /// Reads an index and writes the stored value back; an index outside 0–63 writes nothing.
        /// </summary>
        private void RegisterDomain(ProjectStream idLength)
        {
            int num = (int)idLength.QuoteActivity();
            if (num >= 0 && num < this.addressCollection.Length)
            {
                idLength.UnregisterResource(this.addressCollection[num]);
            }
        }

        /// <summary>
        /// Writes back the absolute value.
        /// </summary>
        private void DeployView(ProjectStream idLength)
        {
            double value = idLength.QuoteActivity();
            idLength.UnregisterResource(Math.Abs(value));
        }

        /// <summary>
        /// Writes back the sum of the two values.
        /// </summary>
        private void UpdateCondition(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            idLength.UnregisterResource(value + idLength2);
        }

        /// <summary>
        /// Writes back the second value read minus the first: reading 3 then 10 gives 7.
        /// </summary>
        private void CleanResource(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            idLength.UnregisterResource(value - idLength2);
        }

        /// <summary>
        /// Byte 12 then 12: writes back the second value read divided by the first, so reading 4
        /// then 12 gives 3. A zero divisor writes 0 instead of infinity.
        /// </summary>
        private void EditNode(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            if (idLength2 == 0.0)
            {
                idLength.UnregisterResource(0.0);
            }
            else
            {
                idLength.UnregisterResource(value / idLength2);
            }
        }

        /// <summary>
        /// Writes back the negated value.
        /// </summary>
        private void RebuildNetwork(ProjectStream idLength)
        {
            double value = idLength.QuoteActivity();
            idLength.UnregisterResource(-value);
        }

        /// <summary>
        /// Writes back a random value greater than 0 and at most 1; a zero from NextDouble or from
        /// the float cast is replaced by 1.
        /// </summary>
        private void GenerateDockingPane(ProjectStream idLength)
        {
            double idLength2 = (float)new Random().NextDouble();
            if (idLength2 == 0.0)
            {
                idLength2 = 1.0;
            }
            idLength.UnregisterResource(idLength2);
        }

        /// <summary>
        /// Writes back the product of the two values.
        /// </summary>
        private void ExitFile(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            idLength.UnregisterResource(value * idLength2);
        }

        /// <summary>
        /// Writes back the square root through a float cast. Negative input is clamped to 0 first,
        /// so -4 gives 0.
        /// </summary>
        private void AddDevice(ProjectStream idLength)
        {
            double num = idLength.QuoteActivity();
            if (num < 0.0)
            {
                num = 0.0;
            }
            idLength.UnregisterResource((float)Math.Sqrt(num));
        }

        /// <summary>
        /// Reads one value and drops it.
        /// </summary>
        private void EnablePane(ProjectStream idLength)
        {
            idLength.QuoteActivity();
        }

        /// <summary>
        /// Reads two values and writes them back in reading order, the first read going back first.
        /// </summary>
        private void ChangeServer(ProjectStream idLength)
        {
            double idLength2 = idLength.QuoteActivity();
            double value = idLength.QuoteActivity();
            idLength.UnregisterResource(idLength2);
            idLength.UnregisterResource(value);
        }

        /// <summary>
        /// Reads an index n and writes back the element at AddStore - n - 1. An index below 0, or
        /// not below AddStore, becomes 0 and selects the element at AddStore - 1.
        /// </summary>
        private void Allocate(ProjectStream idLength)
        {
            int num = (int)idLength.QuoteActivity();
            if (num < 0 || num >= idLength.AddStore)
            {
                num = 0;
            }
            idLength.UnregisterResource(idLength[idLength.AddStore - num - 1]);
        }

        /// <summary>
        /// Reads a value, then a count, and calls ListWindow(count, value) on the stream only when
        /// the count is positive.
        /// </summary>
        private void AttachPciture(ProjectStream idLength)
        {
            int num = (int)idLength.QuoteActivity();
            int num2 = (int)idLength.QuoteActivity();
            if (num2 > 0)
            {
                idLength.ListWindow(num2, num);
            }
        }

        /// <summary>
        /// Writes back whatever ReplaceBookmark returns.
        /// </summary>
        private void ProcessVector(ProjectStream idLength)
        {
            idLength.UnregisterResource(idLength.ReplaceBookmark());
        }
    }
}
