using System.Collections.ObjectModel;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents encapsulation of processed paragaraph.
    /// </summary>
    class FormattedLineCollection : Collection<FormattedLine>
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of <see cref="FormattedLineCollection"/> class.
        /// </summary>
        internal FormattedLineCollection()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets paragraph height.
        /// </summary>
        internal double Height
        {
            get
            {
                double height = 0;

                for (int i = 0; i < this.Count; i++)
                {
                    // Paragraph height is the sum of line heights; spacing before, after or
                    // between lines is not included here.
                    height += this[i].Height;
                }

                return height;
            }
        }

        #endregion
    }
}
