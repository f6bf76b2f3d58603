/*
 * Holds options for building a document outline and a contents page from headings: whether each is
 * made, their heading-level limits, where the contents page goes and how its entries look. The
 * constructor sets the outline on, the contents page off, Helvetica 10 in black, no indent, and
 * spacing of 0 before and 3 after. It leaves the page-number map, title and parent structure
 * element null. Only the indent setter checks its input.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowDocumentTOCSettings
    {
        private bool _genDocOutline;
        /// <summary>
        /// Both level limits start at 0 and are unsigned, so they can never be negative.
        /// </summary>
        private uint _maxLevelDocOutline;
        private bool _genTocPage;
        private uint _maxLevelTocPage;
        /// <summary>
        /// Starts at 0, and any int is accepted with no check against a page count here.
        /// </summary>
        private int _tocPagePosition;
        /// <summary>
        /// Keyed by page with a string per page; null until a caller assigns a dictionary, and the
        /// assigned instance is kept by reference rather than copied.
        /// </summary>
        private Dictionary<PdfPage, string> _tocPageNumbers;
        private PdfFont _tocTextFont;
        private PdfBrush _tocTextColor;
        private double _tocHeadingIndent;
        /// <summary>
        /// Defaults to the null character.
        /// </summary>
        private char _tocEntryFiller;
        private double _tocEntrySpacingBefore;
        private double _tocEntrySpacingAfter;
        private PdfFlowContent _tocTitle;
        private PdfStructureElement _tocParentStructureElement;

        public PdfFlowDocumentTOCSettings()
        {
            _genDocOutline = true;
            _maxLevelDocOutline = 0;
            _genTocPage = false;
            _maxLevelTocPage = 0;
            // A new font and brush are created for each settings object, so two instances never
            // share these default objects.
            _tocTextFont = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10.0);
            _tocTextColor = new PdfBrush(PdfRgbColor.Black);
            _tocHeadingIndent = 0.0;
            _tocEntryFiller = '\u0000';
            _tocEntrySpacingAfter = 3.0;
            _tocEntrySpacingBefore = 0.0;
        }

        public bool GenerateDocumentOutline
        {
            get
            {
                return _genDocOutline;
            }
            set
            {
                _genDocOutline = value;
            }
        }

        public uint MaxHeadingLevelForDocumentOutline
        {
            get
            {
                return _maxLevelDocOutline;
            }
            set
            {
                _maxLevelDocOutline = value;
            }
        }

        public bool GenerateContentsPage
        {
            get
            {
                return _genTocPage;
            }
            set
            {
                _genTocPage = value;
            }
        }

        public uint MaxHeadingLevelForContentsPage
        {
            get
            {
                return _maxLevelTocPage;
            }
            set
            {
                _maxLevelTocPage = value;
            }
        }

        public int ContentsPagePosition
        {
            get
            {
                return _tocPagePosition;
            }
            set
            {
                _tocPagePosition = value;
            }
        }

        public Dictionary<PdfPage, string> ContentsPageNumbers
        {
            get
            {
                return _tocPageNumbers;
            }
            set
            {
                _tocPageNumbers = value;
            }
        }

        public PdfFont ContentsTextFont
        {
            get
            {
                return _tocTextFont;
            }
            set
            {
                _tocTextFont = value;
            }
        }

        public PdfBrush ContentsTextColor
        {
            get
            {
                return _tocTextColor;
            }
            set
            {
                _tocTextColor = value;
            }
        }

        public double ContentsHeadingIndent
        {
            get
            {
                return _tocHeadingIndent;
            }
            // Zero is allowed; any negative indent throws ArgumentOutOfRangeException and leaves
            // the previous value in place.
            set
            {
                if (value < 0.0)
                {
                    throw new System.ArgumentOutOfRangeException("HeadingIndent");
                }

                _tocHeadingIndent = value;
            }
        }

        public char ContentsEntryFiller
        {
            get
            {
                return _tocEntryFiller;
            }
            set
            {
                _tocEntryFiller = value;
            }
        }

        /// <summary>
        /// Neither spacing setter checks its value, so negative spacing is stored as given.
        /// </summary>
        public double ContentsEntrySpacingBefore
        {
            get
            {
                return _tocEntrySpacingBefore;
            }
            set
            {
                _tocEntrySpacingBefore = value;
            }
        }

        public double ContentsEntrySpacingAfter
        {
            get
            {
                return _tocEntrySpacingAfter;
            }
            set
            {
                _tocEntrySpacingAfter = value;
            }
        }

        /// <summary>
        /// Null by default; the assigned content object is stored as is.
        /// </summary>
        public PdfFlowContent ContentsTitle
        {
            get
            {
                return _tocTitle;
            }
            set
            {
                _tocTitle = value;
            }
        }

        /// <summary>
        /// Null until set, and stored by reference like the other object-valued settings.
        /// </summary>
        public PdfStructureElement ParentStructureElementForTableOfContents
        {
            get
            {
                return _tocParentStructureElement;
            }
            set
            {
                _tocParentStructureElement = value;
            }
        }
    }
}
