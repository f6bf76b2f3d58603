/*
 * Parses a class-based chaining context substitution subtable and applies it to a run of glyph
 * ids. Parse starts at the stream's current position and reads the header. It then seeks, by
 * offsets relative to that start, to a coverage table, three class definition tables and the rule
 * sets. GetSubstitutions walks the run. For each covered glyph it picks a rule set by input class
 * and checks the input, backtrack and lookahead classes around the glyph. On a match it replaces
 * glyphs through SubstituteGlyph, which looks nested lookups up in the lookup list that the base
 * Parse attaches after this Parse returns.
 */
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
    /// Chaining context format 2: rules match glyph classes from three class definition tables.
    /// </summary>
    internal class OtfChainingContextSubstitutionFormat2 : OtfChainingContextSubstitution
    {
        /// <summary>
        /// Coverage gate; a glyph it does not list is copied unchanged without checking any rule.
        /// </summary>
        private OtfCoverage optionsInstance;

        /// <summary>
        /// Backtrack class definitions, used only for glyphs before the current one.
        /// </summary>
        private OtfClassDefinition childId;

        /// <summary>
        /// Input class definitions; besides matching input glyphs, the current glyph's class value
        /// here is the index of its rule set in timerEnabled.
        /// </summary>
        private OtfClassDefinition optionsCache;

        /// <summary>
        /// Lookahead class definitions, used only for glyphs after the matched input.
        /// </summary>
        private OtfClassDefinition logHandle;

        /// <summary>
        /// Rule sets indexed by input class, each holding rules in file order.
        /// </summary>
        private OtfChainingContextRule[][] timerEnabled;

        internal OtfChainingContextSubstitutionFormat2()
        {
        }

        /// <summary>
        /// A table whose offset is zero is not read and its field stays null; the stream is left
        /// wherever the last read ended, not at the subtable's end.
        /// </summary>
        internal static OtfChainingContextSubstitutionFormat2 Parse(System.IO.Stream lastVariable)
        {
            // All offsets are relative to this start, including rule offsets added on top of their
            // rule set offset.
            long num = lastVariable.Position;
            OtfChainingContextSubstitutionFormat2 partitionSerializer = new OtfChainingContextSubstitutionFormat2();
            // The base Parse rewound over the format word, so it is read again here into
            // filterInitialized.
            partitionSerializer.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref partitionSerializer.isValid);
            // num2 is the coverage offset and num3 the backtrack class offset.
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref partitionSerializer.isValid);
            ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref partitionSerializer.isValid);
            // The header holds offsets for coverage, backtrack classes, input classes and
            // lookahead classes, then the rule set count.
            ushort num4 = OtfTable.DisposeBitmap(lastVariable, ref partitionSerializer.isValid);
            ushort num5 = OtfTable.DisposeBitmap(lastVariable, ref partitionSerializer.isValid);
            ushort num6 = OtfTable.DisposeBitmap(lastVariable, ref partitionSerializer.isValid);
            // The rule set offsets follow the count directly, so they must be read before any Seek
            // moves the stream.
            ushort[] array = new ushort[(int)num6];
            OtfTable.DisableAssistant(lastVariable, array, ref partitionSerializer.isValid);
            if (num2 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num2), System.IO.SeekOrigin.Begin);
                partitionSerializer.optionsInstance = OtfCoverage.Read(lastVariable);
            }
            if (num3 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num3), System.IO.SeekOrigin.Begin);
                partitionSerializer.childId = OtfClassDefinition.Read(lastVariable);
            }
            if (num4 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num4), System.IO.SeekOrigin.Begin);
                partitionSerializer.optionsCache = OtfClassDefinition.Read(lastVariable);
            }
            if (num5 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num5), System.IO.SeekOrigin.Begin);
                partitionSerializer.logHandle = OtfClassDefinition.Read(lastVariable);
            }
            // The outer length equals the stored rule set count, so an input class at or above it
            // has no rule set.
            partitionSerializer.timerEnabled = new OtfChainingContextRule[(int)num6][];
            for (int i = 0; i < num6; i++)
            {
                // A zero rule set offset leaves the entry null. BatchBuildOptions replaces it with
                // an empty set.
                if (array[i] != 0)
                {
                    lastVariable.Seek(num + (long)((ulong)array[i]), System.IO.SeekOrigin.Begin);
                    ushort num7 = OtfTable.DisposeBitmap(lastVariable, ref partitionSerializer.isValid);
                    ushort[] array2 = new ushort[(int)num7];
                    OtfTable.DisableAssistant(lastVariable, array2, ref partitionSerializer.isValid);
                    partitionSerializer.timerEnabled[i] = new OtfChainingContextRule[(int)num7];
                    for (int j = 0; j < num7; j++)
                    {
                        // Example: a rule set at offset 48 whose rule offset is 4 puts the rule at
                        // start + 52.
                        lastVariable.Seek(num + (long)((ulong)array[i]) + (long)((ulong)array2[j]), System.IO.SeekOrigin.Begin);
                        partitionSerializer.timerEnabled[i][j] = OtfChainingContextRule.Parse(lastVariable);
                    }
                }
            }
            return partitionSerializer;
        }

        /// <summary>
        /// As in format 1, but glyphs are compared by class value instead of glyph id, and the
        /// first matching rule wins.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] lastVariable)
        {
            List<ushort> list = new List<ushort>(lastVariable.Length);
            for (int i = 0; i < lastVariable.Length; i++)
            {
                bool flag = false;
                // Only the -1 test matters here; unlike format 1, the coverage index does not
                // choose the rule set.
                int num = this.optionsInstance.IndexOf(lastVariable[i]);
                // Coverage decides whether the glyph is considered at all. The rule set is then
                // picked by the glyph's input class.
                if (num != -1)
                {
                    int num2 = this.optionsCache.GetClass(lastVariable[i]);
                    // Classes outside the rule set array are copied unchanged instead of raising
                    // an index error.
                    if (num2 != -1 && num2 < this.timerEnabled.Length)
                    {
                        // A null entry, left by a zero offset, is treated as a set with no rules.
                        OtfChainingContextRule[] array = this.timerEnabled[num2] ?? new OtfChainingContextRule[0];
                        foreach (OtfChainingContextRule processQueue in array)
                        {
                            // num3 counts matched entries and num4 is the run position being
                            // compared.
                            int num3 = 0;
                            int num4 = i + 1;
                            // Input classes are compared from i + 1. num2 is reused for each class
                            // lookup here.
                            while (num4 < lastVariable.Length && num3 < processQueue.Input.Length)
                            {
                                num2 = this.optionsCache.GetClass(lastVariable[num4]);
                                if (num2 != processQueue.Input[num3])
                                {
                                    break;
                                }
                                num4++;
                                num3++;
                            }
                            // A run that ends before all input classes are compared leaves num3
                            // short, so the rule fails.
                            if (num3 == processQueue.Input.Length)
                            {
                                num3 = 0;
                                // num3 only advances after a successful comparison, so after a
                                // break it holds the number of entries that matched.
                                for (num4 = i - 1; num4 >= 0 && num3 < processQueue.Backtrack.Length; num4--, num3++)
                                {
                                    // Backtrack classes use the backtrack class table, read
                                    // backward from i - 1.
                                    num2 = this.childId.GetClass(lastVariable[num4]);
                                    if (num2 != processQueue.Backtrack[num3])
                                    {
                                        break;
                                    }
                                }
                                if (num3 == processQueue.Backtrack.Length)
                                {
                                    num3 = 0;
                                    // Lookahead classes use their own table and begin right after
                                    // the input sequence.
                                    for (num4 = i + processQueue.Input.Length + 1; num4 < lastVariable.Length && num3 < processQueue.FindPath.Length; num4++, num3++)
                                    {
                                        num2 = this.logHandle.GetClass(lastVariable[num4]);
                                        if (num2 != processQueue.FindPath[num3])
                                        {
                                            break;
                                        }
                                    }
                                    if (num3 == processQueue.FindPath.Length)
                                    {
                                        // Flat pairs of sequence index and lookup index, as read
                                        // by OtfChainingContextRule.Parse.
                                        ushort[] updateToolbar = processQueue.UpdateToolbar;
                                        // A full input match implies i + Input.Length is inside
                                        // the run, so the copy cannot overrun. Example: two input
                                        // classes copy three glyphs starting at i.
                                        ushort[] run = new ushort[processQueue.Input.Length + 1];
                                        System.Array.Copy(lastVariable, i, run, 0, run.Length);
                                        num3 = 0;
                                        // Stops once fewer than two entries remain, so a trailing
                                        // odd entry is ignored.
                                        while (num3 + 1 < updateToolbar.Length)
                                        {
                                            ushort num5 = updateToolbar[num3];
                                            ushort num6 = updateToolbar[num3 + 1];
                                            // Index 0 is the current glyph; indices beyond the
                                            // input sequence are skipped. Records are applied in
                                            // order, so a later record on the same index sees the
                                            // earlier result.
                                            if (num5 <= processQueue.Input.Length)
                                            {
                                                run[num5] = this.SubstituteGlyph(num6, run[num5]);
                                            }
                                            num3 += 2;
                                        }
                                        // The possibly changed run replaces the matched glyphs in
                                        // the output.
                                        list.AddRange(run);
                                        flag = true;
                                        // Together with the loop increment, this resumes after the
                                        // matched input. Example: a match at i = 4 with one input
                                        // class resumes at 6.
                                        i += processQueue.Input.Length;
                                        // Later rules in the set are not tried once one has
                                        // matched.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // No rule matched, or the glyph was not covered, so it passes through as is.
                if (!flag)
                {
                    list.Add(lastVariable[i]);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Bad lookup indices or entries of another type pass the glyph through unchanged.
        /// </summary>
        private ushort SubstituteGlyph(ushort lookupIndex, ushort glyph)
        {
            OtfSubstitutionLookup loader;
            try
            {
                // Resolves against the lookup list that the base Parse stores in OrderConfig. An
                // out-of-range index raises one of the caught exceptions instead of being
                // bounds-checked first.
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
            // Only the single-glyph SubstituteGlyph of the nested lookup is used, so each record
            // changes exactly one glyph.
            return (loader != null) ? (ushort)loader.SubstituteGlyph(glyph) : glyph;
        }

        /// <summary>
        /// Returns a fixed descriptive label that differs from the base and format 1 labels only in
        /// naming format 2.
        /// </summary>
        public override string RemoveTextFile()
        {
            return "Chaining context lookup - format 2";
        }
    }
}
