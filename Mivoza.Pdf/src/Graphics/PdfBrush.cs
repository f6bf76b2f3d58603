using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a brush.
    /// </summary>
    public class PdfBrush
    {
        /// <summary>
        /// The brush color.
        /// </summary>
        protected PdfColor color;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBrush"/> class.
        /// </summary>
        public PdfBrush()
            : this(new PdfRgbColor(0, 0, 0))
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBrush"/> class.
        /// </summary>
        /// <param name="color">The brush color.</param>
        public PdfBrush(PdfColor color)
        {
            this.Color = color;
        }

        /// <summary>
        /// Gets or sets the brush color.
        /// </summary>
        /// <value>
        /// The brush color.
        /// </value>
        public virtual PdfColor Color
        {
            get
            {
                return color;
            }
            set
            {
                // Pattern colors are rejected here because they need a pattern brush. Subclasses
                // may override Color to allow them.
                if (value is PdfPatternColor)
                    throw new ArgumentException("A pattern color can be used only with a pattern brush.");

                color = value;
            }
        }
    }
}
