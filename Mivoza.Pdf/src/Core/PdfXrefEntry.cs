namespace Mivoza.Pdf.Core
{
	using Mivoza.Pdf.Core.Cos;

	/// <summary>Cross-reference entry.</summary>
	public class PdfXrefEntry {
        /// <summary>
        /// The constructors set the offset, generation and type; only the referenced object can
        /// change later.
        /// </summary>
        private long offset;
        private int generation;
        private char type;
        private PdfCosObject referencedObject;

        /// <summary> Initializes new instance. </summary>
        public PdfXrefEntry(long offset, int generation, char type) {
            this.offset = offset;
            this.generation = generation;
            this.type = type;
        }

        /// <summary> Initializes new instance. </summary>
        public PdfXrefEntry(PdfXrefEntry source) {
            this.offset = source.offset;
            this.generation = source.generation;
            this.type = source.type;
            // The copy shares the same referenced object instance, not a duplicate of it.
            this.referencedObject = source.ReferencedObject;
        }

        /// <summary> Gets offset of referened object. </summary>
        public long Offset
        {
            get {
                return this.offset;
            }
        }

        /// <summary> Gets generation of reference object. </summary>
        public int Generation
        {
            get {
                return this.generation;
            }
        }

        /// <summary> Gets type of entry. (free, referenced, nmber older than 1.5) </summary>
        public char Type
        {
            get {
                return this.type;
            }
        }

        /// <summary> Gets referenced object. </summary>
        public PdfCosObject ReferencedObject {
            get {
                return this.referencedObject;
            }
            set {
                this.referencedObject = value;
            }
        }
    }
}
