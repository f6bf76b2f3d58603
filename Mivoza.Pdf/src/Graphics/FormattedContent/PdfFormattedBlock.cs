using Mivoza.Pdf.Actions;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// A piece of a formatted paragraph that lines are built from. Its width, height and ascent
    /// place it on a line; blocks of the same style next to each other may be merged.
    /// </summary>
    public abstract class PdfFormattedBlock
    {
        protected PdfAction action;
        private PdfStructureElement structureElement;
        private bool isBullet;
        private double layoutValue;

        protected PdfFormattedBlock()
        {
        }

        /// <summary>
        /// Gets or sets the action run when the block is clicked.
        /// </summary>
        public PdfAction Action
        {
            get { return action; }
            set { action = value; }
        }

        /// <summary>
        /// Gets or sets the structure element the block's content is tagged with.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            get { return structureElement; }
            set { structureElement = value; }
        }

        /// <summary>
        /// Set while the block is the bullet of a paragraph.
        /// </summary>
        internal bool CopyCondition
        {
            get { return isBullet; }
            set { isBullet = value; }
        }

        /// <summary>
        /// The line height the block needs.
        /// </summary>
        internal virtual double SplitQueue
        {
            get { return 0; }
        }

        /// <summary>
        /// The height of the block above the baseline.
        /// </summary>
        internal virtual double PublishServer
        {
            get { return 0; }
        }

        /// <summary>
        /// The width of the block.
        /// </summary>
        internal abstract double ChangePlugin { get; }

        /// <summary>
        /// A value the line layout keeps on the block while it places it.
        /// </summary>
        internal virtual double JoinSymbol
        {
            get { return layoutValue; }
            set { layoutValue = value; }
        }

        /// <summary>
        /// Whether the block holds a place a line may break at.
        /// </summary>
        internal virtual bool SortConnection
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the block may be merged with the given block that follows it.
        /// </summary>
        internal virtual bool DisconnectServer(PdfFormattedBlock block)
        {
            return false;
        }

        /// <summary>
        /// Takes the content of the given block, which is then removed by the caller.
        /// </summary>
        internal virtual void SearchOutline(PdfFormattedBlock block)
        {
        }
    }
}
