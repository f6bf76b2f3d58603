namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class PageContext : ToolboxEventArgs
    {
        /// <summary>
        /// Static fields are shared by every PageContext in the process, so writing one after setup
        /// changes it for all pages, including ones rendered at the same time. None has an
        /// initializer in this declaration, so each stays null until assigned.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, int> managerCount;
        private static int[] childOptions;
        private static byte[][] variableEnabled;
        private static System.Collections.Generic.Dictionary<string, int> lineMap;
        private static int[] rootCategory;
        private static byte[][] activeName;
        private static System.Collections.Generic.Dictionary<string, int> previousColor;
        private static int[] previousWindow;
        private static byte[][] nameLength;
        private static System.Collections.Generic.Dictionary<string, int> dataInstance;
        private static int[] colorDisposed;
        private static byte[][] currentOptions;
        /// <summary>
        /// This is the only static table of string arrays. The surrounding fields repeat as groups
        /// of a name map, an int array and a byte table.
        /// </summary>
        private static string[][] generatorInstance;
        /// <summary>
        /// These three are instance fields, so each PageContext holds its own map, byte table and
        /// encoding record array instead of sharing them.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> idHandle;
        private byte[][] previousFilter;
        private Mivoza.Pdf.Graphics.Fonts.Otf.OtfEncodingRecordTable[] currentId;
        private static System.Collections.Generic.Dictionary<string, int> lastContainer;
        private static int[] rootFilter;
        private static byte[][] propStoreInstance;
        private static System.Collections.Generic.Dictionary<string, int> lineCache;
        private static int[] urlMap;
        private static byte[][] firstUri;
        private static System.Collections.Generic.Dictionary<string, int> dataDisposed;
        private static int[] dataHandle;
        private static byte[][] managerID;
        private static System.Collections.Generic.Dictionary<string, int> activeManager;
        private static int[] lastManager;
        private static byte[][] rootLock;
        private static System.Collections.Generic.Dictionary<string, int> parentTimer;
        private static int[] parentUri;
        private static byte[][] optionsSet;
        private static System.Collections.Generic.Dictionary<string, int> lineEnabled;
        private static int[] windowPosition;
        private static byte[][] uriInitialized;
        private static System.Collections.Generic.Dictionary<string, int> parentUrl;
        private static int[] captionCollection;
        private static byte[][] logDisposed;
        private static System.Collections.Generic.Dictionary<string, int> logPosition;
        private static int[] nextLog;
        private static byte[][] syncObjectCache;
        private static System.Collections.Generic.Dictionary<string, int> urlList;
        private static int[] parentSession;
        private static byte[][] currentReason;
        private static System.Collections.Generic.Dictionary<string, int> lineCollection;
        private static int[] queryEnabled;
        private static byte[][] lineHandle;
    }
}
