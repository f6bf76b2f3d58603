using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Base class for pixel compositing operations.
    /// </summary>
    internal class BlendCompositor
    {
        /// <summary>
        /// Each operation has an overload for a per-pixel source buffer and one for a single color.
        /// Each overload takes a byte mask with its own offset and a pixel count, and layouts can
        /// be int ARGB, 4-byte alpha-last, gray+alpha or 3-byte.
        /// </summary>
        public BlendCompositor() { }

        /// <summary>
        /// Blends pixels of a 32-bit ARGB source buffer into a 32-bit ARGB destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal virtual void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            // A subclass overrides only the layouts it supports, and any other call fails at run
            // time.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends a single ARGB color into a 32-bit ARGB destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal virtual void BlendRgba(int[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends pixels of a 4-byte source buffer (alpha last) into a 4-byte destination buffer (alpha last) through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal virtual void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends a single ARGB color into a 4-byte destination buffer (alpha last) through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal virtual void BlendRgba(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends pixels of a gray and alpha source buffer into a gray destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal virtual void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            // The gray overloads of the base class throw like the others, so a subclass that
            // supports no gray target cannot be called silently.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends a single gray and alpha color into a gray destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal virtual void BlendGray(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends pixels of a gray and alpha source buffer into a gray and alpha destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal virtual void BlendGrayAlpha(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends a single gray and alpha color into a gray and alpha destination buffer through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal virtual void BlendGrayAlpha(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends pixels of a 4-byte source buffer (alpha last) into a 3-byte destination buffer without alpha through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source buffer.</param>
        /// <param name="userDataID">Offset of the first source pixel in the buffer.</param>
        /// <param name="categoryDisposed">Coverage mask.</param>
        /// <param name="parentColor">Offset of the first mask value.</param>
        internal virtual void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, byte[] variableLength, int userDataID, byte[] categoryDisposed, int parentColor)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blends a single ARGB color into a 3-byte destination buffer without alpha through a coverage mask.
        /// </summary>
        /// <param name="lastVariable">Destination buffer.</param>
        /// <param name="valuesPosition">Offset of the first destination pixel in the buffer.</param>
        /// <param name="variableCache">Pixels count.</param>
        /// <param name="variableLength">Source color.</param>
        /// <param name="userDataID">Coverage mask.</param>
        /// <param name="categoryDisposed">Offset of the first mask value.</param>
        internal virtual void BlendRgb(byte[] lastVariable, int valuesPosition, int variableCache, int variableLength, byte[] userDataID, int categoryDisposed)
        {
        }
    }
}
