using System.Security;
using System.Security.Cryptography;
using Mivoza.Pdf.IO;
using Mivoza.Pdf.Common;
using Mivoza.Pdf.Tools.Common;
using Mivoza.Pdf.Graphics;
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Fonts.Otf.Tables;
using Mivoza.Pdf.Graphics.Fonts.Woff;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One pair value record, optionally preceded by its second-glyph value.
    /// </summary>
    internal class ConditionCollection : OtfTable
    {
        private ushort logCount;

        private ActionContext categoryID;

        private ActionContext reasonToken;

        public ConditionCollection()
        {
        }

        /// <summary>
        /// valuesPosition tells the parser whether a second-glyph value comes first. Zero in
        /// variableCache or variableLength means the matching value record is absent from the
        /// stream. Nothing is read for it, and the field stays null.
        /// </summary>
        internal static ConditionCollection ListWindow(System.IO.Stream lastVariable, bool valuesPosition, ushort variableCache, ushort variableLength)
        {
            ConditionCollection conditionCollection = new ConditionCollection();
            // This must be read before the value records, because the bytes are laid out in that
            // order.
            if (valuesPosition)
            {
                conditionCollection.logCount = OtfTable.DisposeBitmap(lastVariable, ref conditionCollection.isValid);
            }
            if (variableCache != 0)
            {
                conditionCollection.categoryID = ActionContext.ListWindow(lastVariable);
            }
            if (variableLength != 0)
            {
                conditionCollection.reasonToken = ActionContext.ListWindow(lastVariable);
            }
            return conditionCollection;
        }
    }
}
