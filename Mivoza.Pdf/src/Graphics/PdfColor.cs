using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents PDF color of any color space.
    /// </summary>
    public abstract class PdfColor
    {
        private PdfColorSpace space;

        /// <summary>
        /// Gets color space of the current color.
        /// </summary>
        public PdfColorSpace ColorSpace
        {
            get
            {
                return space;
            }
        }

        internal double[] ShowServer
        {
            get
            {
                // Sized from the color space's component count, so AllocateAspect must not write
                // more values than that.
                double[] components = new double[space.ColorComponentCount];
                int length = AllocateAspect(components, 0);
                return components;
            }
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override bool Equals(object obj)
        {
            return false;
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal virtual int AllocateAspect(double[] components, int offset)
        {
            return 0;
        }

        internal bool CopyCondition(double[] components)
        {
            return false;
        }

        /// <summary>
        /// Converts PDF color to RGB color.
        /// </summary>
        public virtual PdfRgbColor ToRgbColor()
        {
            // Conversion goes through the space's shared workBuffer.
            return space.AllocateAspect(ShowServer);
        }

        /// <summary>
        /// Creates full copy of the current PdfColor object.
        /// </summary>
        public virtual PdfColor Copy()
        {
            return null;
        }

        /// <summary>
        /// Creates new instance of <see cref="PdfColor"/>.
        /// </summary>
        public PdfColor(PdfColorSpace colorSpace)
        {
            // Every color must have a space; ShowServer and ToRgbColor dereference it without a
            // check.
            if (colorSpace == null)
            {
                throw new ArgumentNullException("colorSpace", "colorSpace cannot be null.");
            }
            space = colorSpace;
        }
    }
}
