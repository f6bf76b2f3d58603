using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// DriveToken turns a stream into a MenuItemInvoker. It reads a fixed header first, then seeks
    /// to offsets taken from that header to read a table, a name and a run of width values, and
    /// copies selected fields into the result.
    /// </summary>
    class DriveToken
    {
        /// <summary>
        /// Holds the path passed to the constructor. OpenDockingPane uses it only to build a
        /// fallback name when the name read from the stream is empty.
        /// </summary>
        protected string lastNames;

        internal DriveToken(string lastNames)
        {
            this.lastNames = lastNames;
        }

        /// <summary>
        /// The parameter hides the field, so here lastNames is the stream and this.lastNames is the
        /// stored path. The header must be read first, because its offsets drive every later seek.
        /// </summary>
        internal MenuItemInvoker OpenDockingPane(Stream lastNames)
        {
            FormTree reader = new FormTree(lastNames);

            AssistantContext header = HideDisk(reader);
            // header.sessionSet is the absolute offset that ClearDialog seeks to before it reads
            // the table.
            NodeStack table = ClearDialog(reader, header.sessionSet);

            string name = EditClient(reader, header.parentCaption);

            // The fallback strips the directory and the extension from the stored path. For
            // "C:\dir\abc.xyz", start is 7 (just after the last backslash) and end is 10, which
            // gives "abc". If there is no backslash, start is 0; if there is no dot, end is the
            // length of the string.
            if (name == "")
            {
                int start = this.lastNames.LastIndexOf("\\");
                start = start == -1 ? 0 : start + 1;

                int end = this.lastNames.LastIndexOf(".");
                end = end == -1 ? this.lastNames.Length : end;

                name = this.lastNames.Substring(start, end - start);
            }

            // Reads one int for each index from categoryEnabled to namesEnabled inclusive,
            // starting at offset currentGenerator.
            int[] widths = RegisterFunction(reader, header.currentGenerator, header.categoryEnabled, header.namesEnabled);

            // AddBookmark is true when the low bit of currentLine is set or syncObjectID equals
            // firstId. The same test picks -20 or -100 as the first UpdateControl element.
            MenuItemInvoker metrics = new MenuItemInvoker()
            {
                IncreaseMemory = name,
                AddBookmark = ((header.currentLine & 1) == 1 || header.syncObjectID == header.firstId),
                QuoteFunction = header.lockID,

                BuildDisk = table.queryToken,
                DetachComponent = table.variableInitialized,
                UpdateControl = new double[]
                {
                    ((header.currentLine & 1) == 1 || header.syncObjectID == header.firstId) ? -20 : -100,  -(table.variableInitialized + 5), header.firstId + 10, header.lockID + 5
                },

                PrintBitmap = table.pathEnabled / 10f,

                ChangeComponent = 80,

                ConnectBuilder = table.lineSet,

                CopyBookmark = header.categoryEnabled,
                UpdateActivity = header.namesEnabled
            };

            double spaceWidth = 0;
            // Copies the widths into SaveServer at their own index, so SaveServer must already
            // exist with at least namesEnabled + 1 slots. For example, with range 30 to 40, widths
            // has 11 entries and index 32 reads widths[2].
            for (int i = header.categoryEnabled; i <= header.namesEnabled; i++)
            {
                metrics.SaveServer[i] = widths[i - header.categoryEnabled];

                // If 32 lies outside the range, spaceWidth stays 0, and PrintPlugin is then 0.
                if (i == 32)
                {
                    spaceWidth = widths[i - header.categoryEnabled];
                }
            }

            metrics.PrintPlugin = spaceWidth;

            return metrics;
        }

        /// <summary>
        /// C# evaluates object initializers left to right, so the order of these assignments is the
        /// order in which values are consumed from the stream. Reordering them would shift every
        /// later field.
        /// </summary>
        AssistantContext HideDisk(NetworkDictionary lastNames)
        {
            return new AssistantContext()
            {
                lastNames = lastNames.ClearDialog(), childUrl = lastNames.RegisterFunction(), queryToken = lastNames.IncreaseTreeNode(60), lineSet = lastNames.ClearDialog(),
                reasonDisposed = lastNames.ClearDialog(), variableInitialized = lastNames.ClearDialog(), pathEnabled = lastNames.ClearDialog(), lockID = lastNames.ClearDialog(),
                fontCache = lastNames.ClearDialog(), keywordsHandle = lastNames.ClearDialog(), urlAvailable = (byte)lastNames.RegisterBookmark(), logList = (byte)lastNames.RegisterBookmark(),
                rootCancel = (byte)lastNames.RegisterBookmark(), captionCount = lastNames.ClearDialog(), parentVariable = (byte)lastNames.RegisterBookmark(), currentOutput = lastNames.ClearDialog(),
                node = lastNames.ClearDialog(), currentLine = (byte)lastNames.RegisterBookmark(), syncObjectID = lastNames.ClearDialog(), firstId = lastNames.ClearDialog(), categoryEnabled = (byte)lastNames.RegisterBookmark(),
                namesEnabled = (byte)lastNames.RegisterBookmark(), previousPropStore = (byte)lastNames.RegisterBookmark(), rootNode = (byte)lastNames.RegisterBookmark(), optionsHeader = lastNames.ClearDialog(),
                namesPosition = lastNames.RegisterFunction(), keywordsPosition = lastNames.RegisterFunction(), sessionDisposed = lastNames.RegisterFunction(), timerMap = lastNames.RegisterFunction(), childLock = lastNames.ClearDialog(),
                sessionSet = lastNames.RegisterFunction(), currentGenerator = lastNames.RegisterFunction(),
                previousNames = lastNames.RegisterFunction(), managerLength = lastNames.RegisterFunction(), firstUrl = lastNames.RegisterFunction(),
                parentCaption = lastNames.RegisterFunction()
            };
        }

        /// <summary>
        /// Seeks to the given absolute offset and then reads the table fields in initializer order,
        /// the same way HideDisk does.
        /// </summary>
        NodeStack ClearDialog(NetworkDictionary lastNames, long childUrl)
        {
            lastNames.ProcessControl.Seek(childUrl, SeekOrigin.Begin);
            return new NodeStack()
            {
                lastNames = lastNames.ClearDialog(), childUrl = lastNames.IncreaseTreeNode(12), queryToken = lastNames.ClearDialog(), lineSet = lastNames.ClearDialog(), reasonDisposed = lastNames.ClearDialog(), variableInitialized = lastNames.ClearDialog(), pathEnabled = lastNames.HideDisk(),
                lockID = lastNames.HideDisk(), fontCache = lastNames.HideDisk(), keywordsHandle = lastNames.HideDisk(), urlAvailable = lastNames.HideDisk(), logList = lastNames.HideDisk(), rootCancel = lastNames.HideDisk()
            };
        }

        /// <summary>
        /// Reads a fixed 256-byte block at childUrl. It then decodes the bytes before the first
        /// zero byte, or all 256 bytes if there is no zero.
        /// </summary>
        string EditClient(NetworkDictionary lastNames, long childUrl)
        {
            lastNames.ProcessControl.Seek(childUrl, SeekOrigin.Begin);
            byte[] bytes = lastNames.IncreaseTreeNode(256);

            int length = 0;

            for (length = 0; length < 256; length++)
            {
                if (bytes[length] == 0)
                {
                    break;
                }
            }

            return BitmapEditor.FormatAddin.IncreaseTreeNode(bytes, 0, length);
        }

        /// <summary>
        /// The array has lineSet - queryToken + 1 entries, so equal bounds give one value. If
        /// lineSet is more than one below queryToken, the size is negative and the allocation
        /// throws.
        /// </summary>
        int[] RegisterFunction(NetworkDictionary lastNames, long childUrl, byte queryToken, byte lineSet)
        {
            int[] values = new int[lineSet - queryToken + 1];

            lastNames.ProcessControl.Seek(childUrl, SeekOrigin.Begin);

            for (int i = 0; i < values.Length; i++)
            {
                values[i] = lastNames.ClearDialog();
            }

            return values;
        }
    }
}
