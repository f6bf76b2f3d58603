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
    /// Chaining context format 1: rule sets are indexed by the coverage index of the current glyph.
    /// </summary>
    internal class OtfChainingContextSubstitutionFormat1 : OtfChainingContextSubstitution
    {
        private OtfCoverage optionsInstance;

        private OtfChainingContextGlyphRule[][] chainRuleSets;

        internal OtfChainingContextSubstitutionFormat1()
        {
        }

        internal static OtfChainingContextSubstitutionFormat1 Parse(System.IO.Stream lastVariable)
        {
            // Rule set offsets are relative to the subtable start. Rule offsets are relative to
            // their own rule set.
            long num = lastVariable.Position;
            OtfChainingContextSubstitutionFormat1 assemblyToken = new OtfChainingContextSubstitutionFormat1();
            assemblyToken.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref assemblyToken.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref assemblyToken.isValid);
            ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref assemblyToken.isValid);
            ushort[] array = new ushort[(int)num3];
            OtfTable.DisableAssistant(lastVariable, array, ref assemblyToken.isValid);
            if (num2 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num2), System.IO.SeekOrigin.Begin);
                assemblyToken.optionsInstance = OtfCoverage.Read(lastVariable);
            }
            assemblyToken.chainRuleSets = new OtfChainingContextGlyphRule[(int)num3][];
            for (int i = 0; i < num3; i++)
            {
                // A zero offset leaves chainRuleSets[i] null. BatchBuildOptions treats that as an empty
                // rule set.
                if (array[i] != 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array[i]), System.IO.SeekOrigin.Begin);
                    ushort num4 = OtfTable.DisposeBitmap(lastVariable, ref assemblyToken.isValid);
                    ushort[] array2 = new ushort[(int)num4];
                    OtfTable.DisableAssistant(lastVariable, array2, ref assemblyToken.isValid);
                    assemblyToken.chainRuleSets[i] = new OtfChainingContextGlyphRule[(int)num4];
                    for (int j = 0; j < num4; j++)
                    {
                        // Example: a rule set at offset 40 with a rule at offset 6 seeks to start
                        // + 46.
                        lastVariable.Seek(num + (long)((ulong)((int)array[i])) + (long)((ulong)array2[j]), System.IO.SeekOrigin.Begin);
                        assemblyToken.chainRuleSets[i][j] = OtfChainingContextGlyphRule.Parse(lastVariable);
                    }
                }
            }
            return assemblyToken;
        }

        /// <summary>
        /// Walks the glyph run and tries each rule of the current glyph's rule set in order. The
        /// first full match wins. Glyphs with no match are copied unchanged.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] lastVariable)
        {
            List<ushort> list = new List<ushort>(lastVariable.Length);
            for (int i = 0; i < lastVariable.Length; i++)
            {
                bool flag = false;
                int num = this.optionsInstance.IndexOf(lastVariable[i]);
                // A coverage index beyond chainRuleSets means no rule set exists, so the glyph is copied.
                if (num != -1 && num < this.chainRuleSets.Length)
                {
                    OtfChainingContextGlyphRule[] array = this.chainRuleSets[num] ?? new OtfChainingContextGlyphRule[0];
                    foreach (OtfChainingContextGlyphRule commandOptions in array)
                    {
                        int num2 = 0;
                        // The rule's input sequence excludes the current glyph and is compared
                        // from i + 1. A run that ends early leaves num2 short, so the match fails.
                        for (int num3 = i + 1; num3 < lastVariable.Length && num2 < commandOptions.Input.Length; num3++)
                        {
                            if (lastVariable[num3] != commandOptions.Input[num2])
                            {
                                break;
                            }
                            num2++;
                        }
                        if (num2 == commandOptions.Input.Length)
                        {
                            num2 = 0;
                            // Backtrack glyphs are compared outward from i - 1. The first
                            // backtrack entry is the nearest glyph.
                            for (int num3 = i - 1; num3 >= 0 && num2 < commandOptions.Backtrack.Length; num3--)
                            {
                                if (lastVariable[num3] != commandOptions.Backtrack[num2])
                                {
                                    break;
                                }
                                num2++;
                            }
                            if (num2 == commandOptions.Backtrack.Length)
                            {
                                num2 = 0;
                                // Lookahead starts after the whole input sequence. Example: at i =
                                // 2 with two input glyphs, it starts at 5.
                                for (int num3 = i + commandOptions.Input.Length + 1; num3 < lastVariable.Length && num2 < commandOptions.FindPath.Length; num3++)
                                {
                                    if (lastVariable[num3] != commandOptions.FindPath[num2])
                                    {
                                        break;
                                    }
                                    num2++;
                                }
                                if (num2 == commandOptions.FindPath.Length)
                                {
                                    ushort[] updateToolbar = commandOptions.LookupRecords;
                                    ushort[] run = new ushort[commandOptions.Input.Length + 1];
                                    System.Array.Copy(lastVariable, i, run, 0, run.Length);
                                    num2 = 0;
                                    // LookupRecords holds pairs of sequence index and lookup
                                    // index. A trailing odd entry is ignored.
                                    while (num2 + 1 < updateToolbar.Length)
                                    {
                                        ushort num4 = updateToolbar[num2];
                                        ushort num5 = updateToolbar[num2 + 1];
                                        // Sequence index 0 is the current glyph, and n picks input
                                        // glyph n - 1. Indices past the input sequence are skipped.
                                        if (num4 <= commandOptions.Input.Length)
                                        {
                                            run[num4] = this.SubstituteGlyph(num5, run[num4]);
                                        }
                                        num2 += 2;
                                    }
                                    list.AddRange(run);
                                    flag = true;
                                    // Skips the input glyphs. The loop increment then moves past
                                    // the last of them, so the glyph after the match is next.
                                    i += commandOptions.Input.Length;
                                    break;
                                }
                            }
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
        /// A missing lookup index, or an entry that is not an OtfSubstitutionLookup, returns the glyph
        /// unchanged.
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
            return "Chaining context lookup - format 1";
        }
    }
}
