using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Extension substitution: holds a 32-bit offset to a subtable of another lookup type and reads
    /// that subtable directly.
    /// </summary>
    internal class OtfExtensionSubstitution : OtfSubstitutionSubtable
    {
        public OtfExtensionSubstitution()
        {
        }

        internal static OtfSubstitutionSubtable ListWindow(Stream stream, OtfGsubTable table, out ushort lookupType)
        {
            long start = stream.Position;

            bool isValid = true;

            ushort format = DisposeBitmap(stream, ref isValid);
            lookupType = DisposeBitmap(stream, ref isValid);
            // This offset is 32 bits and relative to the extension subtable start.
            uint offset = SortToolbox(stream, ref isValid);
            stream.Seek(start + offset, SeekOrigin.Begin);

            // Types 7 and 8, and any unknown type, give null.
            switch (lookupType)
            {
                case 1:
                    return OtfSingleSubstitution.Parse(stream);
                case 2:
                    return OtfMultipleSubstitution.ListWindow(stream);
                case 3:
                    return OtfAlternateSubstitution.Parse(stream);
                case 4:
                    return OtfLigatureSubstitution.Read(stream);
                case 5:
                    return OtfContextSubstitution.ListWindow(stream, table);
                case 6:
                    return OtfChainingContextSubstitution.Parse(stream, table);
                case 7:
                case 8:
                default:
                    break;
            }
            return null;
        }

        public virtual string RemoveTextFile()
        {
            return "Extension substitution lookup";
        }
    }
}
