using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Services;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    internal class JpegStreamDecoder
    {
        private bool lastVariable = false;
        private bool valuesPosition = false;
        private JpegComponent[] parentColor = new JpegComponent[4];
        private int nameLength = 0;
        private int dataInstance = 0;
        private int colorDisposed = 0;
        private JpegScanHeader nodePosition = new JpegScanHeader();
        private int variableCache;
        private int variableLength;
        private int currentOptions;
        private int userDataID;
        private int categoryDisposed;
        private int sessionCollection;
        private int previousColor;
        private short[][] uriMap;
        private JpegHuffmanTable[] fontHeader;
        private JpegHuffmanTable[] filterInitialized;
        private bool activeOptions;
        private int[][][] messageAvailable;
        private int[][] previousMessage;
        private int[] activeName;
        private bool timerAvailable;
        private int activeTimer;
        private int firstCategory;
        private int currentId;
        private int rootQuery;
        private int rootData;
        private int activeColor;
        private int nextFilter;
        private int logHeader;
        private int containerHeader;
        private int optionsHeader;
        private int activeVariable;
        private int wrapperInitialized;
        private int nameAvailable;
        private Stream managerSet;
        private bool childColor;
        private const int currentSyncObject = 4017;
        private const int wrapperInstance = 799;
        private const int previousUserData = 3406;
        private const int generatorCount = 2276;
        private const int timerCount = 1567;
        private const int currentName = 3784;
        private const int lockToken = 5793;
        private const int syncObjectSet = 2896;
        private const int managerCount = 91881;
        private const int childOptions = -22553;
        private const int variableEnabled = -46802;
        private const int lineMap = 116130;
        private const int rootCategory = 256;

        internal JpegStreamDecoder(Stream lastVariable)
        {
            this.managerSet = lastVariable;

            this.sessionCollection = -1;
            this.lastVariable = this.valuesPosition = false;
            this.nameLength = this.dataInstance = 0;
            this.currentOptions = 1;
            this.variableCache = this.variableLength = 0;
            this.colorDisposed = 0;
            this.rootData = 0;
            this.activeColor = this.nextFilter = this.logHeader = 0;
            this.messageAvailable = new int[4][][];
            this.previousMessage = new int[4][];
            this.messageAvailable[0] = new int[32][];
            this.messageAvailable[1] = new int[32][];
            this.messageAvailable[2] = new int[32][];
            this.messageAvailable[3] = new int[32][];
            this.uriMap = new short[4][] { new short[64], new short[64], new short[64], new short[64] };
            this.fontHeader = new JpegHuffmanTable[] { new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable() };
            this.filterInitialized = new JpegHuffmanTable[] { new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable() };
            {
                int i;
                for (i = 0; i < 4; ++i)
                {
                    int j;
                    for (j = 0; j < 32; ++j)
                    {
                        this.messageAvailable[i][j] = null;
                    }
                    this.previousMessage[i] = null;
                }
                if (previousColor == 0)
                {
                    this.activeName = new int[768];

                    int c;

                    for (c = -(256); c < 0; c++) { activeName[rootCategory + c] = 0; }

                    for (c = 0; c < rootCategory; c++) { activeName[rootCategory + c] = c; }

                    for (c = rootCategory; c < 512; c++) { activeName[rootCategory + c] = 255; }

                    previousColor = 1;
                }
            }
        }

        private static int[] previousWindow = new int[]{
      0,  1,  8, 16,  9,  2,  3, 10,
      17, 24, 32, 25, 18, 11,  4,  5,
      12, 19, 26, 33, 40, 48, 41, 34,
      27, 20, 13,  6,  7, 14, 21, 28,
      35, 42, 49, 56, 57, 50, 43, 36,
      29, 22, 15, 23, 30, 37, 44, 51,
      58, 59, 52, 45, 38, 31, 39, 46,
      53, 60, 61, 54, 47, 55, 62, 63
    };

        internal int SplitStore
        {
            get { return this.nameLength; }
        }

        internal int SaveEditor
        {
            get { return this.dataInstance; }
        }

        internal int ReplaceContext
        {
            get { return this.colorDisposed; }
        }

        internal int InsertAction
        {
            get { return this.currentOptions; }
        }

        internal bool DeleteDisk
        {
            get { return this.timerAvailable; }
        }

        internal bool Decode(bool lastVariable, int valuesPosition)
        {
            this.childColor = lastVariable;
            this.lastVariable = this.valuesPosition = false;
            this.nameLength = this.dataInstance = 0;
            this.colorDisposed = 0;
            this.firstCategory = this.currentId = this.rootQuery = 0;
            this.activeOptions = this.timerAvailable = false;
            this.activeTimer = 0;

            if (this.ProcessPackage() == false)
            {
                this.nextFilter = this.dataInstance;
                return false;
            }

            if (valuesPosition >= 0)
            {
                this.dataInstance = valuesPosition;
            }

            if (this.colorDisposed == 1)
            {
                this.parentColor[0].valuesPosition = this.parentColor[0].variableCache = 1;
            }

            this.variableCache = this.parentColor[0].valuesPosition;
            this.variableLength = this.parentColor[0].variableCache;

            for (int i = 1; i < this.colorDisposed; ++i)
            {
                if (this.parentColor[i].valuesPosition > this.variableCache)
                    this.variableCache = this.parentColor[i].valuesPosition;

                if (this.parentColor[i].variableCache > this.variableLength)
                    this.variableLength = this.parentColor[i].variableCache;
            }

            this.variableCache *= 8;
            this.variableLength *= 8;

            if (this.sessionCollection == -1)
            {
                if (this.colorDisposed == 3)
                {
                    if (this.activeOptions) { this.sessionCollection = 1; }
                    else
                    {
                        if (parentColor[0].lastVariable == (byte)'R' && parentColor[1].lastVariable == (byte)'G' && parentColor[2].lastVariable == (byte)'B')
                        {
                            this.sessionCollection = 0;
                        }
                        else
                        {
                            this.sessionCollection = 1;
                        }
                    }
                }
                else { this.sessionCollection = 0; }
            }
            if (this.lastVariable || this.valuesPosition == false)
            {
                this.userDataID = ((nameLength + variableCache - 1) / variableCache) * variableCache;
                this.categoryDisposed = ((dataInstance + variableLength - 1) / variableLength) * variableLength;

                for (int i = 0; i < this.colorDisposed; ++i)
                {
                    this.previousMessage[i] = new int[this.userDataID * categoryDisposed];
                }

                do
                {
                    optionsHeader = 208;
                    DeployNode();
                    DeleteReference();
                }
                while (this.ProcessPackage());

                this.HideServer();

                this.rootData = 0;
                this.activeColor = 0;
                this.nextFilter = 0;
            }
            else
            {
                this.userDataID = ((nameLength + variableCache - 1) / variableCache) * variableCache;

                for (int i = 0; i < this.colorDisposed; ++i)
                {
                    for (int j = 0; j < this.variableLength; ++j)
                    {
                        this.messageAvailable[i][j] = new int[userDataID];
                    }
                }
                this.rootData = 0;
                this.activeColor = 0;
                this.nextFilter = 0;
                this.logHeader = this.variableLength;
                optionsHeader = 208;
                DeployNode();
            }

            return true;
        }

        internal void UncheckProcess(Stream lastVariable, bool valuesPosition)
        {
            int bytesPerCode = ((this.colorDisposed == 3) && this.childColor) ? 4 : this.colorDisposed;

            if (valuesPosition == false)
            {
                byte[] color = new byte[bytesPerCode * this.nameLength];
                for (int h = 0; h < this.dataInstance; h++)
                {
                    int offset = 0;
                    for (int w = 0; w < this.nameLength; w++)
                    {
                        this.ListCommand(color, offset);
                        offset += bytesPerCode;
                    }
                    lastVariable.Write(color, 0, color.Length);
                }
            }
            else
            {
                byte[] color = new byte[bytesPerCode];
                byte[] strip = ((PdfImageStream)lastVariable).Strips[0];

                if (this.childColor)
                {
                    double R = 0.0, G = 0.0, B = 0.0;

                    double[] cmyk = new double[4];

                    byte r = 0, g = 0, b = 0;

                    for (int index = 0; index < this.nameLength * this.dataInstance; ++index)
                    {
                        this.ListCommand(color, 0);
                        cmyk[0] = (byte)color[0] / 255.0;
                        cmyk[1] = (byte)color[1] / 255.0;
                        cmyk[2] = (byte)color[2] / 255.0;
                        cmyk[3] = (byte)color[3] / 255.0;

                        PdfColorUtility.ConvertCmykToRgb(cmyk, 0, ref R, ref G, ref B);

                        r = (byte)((R * 255.0) + 0.5);
                        g = (byte)((G * 255.0) + 0.5);
                        b = (byte)((B * 255.0) + 0.5);

                        strip[3 * index] = r;
                        strip[(3 * index) + 1] = g;
                        strip[(3 * index) + 2] = b;
                    }
                }
                else
                {
                    for (int index = 0; index < this.nameLength * this.dataInstance; ++index)
                    {
                        this.ListCommand(color, 0);
                        strip[3 * index] = color[0];
                        strip[(3 * index) + 1] = color[1];
                        strip[(3 * index) + 2] = color[2];
                    }
                }
            }
        }

        internal void QuoteEmulator()
        {
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 32; ++j)
                {
                    this.messageAvailable[i][j] = null;
                }
                this.previousMessage[i] = null;
            }
        }


        internal int DisablePackage()
        {
            int v;

            if (this.nextFilter >= this.dataInstance)
            {
                return -1;
            }

            if (lastVariable || valuesPosition == false)
            {
                v = this.previousMessage[rootData][nextFilter * userDataID + activeColor];

                if (++this.rootData == this.colorDisposed)
                {
                    rootData = 0;
                    if (++this.activeColor == this.nameLength)
                    {
                        activeColor = 0;
                        nextFilter++;
                    }
                }
            }
            else
            {
                if (logHeader >= variableLength)
                {
                    if (InsertDrive() == false)
                    {
                        nextFilter = dataInstance;
                        return -1;
                    }
                    this.rootData = 0;
                    this.activeColor = 0;
                    this.logHeader = 0;
                }

                v = this.messageAvailable[rootData][logHeader][activeColor];

                if (++this.rootData == this.colorDisposed)
                {
                    rootData = 0;
                    if (++this.activeColor == this.nameLength)
                    {
                        activeColor = 0;
                        this.nextFilter++;
                        this.logHeader++;

                        if (this.nextFilter == this.dataInstance)
                        {
                            bool marker = this.DisposeToolbar();
                        }
                    }
                }
            }
            return v;
        }


        internal void ListCommand(byte[] lastVariable, int valuesPosition)
        {
            if (this.nextFilter >= this.dataInstance)
            {
                return;
            }

            if (this.lastVariable || this.valuesPosition == false)
            {
                for (int i = 0; i < this.colorDisposed; ++i)
                {
                    lastVariable[i + valuesPosition] = (byte)(this.previousMessage[i][this.nextFilter * userDataID + activeColor]);
                }
                this.rootData = 0;

                if (++this.activeColor == this.nameLength)
                {
                    this.activeColor = 0;
                    this.nextFilter++;
                }
            }
            else
            {
                if (this.logHeader >= this.variableLength)
                {
                    if (this.InsertDrive() == false)
                    {
                        this.nextFilter = this.dataInstance;
                        return;
                    }
                    this.rootData = 0;
                    this.activeColor = 0;
                    this.logHeader = 0;
                }

                for (int i = 0; i < this.colorDisposed; ++i)
                {
                    lastVariable[i + valuesPosition] = (byte)(this.messageAvailable[i][this.logHeader][this.activeColor]);
                }
                this.rootData = 0;

                if (++this.activeColor == this.nameLength)
                {
                    this.activeColor = 0;
                    this.nextFilter++;
                    this.logHeader++;

                    if (this.nextFilter == this.dataInstance)
                    {
                        this.DisposeToolbar();
                    }
                }
            }
        }

        private int SelectResource()
        {
            if (this.nextFilter >= this.dataInstance)
            {
                return -1;
            }

            if (this.lastVariable || this.valuesPosition == false)
            {
                return this.previousMessage[rootData][nextFilter * userDataID + activeColor];
            }
            if (this.logHeader >= this.variableLength)
            {
                if (this.InsertDrive() == false)
                {
                    this.nextFilter = this.dataInstance;
                    return -1;
                }
                this.rootData = 0;
                this.activeColor = 0;
                this.logHeader = 0;
            }
            return this.messageAvailable[rootData][logHeader][activeColor];
        }

        private void DeployNode()
        {
            this.nameAvailable = 0;
            this.containerHeader = activeTimer;
            for (int i = 0; i < this.colorDisposed; ++i)
            {
                this.parentColor[i].userDataID = 0;
            }
            this.activeVariable = 0;
        }

        private bool InsertDrive()
        {
            bool p;

            int[] t = new int[64];
            int[] block = new int[64];

            for (int w = 0; w < this.nameLength; w += variableCache)
            {
                if (this.activeTimer > 0 && this.containerHeader == 0)
                {
                    int marker = this.ConnectComponent();
                    if (marker != this.optionsHeader) { return false; }
                    if (++optionsHeader == 216) { optionsHeader = 208; }
                    this.DeployNode();
                }

                // one row of mcu's
                for (int pX = 0; pX < this.colorDisposed; ++pX)
                {
                    int hp = this.parentColor[pX].valuesPosition;
                    int vp = this.parentColor[pX].variableCache;

                    int qi = this.variableCache / hp;
                    int qj = this.variableLength / vp;

                    int qip = qi / 8; int qjp = qj / 8;

                    for (int jb = 0; jb < this.variableLength; jb += qj)
                    {
                        for (int ib = 0; ib < this.variableCache; ib += qi)
                        {
                            p = this.SelectSolution(this.fontHeader[this.nodePosition.variableCache[pX]], this.filterInitialized[this.nodePosition.variableLength[pX]], ref this.parentColor[pX].userDataID, t);
                            if (p == false) { return false; }

                            this.SaveComponent(this.uriMap[this.parentColor[pX].variableLength], t, block);

                            int i, j;

                            if (qip == 1 && qjp == 1)
                            {
                                for (i = 0, j = 0; i < 8; i++, j += 8)
                                {
                                    int[] buff = messageAvailable[pX][jb + i];
                                    buff[w + ib + 0] = block[j + 0];
                                    buff[w + ib + 1] = block[j + 1];
                                    buff[w + ib + 2] = block[j + 2];
                                    buff[w + ib + 3] = block[j + 3];
                                    buff[w + ib + 4] = block[j + 4];
                                    buff[w + ib + 5] = block[j + 5];
                                    buff[w + ib + 6] = block[j + 6];
                                    buff[w + ib + 7] = block[j + 7];
                                }
                            }
                            else if (qip == 2 && qjp == 2)
                            {
                                for (i = 0, j = 0; i < 16; i += 2, j += 8)
                                {
                                    int[] buff1 = messageAvailable[pX][jb + i];
                                    int[] buff2 = messageAvailable[pX][jb + i + 1];

                                    buff2[w + ib + 0] = buff2[w + ib + 1] = buff1[w + ib + 0] = buff1[w + ib + 1] = block[j + 0];
                                    buff2[w + ib + 2] = buff2[w + ib + 3] = buff1[w + ib + 2] = buff1[w + ib + 3] = block[j + 1];
                                    buff2[w + ib + 4] = buff2[w + ib + 5] = buff1[w + ib + 4] = buff1[w + ib + 5] = block[j + 2];
                                    buff2[w + ib + 6] = buff2[w + ib + 7] = buff1[w + ib + 6] = buff1[w + ib + 7] = block[j + 3];
                                    buff2[w + ib + 8] = buff2[w + ib + 9] = buff1[w + ib + 8] = buff1[w + ib + 9] = block[j + 4];
                                    buff2[w + ib + 10] = buff2[w + ib + 11] = buff1[w + ib + 10] = buff1[w + ib + 11] = block[j + 5];
                                    buff2[w + ib + 12] = buff2[w + ib + 13] = buff1[w + ib + 12] = buff1[w + ib + 13] = block[j + 6];
                                    buff2[w + ib + 14] = buff2[w + ib + 15] = buff1[w + ib + 14] = buff1[w + ib + 15] = block[j + 7];
                                }
                            }
                            else
                            {
                                for (i = 0, j = 0; i < 8; i++, j += 8)
                                {
                                    int row = i * qjp;
                                    for (int n = 0, m = 0; n < 8; n++, m += qip)
                                    {
                                        for (int o = 0; o < qjp; o++)
                                        {
                                            for (int l = 0; l < qip; l++)
                                            {
                                                this.messageAvailable[pX][jb + row + o][w + ib + m + l] = block[j + n];
                                            }
                                        }
                                    }
                                }
                            }
                        } // inner
                    } // outer
                } // for each component

                this.containerHeader--;
                if (this.sessionCollection != 0)
                {
                    int u, v;
                    if (this.colorDisposed == 3)
                    {
                        for (int mx = 0; mx < this.variableLength; ++mx)
                        {
                            for (int nx = 0; nx < this.variableCache; ++nx)
                            {
                                int x = this.messageAvailable[0][mx][w + nx];
                                u = this.messageAvailable[1][mx][w + nx] - 128;
                                v = this.messageAvailable[2][mx][w + nx] - 128;

                                int d = ((x << 16) + managerCount * v + 32768) >> 16;

                                this.messageAvailable[0][mx][w + nx] = this.activeName[rootCategory + d];

                                int y = ((x << 16) + childOptions * u + variableEnabled * v + 32768) >> 16;

                                this.messageAvailable[1][mx][w + nx] = this.activeName[rootCategory + y];

                                int z = ((x << 16) + lineMap * u + 32768) >> 16;

                                this.messageAvailable[2][mx][w + nx] = this.activeName[rootCategory + z];
                            }
                        }
                    }
                    else if (this.colorDisposed == 4)
                    {
                        for (int mx = 0; mx < this.variableLength; ++mx)
                        {
                            for (int nx = 0; nx < this.variableCache; ++nx)
                            {
                                int x = this.messageAvailable[0][mx][w + nx];
                                u = this.messageAvailable[1][mx][w + nx] - 128;
                                v = this.messageAvailable[2][mx][w + nx] - 128;

                                int d = ((x << 16) + managerCount * v + 32768) >> 16;

                                this.messageAvailable[0][mx][w + nx] = (byte)(255 - this.activeName[rootCategory + d]);

                                int y = ((x << 16) + childOptions * u + variableEnabled * v + 32768) >> 16;

                                this.messageAvailable[1][mx][w + nx] = (byte)(255 - this.activeName[rootCategory + y]);

                                int z = ((x << 16) + lineMap * u + 32768) >> 16;

                                this.messageAvailable[2][mx][w + nx] = (byte)(255 - this.activeName[rootCategory + z]);
                            }
                        }
                    }
                } // color transform
            }
            return true;
        }

        private void DeleteReference()
        {
            int[] t = new int[64];

            int hp, vp;

            if (this.nodePosition.valuesPosition == 1)
            {
                int vr;                

                for (vr = 0; vr < this.colorDisposed; ++vr)
                {
                    if (this.nodePosition.lastVariable[vr])
                    {
                        break;
                    }
                }
                hp = this.variableCache / this.parentColor[vr].valuesPosition;
                vp = this.variableLength / this.parentColor[vr].variableCache;

            }
            else
            { // NonInterleaved:
                hp = this.variableCache;
                vp = this.variableLength;
            }

            for (int mw = 0; mw < this.dataInstance; mw += vp)
            {
                for (int nw = 0; nw < this.nameLength; nw += hp)
                {
                    if (this.activeTimer > 0 && this.containerHeader == 0)
                    {
                        int marker = this.ConnectComponent();
                        if (marker != this.optionsHeader) { return; }
                        if (++optionsHeader == 216) { optionsHeader = 208; }
                        this.DeployNode();
                    }

                    for (int pY = 0; pY < this.colorDisposed; ++pY)
                    {
                        if (this.nodePosition.lastVariable[pY])
                        {
                            int hp_, vp_;
                            int qi, qj;
                            int q_x8p;

                            hp_ = this.parentColor[pY].valuesPosition;
                            vp_ = this.parentColor[pY].variableCache;
                            qi = this.variableCache / hp_;
                            qj = this.variableLength / vp_;
                            q_x8p = qj / 8;

                            for (int mp = 0; mp < vp; mp += qj)
                            {
                                // mcu column
                                for (int np = 0; np < hp; np += qi)
                                {
                                    int[] m_w = this.previousMessage[pY];
                                    int offset = (mw + mp) * userDataID + (nw + np);
                                    for (int i = 0, j = 0; i < 8; i++, j += 8)
                                    {
                                        t[j + 0] = m_w[offset + 0];
                                        t[j + 1] = m_w[offset + 1];
                                        t[j + 2] = m_w[offset + 2];
                                        t[j + 3] = m_w[offset + 3];
                                        t[j + 4] = m_w[offset + 4];
                                        t[j + 5] = m_w[offset + 5];
                                        t[j + 6] = m_w[offset + 6];
                                        t[j + 7] = m_w[offset + 7];
                                        offset += userDataID * q_x8p;
                                    }

                                    if (this.lastVariable)
                                    {
                                        if (this.ExitClient(fontHeader[nodePosition.variableCache[pY]], filterInitialized[nodePosition.variableLength[pY]], ref parentColor[pY].userDataID, t) == false) return;
                                    }
                                    else
                                    {
                                        if (this.SelectSolution(fontHeader[nodePosition.variableCache[pY]], filterInitialized[nodePosition.variableLength[pY]], ref parentColor[pY].userDataID, t) == false) return;
                                    }
                                    m_w = this.previousMessage[pY];

                                    offset = (mw + mp) * userDataID + (nw + np);
                                    for (int i = 0, j = 0; i < 8; i++, j += 8)
                                    {
                                        m_w[offset + 0] = t[j + 0];
                                        m_w[offset + 1] = t[j + 1];
                                        m_w[offset + 2] = t[j + 2];
                                        m_w[offset + 3] = t[j + 3];
                                        m_w[offset + 4] = t[j + 4];
                                        m_w[offset + 5] = t[j + 5];
                                        m_w[offset + 6] = t[j + 6];
                                        m_w[offset + 7] = t[j + 7];
                                        offset += userDataID * q_x8p;
                                    } // i loop
                                } // np
                            } // mp
                        }
                    } // pY
                    this.containerHeader--;
                } // nw
            } // mw
        }

        private bool SelectSolution(JpegHuffmanTable lastVariable, JpegHuffmanTable valuesPosition, ref int variableCache, int[] variableLength)
        {
            int variableAvailable;
            int variableHeader = 0;

            if ((variableAvailable = this.FreeResource(lastVariable)) == 9999)
            {
                return false;
            }

            if (variableAvailable > 0)
            {
                if ((variableHeader = this.ClonePackage(variableAvailable)) == 9999)
                {
                    return false;
                }
            }

            variableLength[0] = variableCache = variableCache + variableHeader;

            for (int i = 1; i < 64; i++)
            {
                variableLength[i] = 0;
            }

            for (int i = 1; i < 64; )
            {
                int blockEnds = 0;

                int codeEnds;

                if ((codeEnds = this.FreeResource(valuesPosition)) == 9999)
                {
                    return false;
                }

                while (codeEnds == 240 && blockEnds < 48)
                {
                    blockEnds += 16;

                    if ((codeEnds = this.FreeResource(valuesPosition)) == 9999)
                    {
                        return false;
                    }
                }

                if (codeEnds == 0)
                {
                    break;
                }

                blockEnds += (codeEnds >> 4) & 0xF;
                variableAvailable = codeEnds & 0xF;

                if ((variableHeader = this.ClonePackage(variableAvailable)) == 9999)
                {
                    return false;
                }

                i += blockEnds;

                if (i < 64)
                {
                    int j = previousWindow[i++];

                    variableLength[j] = variableHeader;
                }
            }

            return true;
        }

        private bool ExitClient(JpegHuffmanTable lastVariable, JpegHuffmanTable valuesPosition, ref int variableCache, int[] variableLength)
        {
            int k = this.nodePosition.userDataID;

            if (k == 0)
            {
                int received;

                if (this.nodePosition.parentColor == 0)
                {
                    int nextPixelLength;

                    if ((nextPixelLength = this.FreeResource(lastVariable)) == 9999)
                    {
                        return false;
                    }

                    if (nextPixelLength > 0)
                    {
                        if ((received = this.ClonePackage(nextPixelLength)) == 9999)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        received = 0;
                    }

                    variableLength[0] += (variableCache = variableCache + received) << this.nodePosition.nodePosition;
                }
                else
                {
                    if ((received = this.DisableProject()) == -1)
                    {
                        return false;
                    }

                    variableLength[0] += received << this.nodePosition.nodePosition;
                }

                ++k;
            }

            if (this.nodePosition.categoryDisposed == 0)
            {
                return true;
            }

            if (this.activeVariable > 0)
            {
                while (k <= this.nodePosition.categoryDisposed)
                {
                    int b = previousWindow[k++];

                    if (variableLength[b] != 0)
                    {
                        int received;

                        if ((received = this.DisableProject()) == -1)
                        {
                            return false;
                        }

                        if (received != 0)
                        {
                            variableLength[b] += (variableLength[b] > 0 ? 1 : -1) << this.nodePosition.nodePosition;
                        }
                    }
                }
                this.activeVariable--;
                return true;
            }

            while (k <= this.nodePosition.categoryDisposed)
            {
                int secondPixelLength;

                if ((secondPixelLength = this.FreeResource(valuesPosition)) == 9999)
                {
                    return false;
                }

                if (secondPixelLength == 0xF0)
                {
                    for (int i = 0; i < 16;)
                    {
                        int b = previousWindow[(k++) % 64];

                        if (variableLength[b] == 0)
                        {
                            i++;
                            continue;
                        }

                        int received;

                        if ((received = this.DisableProject()) == -1)
                        {
                            return false;
                        }
                        if (received != 0)
                        {
                            variableLength[b] += (variableLength[b] > 0 ? 1 : -1) << this.nodePosition.nodePosition;
                        }
                    }
                    continue;
                }

                if ((secondPixelLength & 0xF) == 0)
                {
                    int runBits = secondPixelLength >> 4;
                    this.activeVariable = 0;
                    for (int i = 0; i < runBits; i++)
                    {
                        int received;

                        if ((received = this.DisableProject()) == -1)
                        {
                            return false;
                        }

                        this.activeVariable = (this.activeVariable << 1) | received;
                    }
                    this.activeVariable += 1 << runBits;

                    while (k <= this.nodePosition.categoryDisposed)
                    {
                        int b = previousWindow[k++];

                        if (variableLength[b] != 0)
                        {
                            int received;

                            if ((received = this.DisableProject()) == -1)
                            {
                                return false;
                            }
                            if (received != 0)
                            {
                                variableLength[b] += (variableLength[b] > 0 ? 1 : -1) << this.nodePosition.nodePosition;
                            }
                        }
                    }
                    this.activeVariable--;
                    break;
                }

                int blockEnds;
                int variableHeader;
                int nextPixelLength;

                blockEnds = (secondPixelLength >> 4) & 0xF;
                variableHeader = secondPixelLength & 0xF;

                if ((nextPixelLength = this.ClonePackage(variableHeader)) == 9999)
                {
                    return false;
                }

                int target = 0;

                for (int i = 0; i <= blockEnds; i++)
                {
                    target = previousWindow[(k++) % 64];

                    while (variableLength[target] != 0)
                    {
                        int received;

                        if ((received = this.DisableProject()) == -1)
                        {
                            return false;
                        }
                        if (received != 0)
                        {
                            variableLength[target] += (variableLength[target] > 0 ? 1 : -1) << this.nodePosition.nodePosition;
                        }
                        target = previousWindow[(k++) % 64];
                    }
                }
                variableLength[target] = nextPixelLength << this.nodePosition.nodePosition;
            }
            return true;
        }

        private void HideServer()
        {
            int[] t = new int[64];
            int[] block8x8 = new int[64];

            for (int mw = 0; mw < this.categoryDisposed; mw += this.variableLength)
            {
                for (int nw = 0; nw < this.userDataID; nw += this.variableCache)
                {
                    // for each component...
                    for (int pY = 0; pY < this.colorDisposed; ++pY)
                    {
                        short[] qt = this.uriMap[this.parentColor[pY].variableLength];
                        int hp = this.parentColor[pY].valuesPosition;
                        int vp = this.parentColor[pY].variableCache;
                        int qi = this.variableCache / hp;
                        int qj = this.variableLength / vp;

                        int q_x8 = qi / 8;
                        int q_x8p = qj / 8;

                        for (int mp = 0; mp < this.variableLength; mp += qj)
                        {
                            for (int np = 0; np < this.variableCache; np += qi)
                            {
                                int[] m_w = this.previousMessage[pY];
                                int offset = (mw + mp) * userDataID + (nw + np);
                                for (int i = 0, j = 0; i < 8; i++, j += 8)
                                {
                                    t[j + 0] = m_w[offset + 0];
                                    t[j + 1] = m_w[offset + 1];
                                    t[j + 2] = m_w[offset + 2];
                                    t[j + 3] = m_w[offset + 3];
                                    t[j + 4] = m_w[offset + 4];
                                    t[j + 5] = m_w[offset + 5];
                                    t[j + 6] = m_w[offset + 6];
                                    t[j + 7] = m_w[offset + 7];
                                    offset += userDataID * q_x8p;
                                }

                                this.SaveComponent(qt, t, block8x8);

                                m_w = this.previousMessage[pY];
                                offset = (mw + mp) * userDataID + (nw + np);

                                if ((q_x8 == 1) && (q_x8p == 1))
                                {
                                    for (int i = 0, j = 0; i < 8; i++, j += 8)
                                    {
                                        m_w[offset + 0] = ((block8x8[j + 0]) & 0xFF);
                                        m_w[offset + 1] = ((block8x8[j + 1]) & 0xFF);
                                        m_w[offset + 2] = ((block8x8[j + 2]) & 0xFF);
                                        m_w[offset + 3] = ((block8x8[j + 3]) & 0xFF);
                                        m_w[offset + 4] = ((block8x8[j + 4]) & 0xFF);
                                        m_w[offset + 5] = ((block8x8[j + 5]) & 0xFF);
                                        m_w[offset + 6] = ((block8x8[j + 6]) & 0xFF);
                                        m_w[offset + 7] = ((block8x8[j + 7]) & 0xFF);
                                        offset += userDataID;
                                    }
                                }
                                else if ((q_x8 == 2) && (q_x8p == 2))
                                {
                                    int offsetp = offset + userDataID;
                                    for (int i = 0, j = 0; i < 16; i += 2, j += 8)
                                    {
                                        m_w[offset + 0] = m_w[offset + 1] = m_w[offsetp + 0] = m_w[offsetp + 1] = (block8x8[j + 0] & 0xFF);
                                        m_w[offset + 2] = m_w[offset + 3] = m_w[offsetp + 2] = m_w[offsetp + 3] = (block8x8[j + 1] & 0xFF);
                                        m_w[offset + 4] = m_w[offset + 5] = m_w[offsetp + 4] = m_w[offsetp + 5] = (block8x8[j + 2] & 0xFF);
                                        m_w[offset + 6] = m_w[offset + 7] = m_w[offsetp + 6] = m_w[offsetp + 7] = (block8x8[j + 3] & 0xFF);
                                        m_w[offset + 8] = m_w[offset + 9] = m_w[offsetp + 8] = m_w[offsetp + 9] = (block8x8[j + 4] & 0xFF);
                                        m_w[offset + 10] = m_w[offset + 11] = m_w[offsetp + 10] = m_w[offsetp + 11] = (block8x8[j + 5] & 0xFF);
                                        m_w[offset + 12] = m_w[offset + 13] = m_w[offsetp + 12] = m_w[offsetp + 13] = (block8x8[j + 6] & 0xFF);
                                        m_w[offset + 14] = m_w[offset + 15] = m_w[offsetp + 14] = m_w[offsetp + 15] = (block8x8[j + 7] & 0xFF);
                                        offset += userDataID * 2;
                                        offsetp += userDataID * 2;
                                    }
                                }
                                else
                                {
                                    for (int i = 0, j = 0; i < 8; i++, j += 8)
                                    {
                                        for (int n = 0, m = 0; n < 8; n++, m += q_x8)
                                        {
                                            int pu = offset + m;
                                            for (int q = 0; q < q_x8p; q++)
                                            {
                                                for (int l = 0; l < q_x8; l++)
                                                {
                                                    m_w[pu + l] = (byte)(block8x8[j + n] & 0xFF);
                                                }
                                                pu += userDataID;
                                            }
                                        }
                                        offset += userDataID * q_x8p;
                                    }
                                }
                            } // np
                        } // mp
                    } // pY

                    if (this.sessionCollection != 0)
                    {
                        int temp1, temp2;

                        if (this.colorDisposed == 3)
                        {
                            for (int hr = 0; hr < this.variableLength; hr++)
                            {
                                int[] m_0 = this.previousMessage[0];
                                int pmsx0 = (mw + hr) * userDataID + nw;
                                int[] m_1 = this.previousMessage[1];
                                int pmsx1 = (mw + hr) * userDataID + nw;
                                int[] m_2 = this.previousMessage[2];
                                int pmsx2 = (mw + hr) * userDataID + nw;

                                for (int vr = 0; vr < this.variableCache; vr++)
                                {
                                    int c_mp_hr = m_0[pmsx0];
                                    int c1 = m_1[pmsx1] - 128;
                                    int c2 = m_2[pmsx2] - 128;

                                    int d = ((c_mp_hr << 16) + managerCount * c2 + 32768) >> 16;
                                    m_0[pmsx0++] = this.activeName[rootCategory + d];

                                    temp1 = ((c_mp_hr << 16) + childOptions * c1 + variableEnabled * c2 + 32768) >> 16;
                                    m_1[pmsx1++] = this.activeName[rootCategory + temp1];

                                    temp2 = ((c_mp_hr << 16) + lineMap * c1 + 32768) >> 16;
                                    m_2[pmsx2++] = this.activeName[rootCategory + temp2];
                                }
                            }
                        }
                        else if (this.colorDisposed == 4)
                        {
                            for (int hr = 0; hr < this.variableLength; hr++)
                            {
                                int[] m_0 = this.previousMessage[0];
                                int pmsx0 = (mw + hr) * userDataID + nw;
                                int[] m_1 = this.previousMessage[1];
                                int pmsx1 = (mw + hr) * userDataID + nw;
                                int[] m_2 = this.previousMessage[2];
                                int pmsx2 = (mw + hr) * userDataID + nw;

                                for (int vr = 0; vr < this.variableCache; vr++)
                                {
                                    int c_mp_hr = m_0[pmsx0];
                                    int c1 = m_1[pmsx1] - 128;
                                    int c2 = m_2[pmsx2] - 128;

                                    int d = ((c_mp_hr << 16) + managerCount * c2 + 32768) >> 16;
                                    m_0[pmsx0++] = (byte)(255 - this.activeName[rootCategory + d]);

                                    temp1 = ((c_mp_hr << 16) + childOptions * c1 + variableEnabled * c2 + 32768) >> 16;
                                    m_1[pmsx1++] = (byte)(255 - this.activeName[rootCategory + temp1]);

                                    temp2 = ((c_mp_hr << 16) + lineMap * c1 + 32768) >> 16;
                                    m_2[pmsx2++] = (byte)(255 - this.activeName[rootCategory + temp2]);
                                }
                            }
                        }
                    } // color transform
                } // nw
            } // mw
        }

        private void SaveComponent(short[] lastVariable, int[] valuesPosition, int[] variableCache)
        {
            int i;

            for (i = 0; i < 64; ++i)
            {
                valuesPosition[i] *= lastVariable[i];
            }

            /* Pass 1: process rows. */
            for (i = 0; i < 64; i += 8)
            {
                if (valuesPosition[i + 1] == 0 && valuesPosition[i + 2] == 0 && valuesPosition[i + 3] == 0 && valuesPosition[i + 4] == 0 &&
                   valuesPosition[i + 5] == 0 && valuesPosition[i + 6] == 0 && valuesPosition[i + 7] == 0)
                {
                    int a;

                    a = (lockToken * valuesPosition[i] + 512) >> 10;
                    valuesPosition[i] = a;
                    valuesPosition[i + 1] = a;
                    valuesPosition[i + 2] = a;
                    valuesPosition[i + 3] = a;
                    valuesPosition[i + 4] = a;
                    valuesPosition[i + 5] = a;
                    valuesPosition[i + 6] = a;
                    valuesPosition[i + 7] = a;

                    continue;
                }

                int x0, x1, x2, x3, x4, x5, x6, x7, tmp;

                x0 = (lockToken * valuesPosition[i] + 128) >> 8;
                x1 = (lockToken * valuesPosition[i + 4] + 128) >> 8;
                x2 = valuesPosition[i + 2];
                x3 = valuesPosition[i + 6];
                x4 = (syncObjectSet * (valuesPosition[i + 1] - valuesPosition[i + 7]) + 128) >> 8;
                x5 = (syncObjectSet * (valuesPosition[i + 1] + valuesPosition[i + 7]) + 128) >> 8;
                x6 = valuesPosition[i + 3] << 4;
                x7 = valuesPosition[i + 5] << 4;

                tmp = (x0 - x1 + 1) >> 1;
                x0 = (x0 + x1 + 1) >> 1;
                x1 = tmp;

                tmp = (x2 * currentName + x3 * timerCount + 128) >> 8;
                x2 = (x2 * timerCount - x3 * currentName + 128) >> 8;
                x3 = tmp;

                tmp = (x4 - x7 + 1) >> 1;
                x4 = (x4 + x7 + 1) >> 1;
                x7 = tmp;

                tmp = (x5 + x6 + 1) >> 1;
                x6 = (x5 - x6 + 1) >> 1;
                x5 = tmp;

                tmp = (x0 - x3 + 1) >> 1;
                x0 = (x0 + x3 + 1) >> 1;
                x3 = tmp;

                tmp = (x1 - x2 + 1) >> 1;
                x1 = (x1 + x2 + 1) >> 1;
                x2 = tmp;

                tmp = (x4 * generatorCount + x5 * previousUserData + 2048) >> 12;
                x4 = (x4 * previousUserData - x5 * generatorCount + 2048) >> 12;
                x5 = tmp;

                tmp = (x6 * wrapperInstance + x7 * currentSyncObject + 2048) >> 12;
                x6 = (x6 * currentSyncObject - x7 * wrapperInstance + 2048) >> 12;
                x7 = tmp;

                valuesPosition[i] = (x0 + x5);
                valuesPosition[i + 7] = (x0 - x5);
                valuesPosition[i + 1] = (x1 + x7);
                valuesPosition[i + 6] = (x1 - x7);
                valuesPosition[i + 2] = (x2 + x6);
                valuesPosition[i + 5] = (x2 - x6);
                valuesPosition[i + 3] = (x3 + x4);
                valuesPosition[i + 4] = (x3 - x4);
            }

            /* Pass 2: process columns. */

            for (i = 0; i < 8; ++i)
            {
                if (valuesPosition[i + 8] == 0 && valuesPosition[i + 16] == 0 && valuesPosition[i + 24] == 0 && valuesPosition[i + 32] == 0 &&
                    valuesPosition[i + 40] == 0 && valuesPosition[i + 48] == 0 && valuesPosition[i + 56] == 0)
                {
                    int a;

                    a = (lockToken * valuesPosition[i + 0] + 8192) >> 14;
                    valuesPosition[i + 0] = a;
                    valuesPosition[i + 8] = a;
                    valuesPosition[i + 16] = a;
                    valuesPosition[i + 24] = a;
                    valuesPosition[i + 32] = a;
                    valuesPosition[i + 40] = a;
                    valuesPosition[i + 48] = a;
                    valuesPosition[i + 56] = a;

                    continue;
                }

                int x0, x1, x2, x3, x4, x5, x6, x7, tmp;

                x0 = (lockToken * valuesPosition[i] + 2048) >> 12;
                x1 = (lockToken * valuesPosition[i + 32] + 2048) >> 12;
                x2 = valuesPosition[i + 16];
                x3 = valuesPosition[i + 48];
                x4 = (syncObjectSet * (valuesPosition[i + 8] - valuesPosition[i + 56]) + 2048) >> 12;
                x5 = (syncObjectSet * (valuesPosition[i + 8] + valuesPosition[i + 56]) + 2048) >> 12;
                x6 = valuesPosition[i + 24];
                x7 = valuesPosition[i + 40];

                tmp = (x0 - x1 + 1) >> 1;
                x0 = (x0 + x1 + 1) >> 1;
                x1 = tmp;

                tmp = (x2 * currentName + x3 * timerCount + 2048) >> 12;
                x2 = (x2 * timerCount - x3 * currentName + 2048) >> 12;
                x3 = tmp;

                tmp = (x4 - x7 + 1) >> 1;
                x4 = (x4 + x7 + 1) >> 1;
                x7 = tmp;

                tmp = (x5 + x6 + 1) >> 1;
                x6 = (x5 - x6 + 1) >> 1;
                x5 = tmp;

                tmp = (x0 - x3 + 1) >> 1;
                x0 = (x0 + x3 + 1) >> 1;
                x3 = tmp;

                tmp = (x1 - x2 + 1) >> 1;
                x1 = (x1 + x2 + 1) >> 1;
                x2 = tmp;

                tmp = (x4 * generatorCount + x5 * previousUserData + 2048) >> 12;
                x4 = (x4 * previousUserData - x5 * generatorCount + 2048) >> 12;
                x5 = tmp;

                tmp = (x6 * wrapperInstance + x7 * currentSyncObject + 2048) >> 12;
                x6 = (x6 * currentSyncObject - x7 * wrapperInstance + 2048) >> 12;
                x7 = tmp;

                valuesPosition[i] = (x0 + x5);
                valuesPosition[i + 56] = (x0 - x5);
                valuesPosition[i + 8] = (x1 + x7);
                valuesPosition[i + 48] = (x1 - x7);
                valuesPosition[i + 16] = (x2 + x6);
                valuesPosition[i + 40] = (x2 - x6);
                valuesPosition[i + 24] = (x3 + x4);
                valuesPosition[i + 32] = (x3 - x4);
            }

            /* Clamp to 0..255 */

            for (i = 0; i < 64; ++i)
            {
                int j = 384 + ((valuesPosition[i] + 8) >> 4);
                if (j >= 0 && j < activeName.Length)
                {
                    variableCache[i] = activeName[j];
                }
            }
        }

        private int FreeResource(JpegHuffmanTable lastVariable)
        {
            short i;
            int j;
            int bits;

            i = 0;

            for (j = 0; j < 16; )
            {
                if ((bits = this.DisableProject()) == -1)
                {
                    return 9999;
                }

                i = (short)((i << 1) + bits);

                j++;

                if ((i - lastVariable.valuesPosition[j]) < lastVariable.variableCache[j])
                {
                    i -= (short)lastVariable.valuesPosition[j];
                    return lastVariable.variableLength[lastVariable.lastVariable[j] + i];
                }
            }
            return 9999;
        }

        private int ClonePackage(int lastVariable)
        {
            /* construct a value with the given number of bits that was read from
              the input data stream. The bit reader assumes that the next value
              on the top of the input source is the MSB value. This method will
              construct a value and return it to the caller. */
            int value = 0;
            int bits;

            for (int i = 0; i < lastVariable; ++i)
            {
                if ((bits = this.DisableProject()) == -1)
                {
                    return 9999;
                }

                value = (value << 1) + bits;
            }

            if (value < (1 << (lastVariable - 1)))
            {
                value = value - ((1 << lastVariable) - 1);
            }

            return value;
        }

        private int DisableProject()
        {
            if (this.nameAvailable == 0)
            {
                int result;

                if ((result = this.EditImage()) == -1)
                {
                    return -1;
                }

                if (result == 0xFF)
                {
                    int count;
                    do
                    {
                        count = this.EditImage();
                    } while (count == 0xFF);

                    if (count != 0)
                    {
                        return -1;
                    }
                }

                this.wrapperInitialized = result;
                this.nameAvailable = 8;
            }

            int bit = (this.wrapperInitialized >> (this.nameAvailable - 1)) & 1;
            this.nameAvailable--;
            return bit;
        }

        internal bool ProcessPackage()
        {
            int marker = 0;

            bool scanDone = false;

            while (!scanDone)
            {
                /* General purpose markers */
                marker = this.ConnectComponent();

                switch (marker)
                {
                    // Image Components
                    case 0xC0:
                    case 0xC1:
                        if (this.ClearProject() == false) return false; break;
                    case 0xC2:
                        if (this.UncheckCommand() == false) return false; break;
                    case 0xC4:
                        if (this.FormatNode() == false) return false; break;

                    // Stream Components
                    case 0xD9:
                        return false;
                    case 0xDA:
                        if (this.RebuildReference() == false) return false; else scanDone = true; break;
                    case 0xDB:
                        if (this.InsertCommand() == false) return false; break;
                    case 0xDD:
                        if (this.RemoveDisk() == false) return false; break;

                    // Miscellaneous Components
                    case 0xE0:
                        if (this.UpdateServer() == false) return false; break;
                    case 0xE1:
                        this.EnableReference(); break;
                    case 0xEE:
                        if (this.CopyPath() == false) return false; break;

                    // Rest to Terminations ...
                    case 0xD8:
                        break;
                    default:
                        if (marker == -1) { return false; }
                        else if (marker >= 0xE0)
                        {
                            int i = (this.EnableConfig() - 2);

                            for (int c = 0; c < i; ++c)
                            {
                                int t = this.EditImage();
                            }
                        }
                        else { return false; }
                        break;
                }
            }
            return true;
        }

        private bool ClearProject()
        {
            int length = this.EnableConfig();

            int precision = this.EditImage();

            this.dataInstance = this.EnableConfig();
            this.nameLength = this.EnableConfig();

            this.colorDisposed = this.EditImage();

            if (this.colorDisposed <= 0 || this.colorDisposed > 4)
            {
                this.colorDisposed = 0;
                return false;
            }

            if (precision != 8)
            {
                return false;
            }

            if (this.nameLength <= 0 || this.dataInstance < 0)
            {
                return false;
            }

            for (int i = 0; i < this.colorDisposed; ++i)
            {
                parentColor[i] = new JpegComponent();
                parentColor[i].lastVariable = this.EditImage();
                int t = this.EditImage();
                parentColor[i].valuesPosition = (t >> 4) & 0xF;
                parentColor[i].variableCache = t & 0xF;
                parentColor[i].variableLength = EditImage();

                if (!IsValidComponent(parentColor[i]))
                {
                    return false;
                }
            }

            this.lastVariable = false;
            return true;
        }

        private bool UncheckCommand()
        {
            int length = this.EnableConfig();
            int precision = this.EditImage();

            this.dataInstance = this.EnableConfig();
            this.nameLength = this.EnableConfig();

            this.colorDisposed = this.EditImage();

            if (this.colorDisposed <= 0 || this.colorDisposed > 4)
            {
                this.colorDisposed = 0;
                return false;
            }

            if (precision != 8)
            {
                return false;
            }

            if (this.nameLength <= 0 || this.dataInstance < 0)
            {
                return false;
            }

            for (int i = 0; i < this.colorDisposed; ++i)
            {
                this.parentColor[i] = new JpegComponent();
                this.parentColor[i].lastVariable = this.EditImage();
                int t = this.EditImage();
                this.parentColor[i].valuesPosition = (t >> 4) & 0xF;
                this.parentColor[i].variableCache = t & 0xF;
                this.parentColor[i].variableLength = this.EditImage();

                if (!IsValidComponent(this.parentColor[i]))
                {
                    return false;
                }
            }

            this.lastVariable = true;
            return true;
        }

        private static bool IsValidComponent(JpegComponent component)
        {
            return component.valuesPosition >= 1 && component.valuesPosition <= 4
                && component.variableCache >= 1 && component.variableCache <= 4
                && component.variableLength >= 0 && component.variableLength < 4;
        }

        private bool RebuildReference()
        {
            int length = (this.EnableConfig() - 2);
            this.nodePosition.valuesPosition = this.EditImage();

            if (this.nodePosition.valuesPosition <= 0 || this.nodePosition.valuesPosition > 4)
            {
                this.nodePosition.valuesPosition = 0;
                return false;
            }

            length--;

            if (length != (2 * this.nodePosition.valuesPosition + 3))
            {
                return false;
            }

            this.valuesPosition = (this.nodePosition.valuesPosition == this.colorDisposed);

            // Reset to zero just in case
            int k;

            for (k = 0; k < this.colorDisposed; ++k) { this.nodePosition.lastVariable[k] = false; }

            for (k = 0; k < this.nodePosition.valuesPosition; ++k)
            {
                int f = this.EditImage();
                int index;

                if (f == this.parentColor[k].lastVariable)
                {
                    index = k;
                }
                else
                {
                    for (index = 0; index < this.colorDisposed; index++)
                    {
                        if (f == this.parentColor[index].lastVariable) { break; }
                    }

                    if (index == this.colorDisposed)
                    {
                        return false;
                    }
                }
                this.nodePosition.lastVariable[index] = true;
                int t = this.EditImage();
                this.nodePosition.variableCache[index] = (t >> 4) & 0xF;
                this.nodePosition.variableLength[index] = t & 0xF;

                if (t < 0 || this.nodePosition.variableCache[index] >= 4 || this.nodePosition.variableLength[index] >= 4)
                {
                    return false;
                }
            }
            this.nodePosition.userDataID = this.EditImage();
            this.nodePosition.categoryDisposed = this.EditImage();
            int l = this.EditImage();
            this.nodePosition.parentColor = (l >> 4) & 0xF;
            this.nodePosition.nodePosition = l & 0xF;
            return true;
        }

        private bool InsertCommand()
        {
            int length = (this.EnableConfig() - 2);

            while (length > 0)
            {
                int t = this.EditImage();

                byte precision = (byte)((t >> 4) & 0xF);
                t &= 0xF;

                if (precision > 1 || t >= 4)
                {
                    return false;
                }

                if (t == this.firstCategory) { this.firstCategory = t + 1; }

                for (int i = 0; i < 64; ++i)
                {
                    if (precision != 0) { uriMap[t][previousWindow[i]] = (short)this.EnableConfig(); }
                    else { uriMap[t][previousWindow[i]] = (short)(this.EditImage()); }
                }

                if (precision != 0) { length -= 129; } else { length -= 65; }
            }
            return true;
        }

        private bool FormatNode()
        {
            int length = (this.EnableConfig() - 2);

            while (length > 0)
            {
                int yp = this.EditImage();
                length--;

                if ((yp & 0xF) >= 4) { return false; }

                JpegHuffmanTable node;

                if ((yp & 0x10) != 0)
                {
                    yp &= 0xF;
                    if (yp >= this.rootQuery) { this.rootQuery = yp + 1; }
                    node = this.filterInitialized[yp];
                }
                else
                {
                    yp &= 0xF;
                    if (yp >= this.currentId) { this.currentId = yp + 1; }
                    node = this.fontHeader[yp];
                }

                int a = 0;
                short b = 0;

                for (int i = 1; i <= 16; ++i)
                {
                    int t = this.EditImage();
                    node.lastVariable[i] = a;
                    node.valuesPosition[i] = b;
                    node.variableCache[i] = (short)t;
                    a = a + t;
                    b = (short)((b + t) << 1);
                }
                length -= 16;

                for (int i = 0; i < a; ++i)
                {
                    node.variableLength[i] = this.EditImage();
                }
                length -= a;
            }
            return true;
        }

        private bool RemoveDisk()
        {
            int length = this.EnableConfig();

            if (length != 4) { return false; }

            this.activeTimer = this.EnableConfig();

            return true;
        }

        private bool UpdateServer()
        {
            char[] tag = new char[5];

            int length = this.EnableConfig();

            length = length - 2;

            if (length >= 5)
            {
                for (int i = 0; i < 5; ++i)
                {
                    int t;

                    if ((t = this.EditImage()) == -1)
                    {
                        return false;
                    }

                    tag[i] = (char)t;
                }

                length -= 5;

                if (tag[0] == 'J' && tag[1] == 'F' && tag[2] == 'I' && tag[3] == 'F' && tag[4] == '\0')
                {
                    this.activeOptions = true;
                }
            }

            while (length > 0)
            {
                if (this.EditImage() == -1)
                {
                    return false;
                }
                --length;
            }
            return true;
        }

        private bool CopyPath()
        {
            char[] app = new char[12];

            int length = this.EnableConfig();
            if (length < 14)
            {
                return false;
            }

            for (int i = 0; i < 12; ++i)
            {
                int t;

                if ((t = this.EditImage()) == -1)
                {
                    return false;
                }

                app[i] = (char)t;
            }

            String str = new String(app);

            if (str.IndexOf("Adobe") == -1)
            {
                return false;
            }

            this.sessionCollection = app[11];
            this.timerAvailable = true;

            for (int i = 14; i < length; ++i)
            {
                if (this.EditImage() == -1)
                {
                    return false;
                }
            }

            return true;
        }

        private void EnableReference()
        {
            byte[] buff = new byte[64];

            int var = PdfNumberReader.ReadUShort(this.managerSet, buff);

            byte[] data = new byte[var - 2];

            this.managerSet.Read(data, 0, data.Length);

            MemoryStream mem = new MemoryStream(data);

            int bytesAvailable = mem.Read(buff, 0, 4);

            if (buff[0] != (byte)'E' || buff[1] != (byte)'x' || buff[2] != (byte)'i' || buff[3] != (byte)'f')
            {
                return;
            }

            int version = PdfNumberReader.ReadUShort(mem, buff);

            if (version != 0)
            {
                return;
            }

            long referencePosition = mem.Position;

            TiffDirectoryReader resolver = new TiffDirectoryReader();

            resolver.BuildBuilder(mem, referencePosition, false, false);

            TiffIfdEntry command = null;

            if (resolver.UpdateRegistry[0].JoinSymbol.TryGetValue(TiffTagNumber.currentId, out command))
            {
                this.currentOptions = (int)(command.CopyAction);
            }
        }

        private bool DisposeToolbar()
        {
            int marker = this.ConnectComponent();
            if (marker != 0xD9)
            {
                return false;
            }
            return true;
        }

        private int ConnectComponent()
        {
            int a;

            while (true)
            {
                a = this.EditImage();

                // a frame marker must start with 0xFF...
                if (a != 0xFF && a != (-1))
                {
                    continue;
                }

                do // Actually can only have on leading 0xFF, but just in case.
                {
                    a = this.EditImage();
                } while (a == 0xFF);

                // The value cannot be 0
                if (a != 0)
                {
                    break;
                }
            }
            return a;
        }

        private int EnableConfig()
        {
            int pleft, pright;

            if ((pleft = this.EditImage()) == -1)
            {
                return -1;
            }

            if ((pright = this.EditImage()) == -1)
            {
                return -1;
            }

            return (pleft << 8) + pright;
        }

        private int EditImage()
        {
            return this.managerSet.ReadByte();
        }
    }
}
