using System.ComponentModel;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core.Fonts
{
    /// <summary>
    /// Describes attributes of a glyph
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GlyphDisplayContext
    {
        #region Fields
        /// <summary>
        /// A context may hold a vector definition, a bitmap, both or neither; nothing here forces
        /// exactly one to be set.
        /// </summary>
        private GlyphDefinition vectorGlyph;
        /// <summary>
        /// Bitmap form of the glyph, left null until assigned.
        /// </summary>
        private PdfRenderingSurface bitmapGlyph;
        /// <summary>
        /// X and Y start at 0 when unset, so an unplaced glyph paints at the origin.
        /// </summary>
        private double x;
        private double y;
        /// <summary>
        /// Defaults to 0 when unset, which is itself a valid index, so an unset value looks the
        /// same as glyph 0.
        /// </summary>
        private int glyphIndex;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialize a new instance of the GlyphDisplayContext class
        /// </summary>
        public GlyphDisplayContext()
        {
            
        }
        #endregion

        #region Properties
        /// <summary>
        /// Vector definition fot the glyph
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public GlyphDefinition VectorGlyph
        {
            get { return vectorGlyph; }
            set { vectorGlyph = value; }
        }

        /// <summary>
        /// Bitmap definition fot the glyph
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfRenderingSurface BitmapGlyph
        {
            // Returns the stored reference, so changes through it affect every holder of this
            // context.
            get { return bitmapGlyph; }
            set { bitmapGlyph = value; }
        }

        /// <summary>
        /// X position of the glyph indicating where to paint the glyph
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// Y position of the glyph indicating where to paint the glyph
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Glyph index in the typeface
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GlyphIndex
        {
            get { return glyphIndex; }
            set { glyphIndex = value; }
        }
        #endregion
    }
}
