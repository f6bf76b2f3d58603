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
    internal class ActionContext : OtfTable
    {
        private short nameHeader;

        private short rootPath;

        private short rootSyncObject;

        private short currentPropStore;

        public ActionContext()
        {
        }

        /// <summary>
        /// The layout is fixed at eight 16-bit fields, so it always takes 16 bytes from the stream,
        /// whatever value format the caller holds.
        /// </summary>
        internal static ActionContext ListWindow(System.IO.Stream lastVariable)
        {
            ActionContext actionContext = new ActionContext();
            actionContext.nameHeader = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
            actionContext.rootPath = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
            actionContext.rootSyncObject = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
            actionContext.currentPropStore = OtfTable.DisposeBookmark(lastVariable, ref actionContext.isValid);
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
