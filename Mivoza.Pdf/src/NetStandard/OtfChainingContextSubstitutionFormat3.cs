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
    internal class OtfChainingContextSubstitutionFormat3 : OtfChainingContextSubstitution
    {
        private OtfCoverage[] backtrackCoverages;

        private OtfCoverage[] inputCoverages;

        private OtfCoverage[] lookaheadCoverages;

        private ushort[] lookupRecords;

        internal OtfChainingContextSubstitutionFormat3()
        {
        }

        internal static OtfChainingContextSubstitutionFormat3 Parse(System.IO.Stream lastVariable)
        {
            // Coverage offsets are relative to this position. All three offset arrays are read
            // before any seek, because they are stored together in the header.
            long num = lastVariable.Position;
            OtfChainingContextSubstitutionFormat3 commandSettings = new OtfChainingContextSubstitutionFormat3();
            commandSettings.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort[] array = new ushort[(int)num2];
            OtfTable.DisableAssistant(lastVariable, array, ref commandSettings.isValid);
            commandSettings.backtrackCoverages = new OtfCoverage[(int)num2];
            ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort[] array2 = new ushort[(int)num3];
            OtfTable.DisableAssistant(lastVariable, array2, ref commandSettings.isValid);
            commandSettings.inputCoverages = new OtfCoverage[(int)num3];
            ushort num4 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            ushort[] array3 = new ushort[(int)num4];
            OtfTable.DisableAssistant(lastVariable, array3, ref commandSettings.isValid);
            commandSettings.lookaheadCoverages = new OtfCoverage[(int)num4];
            ushort num5 = OtfTable.DisposeBitmap(lastVariable, ref commandSettings.isValid);
            // Each substitution record is a pair of sequence index and lookup index, so the array
            // holds twice the record count. Example: 3 records give 6 words.
            commandSettings.lookupRecords = new ushort[num5 * 2];
            OtfTable.DisableAssistant(lastVariable, commandSettings.lookupRecords, ref commandSettings.isValid);
            for (int i = 0; i < num2; i++)
            {
                // A zero offset leaves that coverage null.
                if (array[i] > 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array[i]), System.IO.SeekOrigin.Begin);
                    commandSettings.backtrackCoverages[i] = OtfCoverage.Read(lastVariable);
                }
            }
            for (int j = 0; j < num3; j++)
            {
                if (array2[j] > 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array2[j]), System.IO.SeekOrigin.Begin);
                    commandSettings.inputCoverages[j] = OtfCoverage.Read(lastVariable);
                }
            }
            for (int k = 0; k < num4; k++)
            {
                if (array3[k] > 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array3[k]), System.IO.SeekOrigin.Begin);
                    commandSettings.lookaheadCoverages[k] = OtfCoverage.Read(lastVariable);
                }
            }
            return commandSettings;
        }

        /// <summary>
        /// Tries the single rule at every position. A match emits substitutions, and every other
        /// glyph is copied.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] lastVariable)
        {
            List<ushort> list = new List<ushort>(lastVariable.Length);
            for (int i = 0; i < lastVariable.Length; i++)
            {
                bool flag = false;
                int num = 0;
                // Input coverage includes the current glyph, so matching starts at i itself.
                for (int num2 = i; num2 < lastVariable.Length && num < this.inputCoverages.Length; num2++, num++)
                {
                    if (this.inputCoverages[num].IndexOf(lastVariable[num2]) == -1)
                    {
                        break;
                    }
                }
                if (num == this.inputCoverages.Length)
                {
                    num = 0;
                    // Backtrack coverage index 0 tests the glyph at i - 1, and later indices move
                    // further left.
                    for (int num2 = i - 1; num2 >= 0 && num < this.backtrackCoverages.Length; num2--, num++)
                    {
                        if (this.backtrackCoverages[num].IndexOf(lastVariable[num2]) == -1)
                        {
                            break;
                        }
                    }
                    if (num == this.backtrackCoverages.Length)
                    {
                        num = 0;
                        // Lookahead begins right after the full input sequence. Example: at i = 3
                        // with input length 2, it begins at 5.
                        for (int num2 = i + this.inputCoverages.Length; num2 < lastVariable.Length && num < this.lookaheadCoverages.Length; num2++, num++)
                        {
                            if (this.lookaheadCoverages[num].IndexOf(lastVariable[num2]) == -1)
                            {
                                break;
                            }
                        }
                        if (num == this.lookaheadCoverages.Length)
                        {
                            num = 0;
                            ushort[] run = new ushort[this.inputCoverages.Length];
                            System.Array.Copy(lastVariable, i, run, 0, run.Length);
                            while (num + 1 < this.lookupRecords.Length)
                            {
                                ushort num3 = this.lookupRecords[num];
                                ushort num4 = this.lookupRecords[num + 1];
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
                            i = i + this.inputCoverages.Length - 1;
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
            OtfSubstitutionLookup loader;
            try
            {
                loader = base.OrderConfig.LookupList.Lookups[(int)lookupIndex] as OtfSubstitutionLookup;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return glyph;
            }
            catch (System.IndexOutOfRangeException)
            {
                return glyph;
            }
            return (loader != null) ? (ushort)loader.SubstituteGlyph(glyph) : glyph;
        }

        public override string RemoveTextFile()
        {
            return "Chaining context lookup - format 3";
        }
    }
}
