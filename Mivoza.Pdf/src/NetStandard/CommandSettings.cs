using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using Mivoza.Pdf.IO;
using Mivoza.Pdf.Common;
using Mivoza.Pdf.Tools.Common;
using Mivoza.Pdf.Graphics;
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Fonts.Otf.Tables;
using Mivoza.Pdf.Graphics.Fonts.Woff;
using System.Linq;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Chaining context format 3: one rule given directly as coverage tables for backtrack, input
    /// and lookahead.
    /// </summary>
    internal class CommandSettings : AddinStream
    {
        private FunctionHelper[] propStoreHeader;

        private FunctionHelper[] childUserData;

        private FunctionHelper[] wrapperSet;

        private ushort[] windowCache;

        internal CommandSettings()
        {
        }

        internal static CommandSettings EnableOutline(System.IO.Stream lastVariable)
        {
            // Coverage offsets are relative to this position. All three offset arrays are read
            // before any seek, because they are stored together in the header.
            long num = lastVariable.Position;
            CommandSettings commandSettings = new CommandSettings();
            commandSettings.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort[] array = new ushort[(int)num2];
            OtfTable.DisableAssistant(lastVariable, array, ref commandSettings.isValid);
            commandSettings.propStoreHeader = new FunctionHelper[(int)num2];
            ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort[] array2 = new ushort[(int)num3];
            OtfTable.DisableAssistant(lastVariable, array2, ref commandSettings.isValid);
            commandSettings.childUserData = new FunctionHelper[(int)num3];
            ushort num4 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort[] array3 = new ushort[(int)num4];
            OtfTable.DisableAssistant(lastVariable, array3, ref commandSettings.isValid);
            commandSettings.wrapperSet = new FunctionHelper[(int)num4];
            ushort num5 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            // Each substitution record is a pair of sequence index and lookup index, so the array
            // holds twice the record count. Example: 3 records give 6 words.
            commandSettings.windowCache = new ushort[num5 * 2];
            OtfTable.DisableAssistant(lastVariable, commandSettings.windowCache, ref commandSettings.isValid);
            for (int i = 0; i < num2; i++)
            {
                // A zero offset leaves that coverage null.
                if (array[i] > 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array[i]), System.IO.SeekOrigin.Begin);
                    commandSettings.propStoreHeader[i] = FunctionHelper.ListWindow(lastVariable);
                }
            }
            for (int j = 0; j < num3; j++)
            {
                if (array2[j] > 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array2[j]), System.IO.SeekOrigin.Begin);
                    commandSettings.childUserData[j] = FunctionHelper.ListWindow(lastVariable);
                }
            }
            for (int k = 0; k < num4; k++)
            {
                if (array3[k] > 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array3[k]), System.IO.SeekOrigin.Begin);
                    commandSettings.wrapperSet[k] = FunctionHelper.ListWindow(lastVariable);
                }
            }
            return commandSettings;
        }

        /// <summary>
        /// Tries the single rule at every position. A match emits substitutions, and every other
        /// glyph is copied.
        /// </summary>
        internal override ushort[] BatchBuildOptions(params ushort[] lastVariable)
        {
            List<ushort> list = new List<ushort>(lastVariable.Length);
            for (int i = 0; i < lastVariable.Length; i++)
            {
                bool flag = false;
                int num = 0;
                // Input coverage includes the current glyph, so matching starts at i itself.
                for (int num2 = i; num2 < lastVariable.Length && num < this.childUserData.Length; num2++, num++)
                {
                    if (this.childUserData[num].PublishDrive(lastVariable[num2]) == -1)
                    {
                        break;
                    }
                }
                if (num == this.childUserData.Length)
                {
                    num = 0;
                    // Backtrack coverage index 0 tests the glyph at i - 1, and later indices move
                    // further left.
                    for (int num2 = i - 1; num2 >= 0 && num < this.propStoreHeader.Length; num2--, num++)
                    {
                        if (this.propStoreHeader[num].PublishDrive(lastVariable[num2]) == -1)
                        {
                            break;
                        }
                    }
                    if (num == this.propStoreHeader.Length)
                    {
                        num = 0;
                        // Lookahead begins right after the full input sequence. Example: at i = 3
                        // with input length 2, it begins at 5.
                        for (int num2 = i + this.childUserData.Length; num2 < lastVariable.Length && num < this.wrapperSet.Length; num2++, num++)
                        {
                            if (this.wrapperSet[num].PublishDrive(lastVariable[num2]) == -1)
                            {
                                break;
                            }
                        }
                        if (num == this.wrapperSet.Length)
                        {
                            num = 0;
                            ushort[] run = new ushort[this.childUserData.Length];
                            System.Array.Copy(lastVariable, i, run, 0, run.Length);
                            while (num + 1 < this.windowCache.Length)
                            {
                                ushort num3 = this.windowCache[num];
                                ushort num4 = this.windowCache[num + 1];
                                // Sequence indices are offsets from i in the run. An index past
                                // the end of the run is skipped.
                                if ((int)num3 < run.Length)
                                {
                                    run[num3] = this.SubstituteGlyph(num4, run[num3]);
                                }
                                num += 2;
                            }
                            list.AddRange(run);
                            flag = true;
                            // Subtracts one because the loop increment follows. Example: at i = 3
                            // with input length 2, the next position is 5.
                            i = i + this.childUserData.Length - 1;
                        }
                    }
                }
                if (!flag)
                {
                    list.Add(lastVariable[i]);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Lookup indices outside the list, or entries of another type, return the glyph as it was.
        /// </summary>
        private ushort SubstituteGlyph(ushort lookupIndex, ushort glyph)
        {
            DockingPaneLoader loader;
            try
            {
                loader = base.OrderConfig.DisconnectToolbar.Lookups[(int)lookupIndex] as DockingPaneLoader;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return glyph;
            }
            catch (System.IndexOutOfRangeException)
            {
                return glyph;
            }
            return (loader != null) ? (ushort)loader.EditMenuItem(glyph) : glyph;
        }

        public override string RemoveTextFile()
        {
            return "Chaining context lookup - format 3";
        }
    }
}
