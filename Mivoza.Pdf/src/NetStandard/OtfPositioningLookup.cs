/*
 * Dispatches a GPOS lookup's subtables to type-specific readers and parses the mark attachment
 * subtables and their mark arrays. OtfPositioningLookup.Read gets the lookup header through
 * ReadHeader, seeks to each subtable offset from the lookup's start, and switches on LookupType.
 * Type 9 goes through OtfExtensionPositioning, which follows a uint offset and switches again on
 * the inner type it reads. The mark-to-base, mark-to-ligature and mark-to-mark readers take header
 * fields first, then seek to offsets from the subtable start. Before allocating anchor-offset
 * arrays, they return early with isValid false if the counts need more bytes than remain in the
 * stream.
 */
using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Unwraps an extension subtable and returns the positioning subtable it points to, not an
    /// extension object.
    /// </summary>
    internal class OtfExtensionPositioning : OtfSubstitutionSubtable
    {
        public OtfExtensionPositioning() { }

        /// <summary>
        /// Expects the stream at the extension subtable's start. The inner lookup type is returned
        /// through variableCache whatever the switch below decides.
        /// </summary>
        internal static OtfPositioningSubtable Read(Stream lastVariable, OtfVariationInstance valuesPosition, out ushort variableCache) {
            long tableStart = lastVariable.Position;
            bool isValid = true;
            ushort format = OtfTable.DisposeBitmap(lastVariable, ref isValid);
            variableCache = OtfTable.DisposeBitmap(lastVariable, ref isValid);
            // The uint offset is added to the extension subtable's own start, so it can reach
            // beyond the 16-bit offsets used elsewhere.
            uint extensionOffset = OtfTable.SortToolbox(lastVariable, ref isValid);
            lastVariable.Seek(tableStart + extensionOffset, SeekOrigin.Begin);
            // Types 1 to 8 use the same readers as the lookup itself; type 9 and any unknown type
            // return null, so nested extensions are not followed.
            switch(variableCache) {
                case 1:
                return OtfSinglePositioning.ListWindow(lastVariable);
                case 2:
                return OtfPairPositioning.Parse(lastVariable);
                case 3:
                return OtfCursivePositioning.ListWindow(lastVariable);
                case 4:
                return OtfMarkToBasePositioning.Read(lastVariable);
                case 5:
                return OtfMarkToLigaturePositioning.Read(lastVariable);
                case 6:
                return OtfMarkToMarkPositioning.Read(lastVariable);
                case 7:
                return OtfContextPositioning.ListWindow(lastVariable, valuesPosition);
                case 8:
                return OtfChainingContextPositioning.Read(lastVariable, valuesPosition);
                case 9:
                default:
                break;
            }
            return null;
        }

        public virtual string RemoveTextFile() {
            return "Extension positioning lookup";
        }
    }
    internal class OtfPositioningSubtable : OtfTable
    {
        public OtfPositioningSubtable() { }
    }
    /// <summary>
    /// Holds one GPOS lookup and its parsed subtables, one per offset read by ReadHeader.
    /// </summary>
    internal class OtfPositioningLookup : OtfLookup
    {
        /// <summary>
        /// Parallel to SubTableOffsets; an entry stays null when the lookup type is not handled or
        /// its reader returned null.
        /// </summary>
        private OtfPositioningSubtable[] keywordsInstance;

        internal OtfPositioningLookup() { }

        internal OtfPositioningSubtable[] FormatPlugin {
            get {
                return keywordsInstance;
            }
        }

        /// <summary>
        /// The stream must start at the lookup. When valuesPosition is positive, IsValid records
        /// whether that many bytes fit: listStart 1000, valuesPosition 200 and a stream length of
        /// 1100 give false.
        /// </summary>
        internal static OtfPositioningLookup Read(Stream lastVariable, int valuesPosition, OtfVariationInstance variableCache) {
            long listStart = lastVariable.Position;
            OtfPositioningLookup lookup = new OtfPositioningLookup();
            if(valuesPosition > 0) {
                lookup.IsValid = listStart + valuesPosition <= lastVariable.Length;
            }
            // ReadHeader must run before the array is allocated, because it supplies LookupType
            // and SubTableOffsets.
            ReadHeader(lookup, lastVariable);
            lookup.keywordsInstance = new OtfPositioningSubtable[lookup.SubTableOffsets.Length];
            for(int i = 0; i < lookup.SubTableOffsets.Length; i++) {
                // Subtable offsets are measured from the lookup's start, and each subtable begins
                // with a fresh seek, whatever position the previous reader left behind.
                lastVariable.Seek(listStart + lookup.SubTableOffsets[i], SeekOrigin.Begin);
                ushort lookupType = lookup.LookupType;
                switch(lookupType) {
                    case 1:
                    lookup.keywordsInstance[i] = OtfSinglePositioning.ListWindow(lastVariable);
                    break;
                    case 2:
                    lookup.keywordsInstance[i] = OtfPairPositioning.Parse(lastVariable);
                    break;
                    case 3:
                    lookup.keywordsInstance[i] = OtfCursivePositioning.ListWindow(lastVariable);
                    break;
                    case 4:
                    lookup.keywordsInstance[i] = OtfMarkToBasePositioning.Read(lastVariable);
                    break;
                    case 5:
                    lookup.keywordsInstance[i] = OtfMarkToLigaturePositioning.Read(lastVariable);
                    break;
                    case 6:
                    lookup.keywordsInstance[i] = OtfMarkToMarkPositioning.Read(lastVariable);
                    break;
                    case 7:
                    lookup.keywordsInstance[i] = OtfContextPositioning.ListWindow(lastVariable, variableCache);
                    break;
                    case 8:
                    lookup.keywordsInstance[i] = OtfChainingContextPositioning.Read(lastVariable, variableCache);
                    break;
                    case 9:
                    ushort extensionType;
                    // For type 9, the subtable stored here is the inner one, so this array holds
                    // concrete positioning classes and never extension objects.
                    lookup.keywordsInstance[i] = OtfExtensionPositioning.Read(lastVariable, variableCache, out extensionType);
                    break;
                }
            }
            return lookup;
        }

        public virtual string RemoveTextFile() {
            return "Unknown lookup type";
        }
    }
    /// <summary>
    /// Nine constants valued 1 through 9, the same values the lookup-type switches dispatch on.
    /// </summary>
    internal class GposLookupType
    {
        internal const ushort lastVariable = 0x1;
        internal const ushort valuesPosition = 0x2;
        internal const ushort variableCache = 0x3;
        internal const ushort variableLength = 0x4;
        internal const ushort userDataID = 0x5;
        internal const ushort categoryDisposed = 0x6;
        internal const ushort parentColor = 0x7;
        internal const ushort nodePosition = 0x8;
        internal const ushort sessionCollection = 0x9;
        public GposLookupType() { }
    }
    /// <summary>
    /// Reads a mark array: a count followed by mark records whose anchor offsets are measured from
    /// the array start.
    /// </summary>
    internal class OtfMarkArray : OtfTable
    {
        public OtfMarkArray() { }

        internal static OtfMarkRecord[] Read(Stream lastVariable) {
            OtfMarkRecord[] records = null;
            bool isValid = true;
            // Captured before the count is read, so every record resolves its anchor from the
            // array's first byte.
            uint arrayStart = (uint)lastVariable.Position;
            ushort recordCount = OtfTable.DisposeBitmap(lastVariable, ref isValid);
            records = new OtfMarkRecord[recordCount];
            // Records are read one after another from the running position; a count of zero yields
            // an empty array.
            for(ushort i = 0; i < recordCount; i++) {
                records[i] = OtfMarkRecord.Read(lastVariable, arrayStart);
            }
            return records;
        }
    }
    /// <summary>
    /// One mark record: a mark class plus an optional anchor.
    /// </summary>
    internal class OtfMarkRecord : OtfTable
    {
        private ushort reasonInstance;
        private OtfAnchor timerDisposed;

        public OtfMarkRecord() { }

        /// <summary>
        /// valuesPosition is the start of the enclosing mark array, not of this record.
        /// </summary>
        internal static OtfMarkRecord Read(Stream lastVariable, uint valuesPosition) {
            OtfMarkRecord record = new OtfMarkRecord();
            record.reasonInstance = OtfTable.DisposeBitmap(lastVariable, ref record.isValid);
            ushort anchorOffset = OtfTable.DisposeBitmap(lastVariable, ref record.isValid);
            if(anchorOffset != 0) {
                // The position is saved and restored around the anchor parse so that the next
                // record is read right after this one; without this, the caller's loop would
                // continue inside the anchor data.
                long returnPosition = lastVariable.Position;
                lastVariable.Seek(valuesPosition + anchorOffset, SeekOrigin.Begin);
                record.timerDisposed = OtfAnchor.Parse(lastVariable);
                lastVariable.Position = returnPosition;
            }
            return record;
        }
    }
    /// <summary>
    /// Holds a mark-to-base subtable: mark and base coverages, the mark records, and a
    /// base-by-class anchor matrix.
    /// </summary>
    internal class OtfMarkToBasePositioning : OtfPositioningSubtable
    {
        protected ushort filterInitialized;
        private OtfCoverage namesAvailable;
        private OtfCoverage previousFont;
        private OtfMarkRecord[] optionsID;
        /// <summary>
        /// Indexed [base][mark class]; an entry is null when its offset is zero.
        /// </summary>
        private OtfAnchor[][] queryMap;

        public OtfMarkToBasePositioning() { }

        internal ushort ReduceDialog {
            get {
                return filterInitialized;
            }
            set {
                filterInitialized = value;
            }
        }

        /// <summary>
        /// The stream must be positioned at the format field. If the base-array size check fails,
        /// the returned table keeps whatever coverages and marks were already read, but queryMap
        /// stays null.
        /// </summary>
        internal static OtfMarkToBasePositioning Read(Stream lastVariable) {
            long tableStart = lastVariable.Position;
            OtfMarkToBasePositioning table = new OtfMarkToBasePositioning();
            table.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort markCoverageOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort baseCoverageOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort markClassCount = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort markArrayOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort baseArrayOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            if(markCoverageOffset > 0) {
                lastVariable.Seek(tableStart + markCoverageOffset, SeekOrigin.Begin);
                table.namesAvailable = OtfCoverage.Read(lastVariable);
            }
            if(baseCoverageOffset > 0) {
                lastVariable.Seek(tableStart + baseCoverageOffset, SeekOrigin.Begin);
                table.previousFont = OtfCoverage.Read(lastVariable);
            }
            if(markArrayOffset > 0) {
                lastVariable.Seek(tableStart + markArrayOffset, SeekOrigin.Begin);
                table.optionsID = OtfMarkArray.Read(lastVariable);
            }
            if(baseArrayOffset > 0) {
                lastVariable.Seek(tableStart + baseArrayOffset, SeekOrigin.Begin);
                ushort baseCount = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
                // Needs two bytes per offset. The long cast keeps the product from overflowing
                // int: 3 bases and 2 classes need 12 bytes after the count.
                if((long)baseCount * markClassCount * 2 > lastVariable.Length - lastVariable.Position) {
                    table.isValid = false;
                    return table;
                }
                // Offsets are stored flat, row by row, with one row per base.
                ushort[] anchorOffsets = new ushort[baseCount * markClassCount];
                OtfTable.DisableAssistant(lastVariable, anchorOffsets, ref table.isValid);
                table.queryMap = new OtfAnchor[baseCount][];
                for(int i = 0; i < baseCount; i++) {
                    table.queryMap[i] = new OtfAnchor[markClassCount];
                    for(int k = 0; k < markClassCount; k++) {
                        // Flat index is base * classCount + class; with 2 classes, base 1 class 1
                        // is entry 3.
                        if(anchorOffsets[i * markClassCount + k] != 0) {
                            // Anchor offsets are measured from the base array's start, not from
                            // the subtable.
                            lastVariable.Seek(tableStart + baseArrayOffset + anchorOffsets[i * markClassCount + k], SeekOrigin.Begin);
                            table.queryMap[i][k] = OtfAnchor.Parse(lastVariable);
                        }
                    }
                }
            }
            return table;
        }

        public virtual string RemoveTextFile() {
            return "Mark-to-Base attachment lookup - format 1";
        }
    }
    /// <summary>
    /// Holds a mark-to-ligature subtable: mark and ligature coverages, the mark records, and
    /// anchors per ligature, component and mark class.
    /// </summary>
    internal class OtfMarkToLigaturePositioning : OtfPositioningSubtable
    {
        protected ushort filterInitialized;
        private OtfCoverage namesAvailable;
        private OtfCoverage managerList;
        private OtfMarkRecord[] optionsID;
        /// <summary>
        /// Indexed [ligature][component][mark class]; entries with zero offsets stay null.
        /// </summary>
        private OtfAnchor[][][] optionsCount;

        public OtfMarkToLigaturePositioning() { }

        internal ushort ReduceDialog {
            get {
                return filterInitialized;
            }
            set {
                filterInitialized = value;
            }
        }

        /// <summary>
        /// Expects the stream at the format field; either size check failing returns the partly
        /// filled table with isValid false.
        /// </summary>
        internal static OtfMarkToLigaturePositioning Read(Stream lastVariable) {
            long tableStart = lastVariable.Position;
            OtfMarkToLigaturePositioning table = new OtfMarkToLigaturePositioning();
            table.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort markCoverageOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort ligatureCoverageOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort markClassCount = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort markArrayOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort ligatureArrayOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            if(markCoverageOffset > 0) {
                lastVariable.Seek(tableStart + markCoverageOffset, SeekOrigin.Begin);
                table.namesAvailable = OtfCoverage.Read(lastVariable);
            }
            if(ligatureCoverageOffset > 0) {
                lastVariable.Seek(tableStart + ligatureCoverageOffset, SeekOrigin.Begin);
                table.managerList = OtfCoverage.Read(lastVariable);
            }
            if(markArrayOffset > 0) {
                lastVariable.Seek(tableStart + markArrayOffset, SeekOrigin.Begin);
                table.optionsID = OtfMarkArray.Read(lastVariable);
            }
            if(ligatureArrayOffset > 0) {
                lastVariable.Seek(tableStart + ligatureArrayOffset, SeekOrigin.Begin);
                ushort ligatureCount = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
                // Checks that the ligature offsets, two bytes each, fit in the remaining stream
                // before allocating them.
                if((long)ligatureCount * 2 > lastVariable.Length - lastVariable.Position) {
                    table.isValid = false;
                    return table;
                }
                ushort[] ligatureOffsets = new ushort[ligatureCount];
                OtfTable.DisableAssistant(lastVariable, ligatureOffsets, ref table.isValid);
                table.optionsCount = new OtfAnchor[ligatureCount][][];
                for(int i = 0; i < ligatureCount; i++) {
                    // Each ligature attach table is located from the ligature array start, and its
                    // own anchor offsets are measured from this seek target.
                    lastVariable.Seek(tableStart + ligatureArrayOffset + ligatureOffsets[i], SeekOrigin.Begin);
                    ushort componentCount = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
                    // Same two-bytes-per-offset check, repeated for each ligature: 4 components
                    // and 3 classes need 24 bytes.
                    if((long)componentCount * markClassCount * 2 > lastVariable.Length - lastVariable.Position) {
                        table.isValid = false;
                        return table;
                    }
                    table.optionsCount[i] = new OtfAnchor[componentCount][];
                    ushort[] anchorOffsets = new ushort[componentCount * markClassCount];
                    OtfTable.DisableAssistant(lastVariable, anchorOffsets, ref table.isValid);
                    for(int m = 0; m < componentCount; m++) {
                        table.optionsCount[i][m] = new OtfAnchor[markClassCount];
                        for(int n = 0; n < markClassCount; n++) {
                            if(anchorOffsets[m * markClassCount + n] != 0) {
                                // Sums three levels: subtable start, ligature array offset, this
                                // ligature's offset, then the anchor offset.
                                lastVariable.Seek(tableStart + ligatureArrayOffset + ligatureOffsets[i] + anchorOffsets[m * markClassCount + n], SeekOrigin.Begin);
                                table.optionsCount[i][m][n] = OtfAnchor.Parse(lastVariable);
                            }
                        }
                    }
                }
            }
            return table;
        }

        public virtual string RemoveTextFile() {
            return "Mark-to-Ligature attachment lookup - format 1";
        }
    }
    /// <summary>
    /// Holds a mark-to-mark subtable: coverage and records for the attaching marks, plus a matrix
    /// of anchors on the marks they attach to, indexed by mark class.
    /// </summary>
    internal class OtfMarkToMarkPositioning : OtfPositioningSubtable
    {
        protected ushort filterInitialized;
        private OtfCoverage generatorList;
        private OtfCoverage cancelList;
        private OtfMarkRecord[] logID;
        private OtfAnchor[][] previousGenerator;

        public OtfMarkToMarkPositioning() { }

        internal ushort ReduceDialog {
            get {
                return filterInitialized;
            }
            set {
                filterInitialized = value;
            }
        }

        /// <summary>
        /// The stream must be positioned at the format field; it follows the same read order and
        /// early-return rule as the mark-to-base reader.
        /// </summary>
        internal static OtfMarkToMarkPositioning Read(Stream lastVariable) {
            long tableStart = lastVariable.Position;
            OtfMarkToMarkPositioning table = new OtfMarkToMarkPositioning();
            table.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort mark1CoverageOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort mark2CoverageOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort markClassCount = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort mark1ArrayOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            ushort mark2ArrayOffset = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
            if(mark1CoverageOffset > 0) {
                lastVariable.Seek(tableStart + mark1CoverageOffset, SeekOrigin.Begin);
                table.generatorList = OtfCoverage.Read(lastVariable);
            }
            if(mark2CoverageOffset > 0) {
                lastVariable.Seek(tableStart + mark2CoverageOffset, SeekOrigin.Begin);
                table.cancelList = OtfCoverage.Read(lastVariable);
            }
            if(mark1ArrayOffset > 0) {
                lastVariable.Seek(tableStart + mark1ArrayOffset, SeekOrigin.Begin);
                table.logID = OtfMarkArray.Read(lastVariable);
            }
            if(mark2ArrayOffset > 0) {
                lastVariable.Seek(tableStart + mark2ArrayOffset, SeekOrigin.Begin);
                ushort mark2Count = OtfTable.DisposeBitmap(lastVariable, ref table.isValid);
                // Two bytes per offset, computed in long; if the offsets do not fit, the table is
                // marked invalid and previousGenerator stays null.
                if((long)mark2Count * markClassCount * 2 > lastVariable.Length - lastVariable.Position) {
                    table.isValid = false;
                    return table;
                }
                ushort[] anchorOffsets = new ushort[mark2Count * markClassCount];
                OtfTable.DisableAssistant(lastVariable, anchorOffsets, ref table.isValid);
                table.previousGenerator = new OtfAnchor[mark2Count][];
                for(int i = 0; i < mark2Count; i++) {
                    table.previousGenerator[i] = new OtfAnchor[markClassCount];
                    for(int k = 0; k < markClassCount; k++) {
                        if(anchorOffsets[i * markClassCount + k] != 0) {
                            // Offsets are measured from the second mark array's start and indexed
                            // as row * classCount + class.
                            lastVariable.Seek(tableStart + mark2ArrayOffset + anchorOffsets[i * markClassCount + k], SeekOrigin.Begin);
                            table.previousGenerator[i][k] = OtfAnchor.Parse(lastVariable);
                        }
                    }
                }
            }
            return table;
        }

        public virtual string RemoveTextFile() {
            return "Mark-to-Mark attachment lookup - format 1";
        }
    }
}
