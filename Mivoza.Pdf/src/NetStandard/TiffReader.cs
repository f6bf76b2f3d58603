using System.Collections.Generic;
using Mivoza.Pdf.Imaging.Tiff;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal partial class TiffFaxDecoder
    {
        private static readonly int[] wrapperDisposed;

        private static readonly int[] queryInstance;

        private static readonly int[] timerInstance;

        private static readonly byte[] containerDisposed;

        private static readonly byte[] generatorMap;

        private static readonly byte[] filterToken;

        internal Mivoza.Pdf.Core.PdfBlockStream DeleteReference()
        {
            Mivoza.Pdf.Core.PdfBlockStream pdfBlockStream = new Mivoza.Pdf.Core.PdfBlockStream();
            byte[] row = new byte[pathPosition];
            int currentStrip = -1;
            for (int i = 0; i < fontEnabled; i++)
            {
                int strip = (userDataCollection != 0) ? (i / userDataCollection) : 0;
                if (strip != currentStrip)
                {
                    dataInitialized = (strip >= 0 && strip < rootId.Count && rootId[strip] != null) ? rootId[strip] : new byte[0];
                    rootVersion = 0;
                    userDataList = dataInitialized.Length;
                    DisableToolbar();
                    DisconnectCondition(0);
                    currentStrip = strip;
                }
                HidePackage(row, 0, pathPosition, 0);
                pdfBlockStream.Write(row, 0, pathPosition);
            }
            return pdfBlockStream;
        }

        internal bool FormatAssistant()
        {
            return DisableToolbar();
        }

        internal bool DisconnectCondition(short mode)
        {
            sessionInstance = 0;
            rootFilter = 0;
            lineToken = 0;
            this.previousUri = ((parentUrl == 1) ? generatorMap : filterToken);
            if (this.messageInstance >= 0)
            {
                nameID[messageInstance] = this.categoryInstance;
                nameID[messageInstance + 1] = 0;
            }
            this.categoryHeader = 0;
            return true;
        }

        internal bool HidePackage(byte[] buffer, int offset, int count, short mode)
        {
            switch (rootUrl)
            {
                default:
                    return false;
                case TiffCompression.CCITT1D:
                    return BuildToolbox(buffer, offset, count);
                case TiffCompression.Group3Fax:
                    return SplitPane(buffer, offset, count);
                case TiffCompression.Group4Fax:
                    return ResolveBookmark(buffer, offset, count);
            }
        }

        internal bool SearchNetwork(byte[] buffer, int offset, int count, short mode)
        {
            return HidePackage(buffer, offset, count, mode);
        }

        internal bool ExtractTextFile(byte[] buffer, int offset, int count, short mode)
        {
            return HidePackage(buffer, offset, count, mode);
        }

        private void AttachPane(ref int position)
        {
            if (generatorHandle != filterID)
            {
                while (position <= handlerLength && position < this.categoryInstance && containerEnabled >= 0 && containerEnabled + 1 < nameID.Length)
                {
                    position += nameID[containerEnabled] + nameID[containerEnabled + 1];
                    containerEnabled += 2;
                }
            }
        }

        private static void OrderOptions(ref int first, ref int second)
        {
            int temp = first;
            first = second;
            second = temp;
        }

        private static bool IncreaseNetwork(int value)
        {
            return value % 4 == 0;
        }

        private static bool GenerateDeployment(int value)
        {
            return value % 2 == 0;
        }

        private static void DisposeDatabase(int count, byte[] buffer, ref int offset, byte value)
        {
            if (count > 7)
            {
                return;
            }
            if (count > 0)
            {
                for (int i = count; i > 0; i--)
                {
                    buffer[offset + i - 1] = value;
                }
                offset += count;
            }
        }

        private static void SplitTemplate(byte[] buffer, int offset, int[] runs, int start, int end, int width)
        {
            if (((end - start) & 1) != 0)
            {
                runs[end] = 0;
                end++;
            }
            int position = 0;
            for (; start < end; start += 2)
            {
                int run = runs[start];
                if ((uint)(position + run) > (uint)width || (uint)run > (uint)width)
                {
                    runs[start] = width - position;
                    run = runs[start];
                }
                if (run != 0)
                {
                    int whiteIndex = offset + (position >> 3);
                    int whiteBit = position & 7;
                    if (run > 8 - whiteBit)
                    {
                        if (whiteBit != 0)
                        {
                            buffer[whiteIndex] &= (byte)(255 << 8 - whiteBit);
                            whiteIndex++;
                            run -= 8 - whiteBit;
                        }
                        int whiteBytes = run >> 3;
                        if (whiteBytes != 0)
                        {
                            if (whiteBytes / 4 > 1)
                            {
                                while (whiteBytes != 0 && !IncreaseNetwork(whiteIndex))
                                {
                                    buffer[whiteIndex] = 0;
                                    whiteIndex++;
                                    whiteBytes--;
                                }
                                int whiteAligned = whiteBytes - whiteBytes % 4;
                                whiteBytes -= whiteAligned;
                                for (int whiteStop = whiteAligned + whiteIndex; whiteIndex < whiteStop; whiteIndex++)
                                {
                                    buffer[whiteIndex] = 0;
                                }
                            }
                            DisposeDatabase(whiteBytes, buffer, ref whiteIndex, 0);
                            run &= 7;
                        }
                        if (run != 0)
                        {
                            buffer[whiteIndex] &= (byte)(255 >> run);
                        }
                    }
                    else
                    {
                        buffer[whiteIndex] &= (byte)~(containerDisposed[run] >> whiteBit);
                    }
                    position += runs[start];
                }
                run = runs[start + 1];
                if ((uint)(position + run) > (uint)width || (uint)run > (uint)width)
                {
                    runs[start + 1] = width - position;
                    run = runs[start + 1];
                }
                if (run == 0)
                {
                    continue;
                }
                int blackIndex = offset + (position >> 3);
                int blackBit = position & 7;
                if (run > 8 - blackBit)
                {
                    if (blackBit != 0)
                    {
                        buffer[blackIndex] |= (byte)(255 >> blackBit);
                        blackIndex++;
                        run -= 8 - blackBit;
                    }
                    int blackBytes = run >> 3;
                    if (blackBytes != 0)
                    {
                        if (blackBytes / 4 > 1)
                        {
                            while (blackBytes != 0 && !IncreaseNetwork(blackIndex))
                            {
                                buffer[blackIndex] = byte.MaxValue;
                                blackIndex++;
                                blackBytes--;
                            }
                            int blackAligned = blackBytes - blackBytes % 4;
                            blackBytes -= blackAligned;
                            for (int blackStop = blackAligned + blackIndex; blackIndex < blackStop; blackIndex++)
                            {
                                buffer[blackIndex] = byte.MaxValue;
                            }
                        }
                        DisposeDatabase(blackBytes, buffer, ref blackIndex, byte.MaxValue);
                        run &= 7;
                    }
                    if (run != 0)
                    {
                        buffer[blackIndex] |= (byte)(65280 >> run);
                    }
                }
                else
                {
                    buffer[blackIndex] |= (byte)(containerDisposed[run] >> blackBit);
                }
                position += runs[start + 1];
            }
        }

        private bool DeleteGroup()
        {
            return rootVersion >= userDataList;
        }

        private int AllocateNode(int bits)
        {
            return rootFilter & ((1 << bits) - 1);
        }

        private void PublishDisk(int bits)
        {
            sessionInstance -= bits;
            rootFilter >>= bits;
        }

        private bool BuildProject(int bits)
        {
            if (sessionInstance < bits)
            {
                if (DeleteGroup())
                {
                    if (sessionInstance == 0)
                    {
                        return false;
                    }
                    sessionInstance = bits;
                }
                else
                {
                    rootFilter |= this.previousUri[dataInitialized[rootVersion]] << sessionInstance;
                    rootVersion++;
                    sessionInstance += 8;
                }
            }
            return true;
        }

        private bool DisposeTemplate(int bits)
        {
            if (sessionInstance < bits)
            {
                if (DeleteGroup())
                {
                    if (sessionInstance == 0)
                    {
                        return false;
                    }
                    sessionInstance = bits;
                }
                else
                {
                    rootFilter |= this.previousUri[dataInitialized[rootVersion]] << sessionInstance;
                    rootVersion++;
                    sessionInstance += 8;
                    if (sessionInstance < bits)
                    {
                        if (DeleteGroup())
                        {
                            sessionInstance = bits;
                        }
                        else
                        {
                            rootFilter |= this.previousUri[dataInitialized[rootVersion]] << sessionInstance;
                            rootVersion++;
                            sessionInstance += 8;
                        }
                    }
                }
            }
            return true;
        }

        private bool DeployDockingPane(out TreeNodeTable code, int bits)
        {
            if (!BuildProject(bits))
            {
                code = default(TreeNodeTable);
                return false;
            }
            code = TreeNodeTable.ProcessView(wrapperDisposed, AllocateNode(bits));
            PublishDisk(code.fontEnabled);
            return true;
        }

        private bool Search(out TreeNodeTable code, int bits, bool black)
        {
            if (!DisposeTemplate(bits))
            {
                code = default(TreeNodeTable);
                return false;
            }
            if (black)
            {
                code = TreeNodeTable.ProcessView(timerInstance, AllocateNode(bits));
            }
            else
            {
                code = TreeNodeTable.ProcessView(queryInstance, AllocateNode(bits));
            }
            PublishDisk(code.fontEnabled);
            return true;
        }

        private bool ClearPlugin()
        {
            if (lineToken == 0)
            {
                while (true)
                {
                    if (!DisposeTemplate(11))
                    {
                        return false;
                    }
                    if (0 == AllocateNode(11))
                    {
                        break;
                    }
                    PublishDisk(1);
                }
            }
            while (true)
            {
                if (!BuildProject(8))
                {
                    return false;
                }
                if (AllocateNode(8) != 0)
                {
                    break;
                }
                PublishDisk(8);
            }
            while (AllocateNode(1) == 0)
            {
                PublishDisk(1);
            }
            PublishDisk(1);
            lineToken = 0;
            return true;
        }

        private bool DisableToolbar()
        {
            bool twoDimensional = rootUrl == TiffCompression.Group3Fax || rootUrl == TiffCompression.Group4Fax;
            nameID = null;
            int size = (categoryInstance + 31) / 32 * 32;
            if (twoDimensional)
            {
                long doubled = size * 2L;
                if (doubled > int.MaxValue)
                {
                    return false;
                }
                size = (int)doubled;
            }
            if (size == 0 || size * 2L > int.MaxValue)
            {
                return false;
            }
            nameID = new int[2 * size];
            nextOptions = 0;
            messageInstance = ((!twoDimensional) ? (-1) : size);
            if (rootUrl == TiffCompression.Group3Fax)
            {
                colorSet = TextFileTree.fontEnabled;
            }
            nextOutput = (twoDimensional ? new byte[pathPosition + 1] : null);
            return true;
        }

        private bool BuildToolbox(byte[] buffer, int offset, int count)
        {
            filterID = nextOptions;
            while (count > 0)
            {
                handlerLength = 0;
                parentWrapper = 0;
                generatorHandle = filterID;
                if (!ClearPlugin())
                {
                    ProcessDevice("Fax3Decode1D");
                    SplitTemplate(buffer, offset, nameID, filterID, generatorHandle, this.categoryInstance);
                    return false;
                }
                if (!Unregister("Fax3Decode1D"))
                {
                    SplitTemplate(buffer, offset, nameID, filterID, generatorHandle, this.categoryInstance);
                    return false;
                }
                SplitTemplate(buffer, offset, nameID, filterID, generatorHandle, this.categoryInstance);
                offset += pathPosition;
                count -= pathPosition;
                categoryHeader++;
            }
            return true;
        }

        private bool SplitPane(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                handlerLength = 0;
                parentWrapper = 0;
                filterID = (generatorHandle = nextOptions);
                bool failed = false;
                if (!ClearPlugin())
                {
                    failed = true;
                }
                if (!failed && !BuildProject(1))
                {
                    failed = true;
                }
                if (!failed)
                {
                    int oneDimensional = AllocateNode(1);
                    PublishDisk(1);
                    containerEnabled = messageInstance;
                    int referenceStart = nameID[containerEnabled];
                    containerEnabled++;
                    bool decoded;
                    if (oneDimensional != 0)
                    {
                        decoded = Unregister("Fax3Decode2D");
                    }
                    else
                    {
                        decoded = DeployBookmark("Fax3Decode2D", referenceStart);
                    }
                    if (decoded)
                    {
                        SplitTemplate(buffer, offset, nameID, filterID, generatorHandle, this.categoryInstance);
                        CheckBitmap(0);
                        OrderOptions(ref nextOptions, ref messageInstance);
                        offset += pathPosition;
                        count -= pathPosition;
                        categoryHeader++;
                        continue;
                    }
                }
                else
                {
                    ProcessDevice("Fax3Decode2D");
                }
                SplitTemplate(buffer, offset, nameID, filterID, generatorHandle, this.categoryInstance);
                return false;
            }
            return true;
        }

        private void CheckBitmap(int run)
        {
            if (generatorHandle >= 0 && generatorHandle < nameID.Length - 1)
            {
                nameID[generatorHandle] = parentWrapper + run;
                generatorHandle++;
            }
            handlerLength += run;
            parentWrapper = 0;
        }

        private int ReferenceRun(int index)
        {
            return (index >= 0 && index < nameID.Length) ? nameID[index] : 0;
        }

        private void ProcessDevice(string module)
        {
            if (parentWrapper != 0)
            {
                CheckBitmap(0);
            }
            if (handlerLength == this.categoryInstance)
            {
                return;
            }
            while (handlerLength > this.categoryInstance && generatorHandle > filterID)
            {
                generatorHandle--;
                handlerLength -= nameID[generatorHandle];
            }
            if (handlerLength >= this.categoryInstance)
            {
                if (handlerLength > this.categoryInstance)
                {
                    CheckBitmap(this.categoryInstance);
                    CheckBitmap(0);
                }
                return;
            }
            if (handlerLength < 0)
            {
                handlerLength = 0;
            }
            if (((generatorHandle - filterID) & 1) != 0)
            {
                CheckBitmap(0);
            }
            CheckBitmap(this.categoryInstance - handlerLength);
        }

        private void PrintFile(string module)
        {
            ProcessDevice(module);
        }

        private bool Unregister(string module)
        {
            while (true)
            {
                if (!Search(out TreeNodeTable code, 12, black: false))
                {
                    ProcessDevice(module);
                    return false;
                }
                bool terminated = false;
                switch (code.categoryInstance)
                {
                    default:
                        ProcessDevice(module);
                        return true;
                    case 12:
                        lineToken = 1;
                        ProcessDevice(module);
                        return true;
                    case 7:
                        CheckBitmap(code.userDataCollection);
                        terminated = true;
                        break;
                    case 9:
                    case 11:
                        handlerLength += code.userDataCollection;
                        parentWrapper += code.userDataCollection;
                        break;
                }
                if (!terminated)
                {
                    continue;
                }
                if (handlerLength >= this.categoryInstance)
                {
                    ProcessDevice(module);
                    return true;
                }
                do
                {
                    if (!Search(out code, 13, black: true))
                    {
                        ProcessDevice(module);
                        return false;
                    }
                    terminated = false;
                    switch (code.categoryInstance)
                    {
                        default:
                            ProcessDevice(module);
                            return true;
                        case 12:
                            lineToken = 1;
                            ProcessDevice(module);
                            return true;
                        case 8:
                            CheckBitmap(code.userDataCollection);
                            terminated = true;
                            break;
                        case 10:
                        case 11:
                            handlerLength += code.userDataCollection;
                            parentWrapper += code.userDataCollection;
                            break;
                    }
                }
                while (!terminated);
                if (this.handlerLength >= this.categoryInstance)
                {
                    ProcessDevice(module);
                    return true;
                }
                if (nameID[generatorHandle - 1] == 0 && nameID[generatorHandle - 2] == 0)
                {
                    generatorHandle -= 2;
                }
            }
        }

        private bool DeployBookmark(string module, int referencePosition)
        {
            TreeNodeTable code = default(TreeNodeTable);
            bool done = false;
            while (handlerLength < this.categoryInstance)
            {
                if (!DeployDockingPane(out code, 7))
                {
                    PrintFile(module);
                    return false;
                }
                switch (code.categoryInstance)
                {
                    case 1:
                        AttachPane(ref referencePosition);
                        referencePosition += ReferenceRun(containerEnabled);
                        containerEnabled++;
                        parentWrapper += referencePosition - handlerLength;
                        handlerLength = referencePosition;
                        referencePosition += ReferenceRun(containerEnabled);
                        containerEnabled++;
                        break;
                    case 2:
                        {
                            if (((generatorHandle - filterID) & 1) != 0)
                            {
                                bool blackDone;
                                do
                                {
                                    if (!Search(out code, 13, black: true))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    blackDone = false;
                                    switch (code.categoryInstance)
                                    {
                                        default:
                                            done = true;
                                            break;
                                        case 8:
                                            CheckBitmap(code.userDataCollection);
                                            blackDone = true;
                                            break;
                                        case 10:
                                        case 11:
                                            handlerLength += code.userDataCollection;
                                            parentWrapper += code.userDataCollection;
                                            break;
                                    }
                                }
                                while (!(blackDone || done));
                                if (done)
                                {
                                    break;
                                }
                                bool whiteDone;
                                do
                                {
                                    if (!Search(out code, 12, black: false))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    whiteDone = false;
                                    switch (code.categoryInstance)
                                    {
                                        default:
                                            done = true;
                                            break;
                                        case 7:
                                            CheckBitmap(code.userDataCollection);
                                            whiteDone = true;
                                            break;
                                        case 9:
                                        case 11:
                                            handlerLength += code.userDataCollection;
                                            parentWrapper += code.userDataCollection;
                                            break;
                                    }
                                }
                                while (!(whiteDone || done));
                            }
                            else
                            {
                                bool whiteDone;
                                do
                                {
                                    if (!Search(out code, 12, black: false))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    whiteDone = false;
                                    switch (code.categoryInstance)
                                    {
                                        default:
                                            done = true;
                                            break;
                                        case 7:
                                            CheckBitmap(code.userDataCollection);
                                            whiteDone = true;
                                            break;
                                        case 9:
                                        case 11:
                                            handlerLength += code.userDataCollection;
                                            parentWrapper += code.userDataCollection;
                                            break;
                                    }
                                }
                                while (!(whiteDone || done));
                                if (done)
                                {
                                    break;
                                }
                                bool blackDone;
                                do
                                {
                                    if (!Search(out code, 13, black: true))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    blackDone = false;
                                    switch (code.categoryInstance)
                                    {
                                        default:
                                            done = true;
                                            break;
                                        case 8:
                                            CheckBitmap(code.userDataCollection);
                                            blackDone = true;
                                            break;
                                        case 10:
                                        case 11:
                                            handlerLength += code.userDataCollection;
                                            parentWrapper += code.userDataCollection;
                                            break;
                                    }
                                }
                                while (!(blackDone || done));
                            }
                            if (!done)
                            {
                                AttachPane(ref referencePosition);
                            }
                            break;
                        }
                    case 3:
                        AttachPane(ref referencePosition);
                        CheckBitmap(referencePosition - handlerLength);
                        referencePosition += ReferenceRun(containerEnabled);
                        containerEnabled++;
                        break;
                    case 4:
                        AttachPane(ref referencePosition);
                        CheckBitmap(referencePosition - handlerLength + code.userDataCollection);
                        referencePosition += ReferenceRun(containerEnabled);
                        containerEnabled++;
                        break;
                    case 5:
                        AttachPane(ref referencePosition);
                        CheckBitmap(referencePosition - handlerLength - code.userDataCollection);
                        containerEnabled--;
                        referencePosition -= ReferenceRun(containerEnabled);
                        break;
                    case 6:
                        if (generatorHandle >= 0 && generatorHandle < nameID.Length - 1)
                        {
                            nameID[generatorHandle] = this.categoryInstance - handlerLength;
                            generatorHandle++;
                        }
                        done = true;
                        break;
                    case 12:
                        {
                            if (generatorHandle >= 0 && generatorHandle < nameID.Length - 1)
                            {
                                nameID[generatorHandle] = this.categoryInstance - handlerLength;
                                generatorHandle++;
                            }
                            if (!BuildProject(4))
                            {
                                PrintFile(module);
                                return false;
                            }
                            PublishDisk(4);
                            lineToken = 1;
                            done = true;
                            break;
                        }
                    default:
                        done = true;
                        break;
                }
            }
            if (!done && parentWrapper != 0)
            {
                if (parentWrapper + handlerLength < this.categoryInstance)
                {
                    if (!BuildProject(1))
                    {
                        PrintFile(module);
                        return false;
                    }
                    if (AllocateNode(1) == 0)
                    {
                        done = true;
                    }
                    if (!done)
                    {
                        PublishDisk(1);
                    }
                }
                if (!done)
                {
                    CheckBitmap(0);
                }
            }
            ProcessDevice(module);
            return true;
        }

        private bool ResolveBookmark(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                handlerLength = 0;
                parentWrapper = 0;
                filterID = nextOptions;
                generatorHandle = nextOptions;
                containerEnabled = messageInstance;
                int referenceStart = nameID[containerEnabled];
                containerEnabled++;
                bool decoded = DeployBookmark("Fax4Decode", referenceStart);
                if (decoded && lineToken != 0)
                {
                    decoded = false;
                }
                if (decoded)
                {
                    SplitTemplate(buffer, offset, nameID, filterID, generatorHandle, this.categoryInstance);
                    CheckBitmap(0);
                    OrderOptions(ref nextOptions, ref messageInstance);
                    offset += pathPosition;
                    count -= pathPosition;
                    categoryHeader++;
                    continue;
                }
                DisposeTemplate(13);
                PublishDisk(13);
                SplitTemplate(buffer, offset, nameID, filterID, generatorHandle, this.categoryInstance);
                return false;
            }
            return true;
        }

        private struct TreeNodeTable
        {
            internal byte categoryInstance;

            internal byte fontEnabled;

            internal int userDataCollection;

            internal TreeNodeTable(byte kind, byte length, int run)
            {
                this.categoryInstance = kind;
                this.fontEnabled = length;
                this.userDataCollection = run;
            }

            internal static TreeNodeTable ProcessView(int[] table, int index)
            {
                int offset = index * 3;
                return new TreeNodeTable((byte)table[offset], (byte)table[offset + 1], table[offset + 2]);
            }
        }

        private enum TextFileTree
        {
            categoryInstance = 0,
            fontEnabled = 1,
            userDataCollection = 2,
            rootId = 3
        }
    }
    internal class TiffReader
    {
        private List<TiffImageFrame> directories;

        internal TiffReader()
        {
            directories = new List<TiffImageFrame>();
        }

        internal List<TiffImageFrame> ConnectPage
        {
            get
            {
                return this.directories;
            }
        }

        internal void Read(Stream stream)
        {
            Read(stream, 0L, true, true);
        }

        internal void Read(Stream stream, long baseOffset, bool checkEntries, bool allocate)
        {
            FontDataReader editorTable = null;
            int first = stream.ReadByte();
            int second = stream.ReadByte();
            if (first == 73 && second == 73)
            {
                editorTable = new LittleEndianFontDataReader(stream);
            }
            else
            {
                if (first != 77 || second != 77)
                {
                    throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF marker, unknown byte order");
                }
                editorTable = new BigEndianFontDataReader(stream);
            }
            second = editorTable.ReadInt16();
            if (second != 42)
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException($"Invalid TIFF marker, expected value 42, actual value: {second}");
            }
            HashSet<long> visitedOffsets = new HashSet<long>();
            while (true)
            {
                uint nextOffset = editorTable.ReadUInt32();
                if (nextOffset <= 0)
                {
                    break;
                }
                if (baseOffset + nextOffset >= stream.Length)
                {
                    break;
                }
                if (!visitedOffsets.Add(baseOffset + nextOffset))
                {
                    break;
                }
                stream.Seek(baseOffset + nextOffset, SeekOrigin.Begin);
                int entryCount = (short)editorTable.ReadInt16();
                if (entryCount < 0)
                {
                    break;
                }
                TiffImageFrame conditionStack = new TiffImageFrame(editorTable, !checkEntries);
                this.directories.Add(conditionStack);
                for (; entryCount > 0; entryCount--)
                {
                    TiffDirectoryEntry item = ReadDirectoryEntry(editorTable);
                    if (item == null)
                    {
                        break;
                    }
                    conditionStack.RemoveTextFile[item.DisconnectBuilder] = item;
                }
            }
            for (int i = 0; i < this.directories.Count; i++)
            {
                this.directories[i].ReadBitsPerSample();
            }
            for (int i = 0; i < this.directories.Count; i++)
            {
                this.directories[i].ReadExtraSamples();
            }
            if (checkEntries)
            {
                for (int i = 0; i < this.directories.Count; i++)
                {
                    this.directories[i].ReadImageData();
                }
            }
            if (allocate)
            {
                for (int i = 0; i < this.directories.Count; i++)
                {
                    this.directories[i].ReadColorMap();
                }
            }
        }

        private TiffDirectoryEntry ReadDirectoryEntry(FontDataReader reader)
        {
            ushort tag = reader.ReadUInt16();
            if (tag <= 0)
            {
                return null;
            }
            TiffDataType partitionEventArgs = (TiffDataType)reader.ReadInt16();
            int count = reader.ReadInt32();
            uint value = 0u;
            if (partitionEventArgs == TiffDataType.fontEnabled && count == 1)
            {
                value = reader.ReadUInt16();
                reader.ReadInt16();
            }
            else
            {
                value = reader.ReadUInt32();
            }
            TiffDirectoryEntry dockingPaneTree = new TiffDirectoryEntry();
            dockingPaneTree.DisconnectBuilder = (TiffTagCode)tag;
            dockingPaneTree.CopyBuilder = partitionEventArgs;
            dockingPaneTree.CloneServer = value;
            dockingPaneTree.Count = count;
            if (partitionEventArgs == TiffDataType.rootId)
            {
                long position = reader.BaseStream.Position;
                reader.BaseStream.Seek(value, SeekOrigin.Begin);
                uint numerator = reader.ReadUInt32();
                uint denominator = reader.ReadUInt32();
                reader.BaseStream.Position = position;
                if (denominator != 0)
                {
                    dockingPaneTree.NavigateStub = (double)numerator / (double)denominator;
                }
            }
            return dockingPaneTree;
        }
    }
}
