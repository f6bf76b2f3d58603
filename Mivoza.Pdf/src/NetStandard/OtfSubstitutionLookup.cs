using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One substitution lookup: the subtables it holds are read according to the lookup type.
    /// </summary>
    internal class OtfSubstitutionLookup : OtfLookup
    {
        internal OtfSubstitutionLookup()
        {
        }

        private OtfSubstitutionSubtable[] subtables;

        internal OtfSubstitutionSubtable[] FormatPlugin
        {
            get
            {
                return subtables;
            }
        }
        internal static OtfSubstitutionLookup ListWindow(Stream stream, int length, OtfGsubTable table)
        {
            long start = stream.Position;

            OtfSubstitutionLookup lookup = new OtfSubstitutionLookup();

            // A positive length marks the lookup invalid if it would run past the stream end. Zero
            // or a negative length skips this check.
            if (length > 0)
            {
                lookup.IsValid = start + length <= stream.Length;
            }

            ReadHeader(lookup, stream);

            lookup.subtables = new OtfSubstitutionSubtable[lookup.SubTableOffsets.Length];

            for (int index = 0; index < lookup.SubTableOffsets.Length; index++)
            {
                // Subtable offsets are relative to the lookup start.
                stream.Seek(start + lookup.SubTableOffsets[index], SeekOrigin.Begin);
                ushort lookupType = lookup.LookupType;
                switch (lookupType)
                {
                    // Type 8 and unknown types leave a null slot. SubstituteGlyph and
                    // BatchBuildOptions skip null slots.
                    case 8:
                        continue;
                    case 1:
                        lookup.subtables[index] = OtfSingleSubstitution.Parse(stream);
                        continue;
                    case 2:
                        lookup.subtables[index] = OtfMultipleSubstitution.ListWindow(stream);
                        continue;
                    case 3:
                        lookup.subtables[index] = OtfAlternateSubstitution.Parse(stream);
                        continue;
                    case 4:
                        lookup.subtables[index] = OtfLigatureSubstitution.Read(stream);
                        continue;
                    case 5:
                        lookup.subtables[index] = OtfContextSubstitution.ListWindow(stream, table);
                        continue;
                    case 6:
                        lookup.subtables[index] = OtfChainingContextSubstitution.Parse(stream, table);
                        continue;
                    // Only type 7 leaves the switch and is read as an extension subtable.
                    case 7:
                        break;
                    default:
                        continue;
                }
                ushort extensionType;
                lookup.subtables[index] = OtfExtensionSubstitution.ListWindow(stream, table, out extensionType);
            }

            return lookup;
        }

        /// <summary>
        /// Feeds each subtable's output into the next in order. A subtable that returns -1 passes
        /// -1 on to the rest.
        /// </summary>
        internal int SubstituteGlyph(int glyph)
        {
            int result = glyph;

            for (int index = 0; index < subtables.Length; index++)
            {
                if (subtables[index] != null)
                {
                    result = subtables[index].GetSubstitution(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies subtables in sequence, each one taking the previous result.
        /// </summary>
        internal ushort[] BatchBuildOptions(ushort[] glyphs)
        {
            ushort[] result = glyphs;

            for (int index = 0; index < subtables.Length; index++)
            {
                if (subtables[index] != null)
                {
                    result = subtables[index].GetSubstitutions(result);
                }
            }

            return result;
        }

        public virtual string RemoveTextFile()
        {
            string name = "Unknown lookup type";

            switch (lookupType)
            {
                case 1:
                    name = "Single";
                    break;

                case 2:
                    name = "Multiple";
                    break;

                case 3:
                    name = "Alternate";
                    break;

                case 4:
                    name = "Ligature";
                    break;

                case 5:
                    name = "Context";
                    break;

                case 6:
                    name = "ChainingContext";
                    break;

                case 7:
                    name = "ExtensionSubstitution";
                    break;

                case 8:
                    name = "ReverseChainingContextSingle";
                    break;
            }
            return name;
        }
    }
}
