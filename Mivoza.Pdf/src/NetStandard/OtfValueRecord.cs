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
    /// A value record read as four signed 16-bit fields followed by four unsigned words.
    /// </summary>
    internal class OtfValueRecord : OtfTable
    {
        private short xPlacement;

        private short yPlacement;

        private short xAdvance;

        private short yAdvance;

        public OtfValueRecord()
        {
        }

        /// <summary>
        /// The layout is fixed at eight 16-bit fields, so it always takes 16 bytes from the stream,
        /// whatever value format the caller holds.
        /// </summary>
        internal static OtfValueRecord Parse(System.IO.Stream lastVariable)
        {
            OtfValueRecord actionContext = new OtfValueRecord();
            actionContext.xPlacement = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
            actionContext.yPlacement = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
            actionContext.xAdvance = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
            actionContext.yAdvance = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
            // These four words are read only to move the stream forward, and their values are not
            // stored.
            ushort num = OtfTable.DisposeBitmap(lastVariable, ref actionContext.isValid);
            OtfTable.DisposeBitmap(lastVariable, ref actionContext.isValid);
            OtfTable.DisposeBitmap(lastVariable, ref actionContext.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref actionContext.isValid);
            return actionContext;
        }
    }
}
