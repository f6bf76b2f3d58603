using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.Core.Fonts
{
    /// <summary>
    /// This class defines a vector glyph (a single character in any type-face)
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GlyphDefinition
    {
        #region Fields
        /// <summary>
        /// Paths of the vector glyph, exposed only inside the assembly through UpdateRegistry and
        /// never replaced after construction.
        /// </summary>
        private List<GraphicPath> updateRegistry;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialize a new instance of the GlyphDefinition class
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public GlyphDefinition()
        {
            // Created here so UpdateRegistry is never null and callers can add paths without
            // checking for it.
            updateRegistry = new List<GraphicPath>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Paths that define this vector glyph
        /// </summary>
        internal List<GraphicPath> UpdateRegistry => updateRegistry;
        #endregion
    }
}
