using System.Collections.Generic;
using Mivoza.Pdf.Imaging.Tiff;

namespace Mivoza.Pdf.NetStandard
{
    internal partial class TiffFaxDecoder
    {
        private TiffCompression compression;
        private int width;
        private int height;
        private int rowsPerStrip;
        private int stripPosition;
        private List<byte[]> strips;
        private int parentUrl;
        private int bytesPerRow;
        private int rowRunsStart;
        private int currentRunsStart;
        private int currentRun;
        private int rowPosition;
        private int runLength;
        private TextFileTree colorSet;
        private int referenceRunsStart;
        private int referenceRun;
        private int stripLength;
        private int currentRow;
        private int bitAccumulator;
        private int[] runs;
        private int bitsAvailable;
        private int eolCount;
        private byte[] previousUri;
        private byte[] stripData;
        private byte[] nextOutput;

        /// <summary>
        /// Parameter names do not match the fields they fill, so go by position: the second
        /// argument lands in categoryInstance, the sixth in parentUrl.
        /// </summary>
        internal TiffFaxDecoder(TiffCompression categoryInstance, int fontEnabled, int userDataCollection, int rootId, List<byte[]> parentUrl, int pathPosition)
        {
            compression = categoryInstance;

            this.width = fontEnabled;
            this.height = userDataCollection;
            this.rowsPerStrip = rootId;
            // The caller's list is stored by reference, not copied, so later changes to it show
            // here.
            this.strips = parentUrl;
            this.parentUrl = pathPosition;
            // Rounds the second argument up to whole bytes, e.g. 1 gives 1, 8 gives 1, 12 gives 2.
            // This uses the fontEnabled parameter, not the pathPosition parameter, which went to
            // parentUrl.
            this.bytesPerRow = (fontEnabled + 7) / 8;
        }

        private const int optionsLength = 1;
        private const byte outputDisposed = 0;
        private const byte syncObjectToken = 1;

        private const byte childId = 2;
        private const byte variable = 3;
        private const byte parentQuery = 4;
        private const byte cancelCache = 5;
        private const byte variableDisposed = 6;
        private const byte nodeToken = 7;
        private const byte addressSet = 8;
        private const byte addressDisposed = 9;
        private const byte containerList = 10;
        private const byte nodeList = 11;
        private const byte pathDisposed = 12;
    }
}
