/*
 * Represents a heading paragraph with a level from 1 to 8, optional automatic numbering from a
 * stored index array, links to a next heading and a page, and the logic that tags it for a
 * structure tree. SaveEditor turns the first Level entries of SplitStore into a dotted number.
 * SortPath builds an element tagged with the level and hangs the text beneath it.
 */
using Mivoza.Pdf.Graphics.FormattedContent;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowHeadingContent : PdfFlowTextContent
    {
        private int _level;
        private bool _autoNumber;
        private int[] _index;
        private string _anchor;
        private PdfFlowHeadingContent _nextHeading;
        private PdfPage _page;

        /// <summary>
        /// New headings start at level 1, unnumbered, with an empty index array.
        /// </summary>
        public PdfFlowHeadingContent(PdfFormattedContent content)
            : base(content)
        {
            _level = 1;
            _autoNumber = false;
            _index = new int[0];
        }

        /// <summary>
        /// Copies every field, but the index array, next heading and page are shared references, so
        /// editing an element of the copy's SplitStore also changes the source.
        /// </summary>
        internal PdfFlowHeadingContent(PdfFlowHeadingContent source)
            : base(new PdfFormattedContent(source.FreeResource))
        {
            _level = source._level;
            _autoNumber = source._autoNumber;
            _index = source._index;
            DestinationName = source.DestinationName;
            _anchor = source._anchor;
            _nextHeading = source._nextHeading;
            _page = source._page;
        }

        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                // Values outside 1 to 8 throw and keep the old level.
                if (value < 1 || value > 8)
                {
                    throw new System.ArgumentOutOfRangeException("Level");
                }

                _level = value;
            }
        }

        public bool AutoNumber
        {
            get
            {
                return _autoNumber;
            }
            set
            {
                _autoNumber = value;
            }
        }

        internal int[] SplitStore
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        internal string SaveEditor
        {
            // Appends each index entry followed by a dot, e.g. level 3 with SplitStore {2, 1, 4}
            // gives "2.1.4.". The result is empty when AutoNumber is off; when it is on,
            // SplitStore needs at least Level entries or the indexing throws.
            get
            {
                string x = "";

                if (_autoNumber)
                {
                    for (int i = 0; i < _level; ++i)
                    {
                        x = x + _index[i].ToString() + ".";
                    }
                }

                return x;
            }
        }

        internal string ReplaceContext
        {
            get { return _anchor; }
            set { _anchor = value; }
        }

        internal PdfFlowHeadingContent InsertAction
        {
            get { return _nextHeading; }
            set { _nextHeading = value; }
        }

        internal PdfPage DeleteDisk
        {
            get { return _page; }
            set { _page = value; }
        }

        internal override void SortPath(Mivoza.Pdf.LogicalStructure.PdfStructureElement residual)
        {
            // The element is created only once, so its tag reflects the level at that moment, e.g.
            // level 2 gives "H2", and a later Level change keeps the old tag.
            if (structureElement == null)
            {
                structureElement = new PdfStructureElement("H" + _level.ToString());
            }

            residual.AppendChild(structureElement);

            for (int i = 0; i < formattedContent.Paragraphs.Count; ++i)
            {
                // A paragraph with its own element is attached whole. Otherwise its blocks go
                // straight under the heading: each block without an element gets a Link element if
                // it has an action and a Span element if not.
                if (formattedContent.Paragraphs[i].StructureElement == null)
                {
                    var collection = formattedContent.Paragraphs[i].Blocks;

                    for (int j = 0; j < collection.Count; ++j)
                    {
                        if (collection[j].StructureElement == null)
                        {
                            if (collection[j].Action == null)
                            {
                                collection[j].StructureElement = new PdfStructureElement("Span");
                            }
                            else
                            {
                                collection[j].StructureElement = new PdfStructureElement("Link");
                            }
                        }

                        structureElement.AppendChild(collection[j].StructureElement);
                    }
                }
                else
                {
                    structureElement.AppendChild(formattedContent.Paragraphs[i].StructureElement);
                }
            }
        }
    }
}
