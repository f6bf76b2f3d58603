using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Services;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    internal class JpegStreamDecoder
    {
        private bool progressive = false;
        private bool interleaved = false;
        private JpegComponent[] frameComponents = new JpegComponent[4];
        private int width = 0;
        private int height = 0;
        private int componentCount = 0;
        private JpegScanHeader scan = new JpegScanHeader();
        private int mcuWidth;
        private int mcuHeight;
        private int orientation;
        private int bufferWidth;
        private int bufferHeight;
        private int colorTransform;
        private int tableInitialized;
        private short[][] quantTables;
        private JpegHuffmanTable[] dcTables;
        private JpegHuffmanTable[] acTables;
        private bool jfifFound;
        private int[][][] rowBuffers;
        private int[][] imageBuffers;
        private int[] clampTable;
        private bool adobeFound;
        private int restartInterval;
        private int quantTableCount;
        private int dcTableCount;
        private int acTableCount;
        private int outComponent;
        private int outColumn;
        private int outRow;
        private int mcuRowLine;
        private int restartsLeft;
        private int nextRestartMarker;
        private int eobRun;
        private int bitBuffer;
        private int bitsLeft;
        private Stream inputStream;
        private bool cmykConvert;
        /// <summary>
        /// The IDCT constants are cosines and sines of multiples of pi/16 in 12-bit fixed point.
        /// For example, 4017 ≈ 4096·cos(pi/16), 5793 ≈ 4096·√2 and 2896 ≈ 4096·√2/2.
        /// </summary>
        private const int cos1 = 4017;
        private const int sin1 = 799;
        private const int cos3 = 3406;
        private const int sin3 = 2276;
        private const int sin2 = 1567;
        private const int cos2 = 3784;
        private const int sqrt2 = 5793;
        private const int halfSqrt2 = 2896;
        /// <summary>
        /// The colour factors are in 16-bit fixed point: 91881/65536 ≈ 1.402, -22553/65536 ≈
        /// -0.344, -46802/65536 ≈ -0.714 and 116130/65536 ≈ 1.772.
        /// </summary>
        private const int crToR = 91881;
        private const int cbToG = -22553;
        private const int crToG = -46802;
        private const int cbToB = 116130;
        private const int clampOffset = 256;

        internal JpegStreamDecoder(Stream lastVariable)
        {
            this.inputStream = lastVariable;

            // -1 means no Adobe segment has set the transform yet.
            this.colorTransform = -1;
            this.progressive = this.interleaved = false;
            this.width = this.height = 0;
            this.orientation = 1;
            this.mcuWidth = this.mcuHeight = 0;
            this.componentCount = 0;
            this.outComponent = 0;
            this.outColumn = this.outRow = this.mcuRowLine = 0;
            this.rowBuffers = new int[4][][];
            this.imageBuffers = new int[4][];
            this.rowBuffers[0] = new int[32][];
            this.rowBuffers[1] = new int[32][];
            this.rowBuffers[2] = new int[32][];
            this.rowBuffers[3] = new int[32][];
            this.quantTables = new short[4][] { new short[64], new short[64], new short[64], new short[64] };
            this.dcTables = new JpegHuffmanTable[] { new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable() };
            this.acTables = new JpegHuffmanTable[] { new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable(), new JpegHuffmanTable() };
            {
                int i;
                for (i = 0; i < 4; ++i)
                {
                    int j;
                    for (j = 0; j < 32; ++j)
                    {
                        this.rowBuffers[i][j] = null;
                    }
                    this.imageBuffers[i] = null;
                }
                if (tableInitialized == 0)
                {
                    this.clampTable = new int[768];

                    int c;

                    // Builds a lookup in which clampTable[clampOffset + c] is c clamped to 0..255,
                    // for c from -256 to 511. Callers must keep their index within that range.
                    // tableInitialized starts at 0 in every instance, so each decoder builds its
                    // own table.
                    for (c = -(256); c < 0; c++) { clampTable[clampOffset + c] = 0; }

                    for (c = 0; c < clampOffset; c++) { clampTable[clampOffset + c] = c; }

                    for (c = clampOffset; c < 512; c++) { clampTable[clampOffset + c] = 255; }

                    tableInitialized = 1;
                }
            }
        }

        private static int[] zigZag = new int[]{
      0,  1,  8, 16,  9,  2,  3, 10,
      17, 24, 32, 25, 18, 11,  4,  5,
      12, 19, 26, 33, 40, 48, 41, 34,
      27, 20, 13,  6,  7, 14, 21, 28,
      35, 42, 49, 56, 57, 50, 43, 36,
      29, 22, 15, 23, 30, 37, 44, 51,
      58, 59, 52, 45, 38, 31, 39, 46,
      53, 60, 61, 54, 47, 55, 62, 63
    };

        internal int Width
        {
            get { return this.width; }
        }

        internal int Height
        {
            get { return this.height; }
        }

        internal int ComponentCount
        {
            get { return this.componentCount; }
        }

        internal int Orientation
        {
            get { return this.orientation; }
        }

        internal bool AdobeMarkerFound
        {
            get { return this.adobeFound; }
        }

        /// <summary>
        /// Reads the headers up to the first scan and sets up decoding. Progressive images, and
        /// baseline files whose first scan holds only some of the components, are decoded
        /// completely into imageBuffers here. A baseline first scan holding all components is
        /// instead decoded one MCU row at a time as pixels are read. On a header failure it returns
        /// false and reads return nothing.
        /// </summary>
        internal bool Decode(bool lastVariable, int valuesPosition)
        {
            this.cmykConvert = lastVariable;
            this.progressive = this.interleaved = false;
            this.width = this.height = 0;
            this.componentCount = 0;
            this.quantTableCount = this.dcTableCount = this.acTableCount = 0;
            this.jfifFound = this.adobeFound = false;
            this.restartInterval = 0;

            if (this.ReadMarkers() == false)
            {
                // Makes ReadSample and ReadPixel report the end of data at once.
                this.outRow = this.height;
                return false;
            }

            if (valuesPosition >= 0)
            {
                // A non-negative second argument replaces the frame height, which lets a frame
                // that declares height 0 be decoded.
                this.height = valuesPosition;
            }

            if (this.componentCount == 1)
            {
                // A single-component image has one 8x8 block per MCU, whatever sampling its header
                // declares.
                this.frameComponents[0].horizontalSampling = this.frameComponents[0].verticalSampling = 1;
            }

            this.mcuWidth = this.frameComponents[0].horizontalSampling;
            this.mcuHeight = this.frameComponents[0].verticalSampling;

            for (int i = 1; i < this.componentCount; ++i)
            {
                if (this.frameComponents[i].horizontalSampling > this.mcuWidth)
                    this.mcuWidth = this.frameComponents[i].horizontalSampling;

                if (this.frameComponents[i].verticalSampling > this.mcuHeight)
                    this.mcuHeight = this.frameComponents[i].verticalSampling;
            }

            // The MCU size in pixels is 8 times the largest sampling factors. Example: Y at 2x2
            // with Cb and Cr at 1x1 gives 16x16 MCUs, and each chroma sample covers 2x2 pixels.
            this.mcuWidth *= 8;
            this.mcuHeight *= 8;

            // -1 means no Adobe segment set the transform. Three components are treated as YCbCr
            // unless there is no JFIF segment and the component ids are 'R', 'G' and 'B'. Other
            // component counts are not converted.
            if (this.colorTransform == -1)
            {
                if (this.componentCount == 3)
                {
                    if (this.jfifFound) { this.colorTransform = 1; }
                    else
                    {
                        if (frameComponents[0].id == (byte)'R' && frameComponents[1].id == (byte)'G' && frameComponents[2].id == (byte)'B')
                        {
                            this.colorTransform = 0;
                        }
                        else
                        {
                            this.colorTransform = 1;
                        }
                    }
                }
                else { this.colorTransform = 0; }
            }
            // The path is chosen from the first scan header only.
            if (this.progressive || this.interleaved == false)
            {
                // Rounds up to whole MCUs. Example: a width of 100 with 16-pixel MCUs gives 112.
                this.bufferWidth = ((width + mcuWidth - 1) / mcuWidth) * mcuWidth;
                this.bufferHeight = ((height + mcuHeight - 1) / mcuHeight) * mcuHeight;

                for (int i = 0; i < this.componentCount; ++i)
                {
                    this.imageBuffers[i] = new int[this.bufferWidth * bufferHeight];
                }

                // Each pass decodes one scan, starting at RST0 (208, 0xD0). ReadMarkers then reads
                // the tables and header of the next scan; it returns false at EOI or on an error,
                // which ends the loop.
                do
                {
                    nextRestartMarker = 208;
                    ResetScanState();
                    DecodeProgressiveScan();
                }
                while (this.ReadMarkers());

                // The IDCT waits until every scan has been read, because progressive scans keep
                // refining the stored coefficients.
                this.DequantizeAndConvert();

                this.outComponent = 0;
                this.outColumn = 0;
                this.outRow = 0;
            }
            else
            {
                this.bufferWidth = ((width + mcuWidth - 1) / mcuWidth) * mcuWidth;

                for (int i = 0; i < this.componentCount; ++i)
                {
                    for (int j = 0; j < this.mcuHeight; ++j)
                    {
                        // mcuHeight is at most 32 (sampling up to 4 times 8), which matches the 32
                        // row slots per component.
                        this.rowBuffers[i][j] = new int[bufferWidth];
                    }
                }
                this.outComponent = 0;
                this.outColumn = 0;
                this.outRow = 0;
                // Setting mcuRowLine to mcuHeight makes the first read decode the first MCU row.
                this.mcuRowLine = this.mcuHeight;
                nextRestartMarker = 208;
                ResetScanState();
            }

            return true;
        }

        /// <summary>
        /// Writes every pixel to the stream. With the flag false, each row is written as
        /// bytesPerCode bytes per pixel. With it true, the stream must be a PdfImageStream whose
        /// first strip holds 3 × width × height bytes. Pixels are then converted from CMYK to RGB
        /// when cmykConvert is set, otherwise their first three components are copied.
        /// </summary>
        internal void DecodeTo(Stream lastVariable, bool valuesPosition)
        {
            int bytesPerCode = ((this.componentCount == 3) && this.cmykConvert) ? 4 : this.componentCount;

            if (valuesPosition == false)
            {
                byte[] color = new byte[bytesPerCode * this.width];
                for (int h = 0; h < this.height; h++)
                {
                    int offset = 0;
                    for (int w = 0; w < this.width; w++)
                    {
                        this.ReadPixel(color, offset);
                        offset += bytesPerCode;
                    }
                    lastVariable.Write(color, 0, color.Length);
                }
            }
            else
            {
                byte[] color = new byte[bytesPerCode];
                byte[] strip = ((PdfImageStream)lastVariable).Strips[0];

                if (this.cmykConvert)
                {
                    double R = 0.0, G = 0.0, B = 0.0;

                    double[] cmyk = new double[4];

                    byte r = 0, g = 0, b = 0;

                    for (int index = 0; index < this.width * this.height; ++index)
                    {
                        this.ReadPixel(color, 0);
                        cmyk[0] = (byte)color[0] / 255.0;
                        cmyk[1] = (byte)color[1] / 255.0;
                        cmyk[2] = (byte)color[2] / 255.0;
                        cmyk[3] = (byte)color[3] / 255.0;

                        PdfColorUtility.ConvertCmykToRgb(cmyk, 0, ref R, ref G, ref B);

                        // Rounds to the nearest value; for example, 0.5 gives 128.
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
                    for (int index = 0; index < this.width * this.height; ++index)
                    {
                        this.ReadPixel(color, 0);
                        strip[3 * index] = color[0];
                        strip[(3 * index) + 1] = color[1];
                        strip[(3 * index) + 2] = color[2];
                    }
                }
            }
        }

        /// <summary>
        /// Drops all decoded data; reading pixels again needs another Decode.
        /// </summary>
        internal void ReleaseBuffers()
        {
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 32; ++j)
                {
                    this.rowBuffers[i][j] = null;
                }
                this.imageBuffers[i] = null;
            }
        }


        /// <summary>
        /// Returns one component value at a time, in the order components of a pixel, then columns,
        /// then rows. It returns -1 after the last row or when an MCU row fails to decode. In
        /// streaming mode the last read also consumes the next marker.
        /// </summary>
        internal int ReadSample()
        {
            int v;

            if (this.outRow >= this.height)
            {
                return -1;
            }

            if (progressive || interleaved == false)
            {
                v = this.imageBuffers[outComponent][outRow * bufferWidth + outColumn];

                if (++this.outComponent == this.componentCount)
                {
                    outComponent = 0;
                    if (++this.outColumn == this.width)
                    {
                        outColumn = 0;
                        outRow++;
                    }
                }
            }
            else
            {
                if (mcuRowLine >= mcuHeight)
                {
                    if (DecodeMcuRow() == false)
                    {
                        outRow = height;
                        return -1;
                    }
                    this.outComponent = 0;
                    this.outColumn = 0;
                    this.mcuRowLine = 0;
                }

                v = this.rowBuffers[outComponent][mcuRowLine][outColumn];

                if (++this.outComponent == this.componentCount)
                {
                    outComponent = 0;
                    if (++this.outColumn == this.width)
                    {
                        outColumn = 0;
                        this.outRow++;
                        this.mcuRowLine++;

                        if (this.outRow == this.height)
                        {
                            bool marker = this.ReadEndOfImage();
                        }
                    }
                }
            }
            return v;
        }


        /// <summary>
        /// Writes componentCount bytes at the given offset. After the last row it returns without
        /// touching the buffer.
        /// </summary>
        internal void ReadPixel(byte[] lastVariable, int valuesPosition)
        {
            if (this.outRow >= this.height)
            {
                return;
            }

            if (this.progressive || this.interleaved == false)
            {
                for (int i = 0; i < this.componentCount; ++i)
                {
                    lastVariable[i + valuesPosition] = (byte)(this.imageBuffers[i][this.outRow * bufferWidth + outColumn]);
                }
                this.outComponent = 0;

                if (++this.outColumn == this.width)
                {
                    this.outColumn = 0;
                    this.outRow++;
                }
            }
            else
            {
                if (this.mcuRowLine >= this.mcuHeight)
                {
                    if (this.DecodeMcuRow() == false)
                    {
                        this.outRow = this.height;
                        return;
                    }
                    this.outComponent = 0;
                    this.outColumn = 0;
                    this.mcuRowLine = 0;
                }

                for (int i = 0; i < this.componentCount; ++i)
                {
                    lastVariable[i + valuesPosition] = (byte)(this.rowBuffers[i][this.mcuRowLine][this.outColumn]);
                }
                this.outComponent = 0;

                if (++this.outColumn == this.width)
                {
                    this.outColumn = 0;
                    this.outRow++;
                    this.mcuRowLine++;

                    if (this.outRow == this.height)
                    {
                        this.ReadEndOfImage();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the next value without advancing, but in streaming mode it may decode the next
        /// MCU row.
        /// </summary>
        private int PeekSample()
        {
            if (this.outRow >= this.height)
            {
                return -1;
            }

            if (this.progressive || this.interleaved == false)
            {
                return this.imageBuffers[outComponent][outRow * bufferWidth + outColumn];
            }
            if (this.mcuRowLine >= this.mcuHeight)
            {
                if (this.DecodeMcuRow() == false)
                {
                    this.outRow = this.height;
                    return -1;
                }
                this.outComponent = 0;
                this.outColumn = 0;
                this.mcuRowLine = 0;
            }
            return this.rowBuffers[outComponent][mcuRowLine][outColumn];
        }

        /// <summary>
        /// Runs at scan start and after each restart marker. It drops leftover bits (the padding
        /// before the marker), restarts the restart countdown, and zeroes the DC predictions and
        /// any pending end-of-band run.
        /// </summary>
        private void ResetScanState()
        {
            this.bitsLeft = 0;
            this.restartsLeft = restartInterval;
            for (int i = 0; i < this.componentCount; ++i)
            {
                this.frameComponents[i].dcPrediction = 0;
            }
            this.eobRun = 0;
        }

        /// <summary>
        /// Decodes one row of MCUs into rowBuffers, spreading each block across the pixels it
        /// covers, then converts colour. Returns false when bits run out or a restart marker does
        /// not match.
        /// </summary>
        private bool DecodeMcuRow()
        {
            bool p;

            int[] t = new int[64];
            int[] block = new int[64];

            for (int w = 0; w < this.width; w += mcuWidth)
            {
                if (this.restartInterval > 0 && this.restartsLeft == 0)
                {
                    int marker = this.ReadMarker();
                    if (marker != this.nextRestartMarker) { return false; }
                    if (++nextRestartMarker == 216) { nextRestartMarker = 208; }
                    this.ResetScanState();
                }

                // one row of mcu's
                for (int pX = 0; pX < this.componentCount; ++pX)
                {
                    int hp = this.frameComponents[pX].horizontalSampling;
                    int vp = this.frameComponents[pX].verticalSampling;

                    // qi and qj are the pixels one block covers; qip and qjp are the replication
                    // factors. Example: a 1x1 chroma component in a 16x16 MCU has qi 16 and qip 2.
                    int qi = this.mcuWidth / hp;
                    int qj = this.mcuHeight / vp;

                    int qip = qi / 8; int qjp = qj / 8;

                    for (int jb = 0; jb < this.mcuHeight; jb += qj)
                    {
                        for (int ib = 0; ib < this.mcuWidth; ib += qi)
                        {
                            p = this.DecodeBlock(this.dcTables[this.scan.dcTableIndex[pX]], this.acTables[this.scan.acTableIndex[pX]], ref this.frameComponents[pX].dcPrediction, t);
                            if (p == false) { return false; }

                            this.InverseDct(this.quantTables[this.frameComponents[pX].quantTableIndex], t, block);

                            int i, j;

                            // Fast paths cover no subsampling and 2x2; the general loop repeats
                            // each sample qip by qjp times.
                            if (qip == 1 && qjp == 1)
                            {
                                for (i = 0, j = 0; i < 8; i++, j += 8)
                                {
                                    int[] buff = rowBuffers[pX][jb + i];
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
                                    int[] buff1 = rowBuffers[pX][jb + i];
                                    int[] buff2 = rowBuffers[pX][jb + i + 1];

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
                                                this.rowBuffers[pX][jb + row + o][w + ib + m + l] = block[j + n];
                                            }
                                        }
                                    }
                                }
                            }
                        } // inner
                    } // outer
                } // for each component

                this.restartsLeft--;
                // Conversion runs only after every component of the MCU is in place, since each
                // pixel needs Y, Cb and Cr together.
                if (this.colorTransform != 0)
                {
                    int u, v;
                    if (this.componentCount == 3)
                    {
                        for (int mx = 0; mx < this.mcuHeight; ++mx)
                        {
                            for (int nx = 0; nx < this.mcuWidth; ++nx)
                            {
                                int x = this.rowBuffers[0][mx][w + nx];
                                u = this.rowBuffers[1][mx][w + nx] - 128;
                                v = this.rowBuffers[2][mx][w + nx] - 128;

                                // R = Y + 1.402·(Cr - 128), with +32768 rounding before the >> 16.
                                // Example: Y 100 and Cr 228 give 100 + 140.2, stored as 240. The
                                // clamp lookup needs results between -256 and 511.
                                int d = ((x << 16) + crToR * v + 32768) >> 16;

                                this.rowBuffers[0][mx][w + nx] = this.clampTable[clampOffset + d];

                                int y = ((x << 16) + cbToG * u + crToG * v + 32768) >> 16;

                                this.rowBuffers[1][mx][w + nx] = this.clampTable[clampOffset + y];

                                int z = ((x << 16) + cbToB * u + 32768) >> 16;

                                this.rowBuffers[2][mx][w + nx] = this.clampTable[clampOffset + z];
                            }
                        }
                    }
                    else if (this.componentCount == 4)
                    {
                        for (int mx = 0; mx < this.mcuHeight; ++mx)
                        {
                            for (int nx = 0; nx < this.mcuWidth; ++nx)
                            {
                                int x = this.rowBuffers[0][mx][w + nx];
                                u = this.rowBuffers[1][mx][w + nx] - 128;
                                v = this.rowBuffers[2][mx][w + nx] - 128;

                                // This is the same conversion for four components, except that the
                                // first three channels are stored as 255 minus R, G and B. The
                                // fourth component is passed through as decoded.
                                int d = ((x << 16) + crToR * v + 32768) >> 16;

                                this.rowBuffers[0][mx][w + nx] = (byte)(255 - this.clampTable[clampOffset + d]);

                                int y = ((x << 16) + cbToG * u + crToG * v + 32768) >> 16;

                                this.rowBuffers[1][mx][w + nx] = (byte)(255 - this.clampTable[clampOffset + y]);

                                int z = ((x << 16) + cbToB * u + 32768) >> 16;

                                this.rowBuffers[2][mx][w + nx] = (byte)(255 - this.clampTable[clampOffset + z]);
                            }
                        }
                    }
                } // color transform
            }
            return true;
        }

        /// <summary>
        /// Decodes one scan into imageBuffers as coefficients; both progressive and non-interleaved
        /// baseline files use this. Each 8x8 block is stored at the top-left of the area its pixels
        /// will cover, on every q_x8p-th row, so later scans and DequantizeAndConvert find it in
        /// the same place.
        /// </summary>
        private void DecodeProgressiveScan()
        {
            int[] t = new int[64];

            int hp, vp;

            // A single-component scan steps by one block of that component, which covers
            // mcuWidth/h by mcuHeight/v pixels. A multi-component scan steps by whole MCUs.
            if (this.scan.componentCount == 1)
            {
                int vr;                

                for (vr = 0; vr < this.componentCount; ++vr)
                {
                    if (this.scan.inScan[vr])
                    {
                        break;
                    }
                }
                hp = this.mcuWidth / this.frameComponents[vr].horizontalSampling;
                vp = this.mcuHeight / this.frameComponents[vr].verticalSampling;

            }
            else
            { // NonInterleaved:
                hp = this.mcuWidth;
                vp = this.mcuHeight;
            }

            for (int mw = 0; mw < this.height; mw += vp)
            {
                for (int nw = 0; nw < this.width; nw += hp)
                {
                    // With a restart interval set, every restartInterval MCUs must be followed by
                    // the next RSTn marker, cycling from 0xD0 to 0xD7 and back. A mismatch ends
                    // the scan early and keeps what was already decoded.
                    if (this.restartInterval > 0 && this.restartsLeft == 0)
                    {
                        int marker = this.ReadMarker();
                        if (marker != this.nextRestartMarker) { return; }
                        if (++nextRestartMarker == 216) { nextRestartMarker = 208; }
                        this.ResetScanState();
                    }

                    for (int pY = 0; pY < this.componentCount; ++pY)
                    {
                        if (this.scan.inScan[pY])
                        {
                            int hp_, vp_;
                            int qi, qj;
                            int q_x8p;

                            hp_ = this.frameComponents[pY].horizontalSampling;
                            vp_ = this.frameComponents[pY].verticalSampling;
                            qi = this.mcuWidth / hp_;
                            qj = this.mcuHeight / vp_;
                            q_x8p = qj / 8;

                            for (int mp = 0; mp < vp; mp += qj)
                            {
                                // mcu column
                                for (int np = 0; np < hp; np += qi)
                                {
                                    int[] m_w = this.imageBuffers[pY];
                                    int offset = (mw + mp) * bufferWidth + (nw + np);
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
                                        offset += bufferWidth * q_x8p;
                                    }

                                    if (this.progressive)
                                    {
                                        if (this.DecodeProgressiveBlock(dcTables[scan.dcTableIndex[pY]], acTables[scan.acTableIndex[pY]], ref frameComponents[pY].dcPrediction, t) == false) return;
                                    }
                                    else
                                    {
                                        if (this.DecodeBlock(dcTables[scan.dcTableIndex[pY]], acTables[scan.acTableIndex[pY]], ref frameComponents[pY].dcPrediction, t) == false) return;
                                    }
                                    m_w = this.imageBuffers[pY];

                                    offset = (mw + mp) * bufferWidth + (nw + np);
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
                                        offset += bufferWidth * q_x8p;
                                    } // i loop
                                } // np
                            } // mp
                        }
                    } // pY
                    // This counts MCUs; in a single-component scan one MCU is one block.
                    this.restartsLeft--;
                } // nw
            } // mw
        }

        private bool DecodeBlock(JpegHuffmanTable lastVariable, JpegHuffmanTable valuesPosition, ref int variableCache, int[] variableLength)
        {
            int variableAvailable;
            int variableHeader = 0;

            if ((variableAvailable = this.DecodeHuffman(lastVariable)) == 9999)
            {
                return false;
            }

            if (variableAvailable > 0)
            {
                if ((variableHeader = this.ReceiveExtend(variableAvailable)) == 9999)
                {
                    return false;
                }
            }

            // The DC difference is added to the component's running prediction, which
            // ResetScanState zeroes at scan start and at each restart.
            variableLength[0] = variableCache = variableCache + variableHeader;

            for (int i = 1; i < 64; i++)
            {
                variableLength[i] = 0;
            }

            for (int i = 1; i < 64; )
            {
                int blockEnds = 0;

                int codeEnds;

                if ((codeEnds = this.DecodeHuffman(valuesPosition)) == 9999)
                {
                    return false;
                }

                // 240 (0xF0) is a run of 16 zeros. At most three are chained here, covering 48
                // coefficients.
                while (codeEnds == 240 && blockEnds < 48)
                {
                    blockEnds += 16;

                    if ((codeEnds = this.DecodeHuffman(valuesPosition)) == 9999)
                    {
                        return false;
                    }
                }

                // 0 ends the block; the remaining coefficients stay zero from the clearing loop
                // above.
                if (codeEnds == 0)
                {
                    break;
                }

                blockEnds += (codeEnds >> 4) & 0xF;
                variableAvailable = codeEnds & 0xF;

                if ((variableHeader = this.ReceiveExtend(variableAvailable)) == 9999)
                {
                    return false;
                }

                // The run counts skipped zero coefficients in zigzag order. A run reaching past 63
                // ends the block without storing a value.
                i += blockEnds;

                if (i < 64)
                {
                    int j = zigZag[i++];

                    variableLength[j] = variableHeader;
                }
            }

            return true;
        }

        private bool DecodeProgressiveBlock(JpegHuffmanTable lastVariable, JpegHuffmanTable valuesPosition, ref int variableCache, int[] variableLength)
        {
            // A progressive scan covers coefficients spectralStart to spectralEnd. With approxHigh
            // 0 it is a first pass that stores values << approxLow; otherwise it is a refinement
            // pass that adds one bit at approxLow. The DC (k = 0) is handled first, then the AC
            // band.
            int k = this.scan.spectralStart;

            if (k == 0)
            {
                int received;

                if (this.scan.approxHigh == 0)
                {
                    int nextPixelLength;

                    if ((nextPixelLength = this.DecodeHuffman(lastVariable)) == 9999)
                    {
                        return false;
                    }

                    if (nextPixelLength > 0)
                    {
                        if ((received = this.ReceiveExtend(nextPixelLength)) == 9999)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        received = 0;
                    }

                    // The DC difference accumulates in the prediction, and the whole DC is shifted
                    // to its approximation position.
                    variableLength[0] += (variableCache = variableCache + received) << this.scan.approxLow;
                }
                else
                {
                    if ((received = this.ReadBit()) == -1)
                    {
                        return false;
                    }

                    variableLength[0] += received << this.scan.approxLow;
                }

                ++k;
            }

            // A DC-only scan stops here.
            if (this.scan.spectralEnd == 0)
            {
                return true;
            }

            // Inside an end-of-band run this block gets no new coefficients, only refinement bits
            // for those already non-zero. In a first pass every coefficient in the band is still
            // zero, so no bits are read.
            if (this.eobRun > 0)
            {
                while (k <= this.scan.spectralEnd)
                {
                    int b = zigZag[k++];

                    if (variableLength[b] != 0)
                    {
                        int received;

                        if ((received = this.ReadBit()) == -1)
                        {
                            return false;
                        }

                        if (received != 0)
                        {
                            // A refinement bit moves the magnitude away from zero by 1 <<
                            // approxLow and keeps the sign.
                            variableLength[b] += (variableLength[b] > 0 ? 1 : -1) << this.scan.approxLow;
                        }
                    }
                }
                this.eobRun--;
                return true;
            }

            while (k <= this.scan.spectralEnd)
            {
                int secondPixelLength;

                if ((secondPixelLength = this.DecodeHuffman(valuesPosition)) == 9999)
                {
                    return false;
                }

                // Skips 16 coefficients that are still zero, reading a refinement bit for each
                // non-zero one passed on the way. The % 64 keeps the index inside the zigzag
                // table.
                if (secondPixelLength == 0xF0)
                {
                    for (int i = 0; i < 16;)
                    {
                        int b = zigZag[(k++) % 64];

                        if (variableLength[b] == 0)
                        {
                            i++;
                            continue;
                        }

                        int received;

                        if ((received = this.ReadBit()) == -1)
                        {
                            return false;
                        }
                        if (received != 0)
                        {
                            variableLength[b] += (variableLength[b] > 0 ? 1 : -1) << this.scan.approxLow;
                        }
                    }
                    continue;
                }

                // End-of-band run: its length is 2^r plus the next r bits, and it includes this
                // block. Example: r = 2 and bits 01 give 5, meaning this block and the next four.
                if ((secondPixelLength & 0xF) == 0)
                {
                    int runBits = secondPixelLength >> 4;
                    this.eobRun = 0;
                    for (int i = 0; i < runBits; i++)
                    {
                        int received;

                        if ((received = this.ReadBit()) == -1)
                        {
                            return false;
                        }

                        this.eobRun = (this.eobRun << 1) | received;
                    }
                    this.eobRun += 1 << runBits;

                    while (k <= this.scan.spectralEnd)
                    {
                        int b = zigZag[k++];

                        if (variableLength[b] != 0)
                        {
                            int received;

                            if ((received = this.ReadBit()) == -1)
                            {
                                return false;
                            }
                            if (received != 0)
                            {
                                variableLength[b] += (variableLength[b] > 0 ? 1 : -1) << this.scan.approxLow;
                            }
                        }
                    }
                    this.eobRun--;
                    break;
                }

                int blockEnds;
                int variableHeader;
                int nextPixelLength;

                blockEnds = (secondPixelLength >> 4) & 0xF;
                variableHeader = secondPixelLength & 0xF;

                if ((nextPixelLength = this.ReceiveExtend(variableHeader)) == 9999)
                {
                    return false;
                }

                int target = 0;

                // Passes blockEnds zero-valued positions, refining any non-zero ones met along the
                // way, and lands on the next zero position, where the new coefficient goes.
                for (int i = 0; i <= blockEnds; i++)
                {
                    target = zigZag[(k++) % 64];

                    while (variableLength[target] != 0)
                    {
                        int received;

                        if ((received = this.ReadBit()) == -1)
                        {
                            return false;
                        }
                        if (received != 0)
                        {
                            variableLength[target] += (variableLength[target] > 0 ? 1 : -1) << this.scan.approxLow;
                        }
                        target = zigZag[(k++) % 64];
                    }
                }
                // In a refinement pass the new value has size 1, so it is stored as ±1 <<
                // approxLow.
                variableLength[target] = nextPixelLength << this.scan.approxLow;
            }
            return true;
        }

        /// <summary>
        /// Turns the stored coefficients into pixels in place, block by block over the whole
        /// MCU-aligned buffer. Each block is copied into t first, because its upsampled pixels
        /// overwrite the rows it is read from.
        /// </summary>
        private void DequantizeAndConvert()
        {
            int[] t = new int[64];
            int[] block8x8 = new int[64];

            for (int mw = 0; mw < this.bufferHeight; mw += this.mcuHeight)
            {
                for (int nw = 0; nw < this.bufferWidth; nw += this.mcuWidth)
                {
                    // for each component...
                    for (int pY = 0; pY < this.componentCount; ++pY)
                    {
                        short[] qt = this.quantTables[this.frameComponents[pY].quantTableIndex];
                        int hp = this.frameComponents[pY].horizontalSampling;
                        int vp = this.frameComponents[pY].verticalSampling;
                        int qi = this.mcuWidth / hp;
                        int qj = this.mcuHeight / vp;

                        int q_x8 = qi / 8;
                        int q_x8p = qj / 8;

                        for (int mp = 0; mp < this.mcuHeight; mp += qj)
                        {
                            for (int np = 0; np < this.mcuWidth; np += qi)
                            {
                                int[] m_w = this.imageBuffers[pY];
                                int offset = (mw + mp) * bufferWidth + (nw + np);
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
                                    offset += bufferWidth * q_x8p;
                                }

                                this.InverseDct(qt, t, block8x8);

                                m_w = this.imageBuffers[pY];
                                offset = (mw + mp) * bufferWidth + (nw + np);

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
                                        offset += bufferWidth;
                                    }
                                }
                                else if ((q_x8 == 2) && (q_x8p == 2))
                                {
                                    int offsetp = offset + bufferWidth;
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
                                        offset += bufferWidth * 2;
                                        offsetp += bufferWidth * 2;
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
                                                pu += bufferWidth;
                                            }
                                        }
                                        offset += bufferWidth * q_x8p;
                                    }
                                }
                            } // np
                        } // mp
                    } // pY

                    if (this.colorTransform != 0)
                    {
                        int temp1, temp2;

                        if (this.componentCount == 3)
                        {
                            for (int hr = 0; hr < this.mcuHeight; hr++)
                            {
                                int[] m_0 = this.imageBuffers[0];
                                int pmsx0 = (mw + hr) * bufferWidth + nw;
                                int[] m_1 = this.imageBuffers[1];
                                int pmsx1 = (mw + hr) * bufferWidth + nw;
                                int[] m_2 = this.imageBuffers[2];
                                int pmsx2 = (mw + hr) * bufferWidth + nw;

                                for (int vr = 0; vr < this.mcuWidth; vr++)
                                {
                                    int c_mp_hr = m_0[pmsx0];
                                    int c1 = m_1[pmsx1] - 128;
                                    int c2 = m_2[pmsx2] - 128;

                                    int d = ((c_mp_hr << 16) + crToR * c2 + 32768) >> 16;
                                    m_0[pmsx0++] = this.clampTable[clampOffset + d];

                                    temp1 = ((c_mp_hr << 16) + cbToG * c1 + crToG * c2 + 32768) >> 16;
                                    m_1[pmsx1++] = this.clampTable[clampOffset + temp1];

                                    temp2 = ((c_mp_hr << 16) + cbToB * c1 + 32768) >> 16;
                                    m_2[pmsx2++] = this.clampTable[clampOffset + temp2];
                                }
                            }
                        }
                        else if (this.componentCount == 4)
                        {
                            for (int hr = 0; hr < this.mcuHeight; hr++)
                            {
                                int[] m_0 = this.imageBuffers[0];
                                int pmsx0 = (mw + hr) * bufferWidth + nw;
                                int[] m_1 = this.imageBuffers[1];
                                int pmsx1 = (mw + hr) * bufferWidth + nw;
                                int[] m_2 = this.imageBuffers[2];
                                int pmsx2 = (mw + hr) * bufferWidth + nw;

                                for (int vr = 0; vr < this.mcuWidth; vr++)
                                {
                                    int c_mp_hr = m_0[pmsx0];
                                    int c1 = m_1[pmsx1] - 128;
                                    int c2 = m_2[pmsx2] - 128;

                                    int d = ((c_mp_hr << 16) + crToR * c2 + 32768) >> 16;
                                    // As in DecodeMcuRow, four-component images keep the inverted
                                    // result, and the fourth buffer is left untouched.
                                    m_0[pmsx0++] = (byte)(255 - this.clampTable[clampOffset + d]);

                                    temp1 = ((c_mp_hr << 16) + cbToG * c1 + crToG * c2 + 32768) >> 16;
                                    m_1[pmsx1++] = (byte)(255 - this.clampTable[clampOffset + temp1]);

                                    temp2 = ((c_mp_hr << 16) + cbToB * c1 + 32768) >> 16;
                                    m_2[pmsx2++] = (byte)(255 - this.clampTable[clampOffset + temp2]);
                                }
                            }
                        }
                    } // color transform
                } // nw
            } // mw
        }

        private void InverseDct(short[] lastVariable, int[] valuesPosition, int[] variableCache)
        {
            int i;

            for (i = 0; i < 64; ++i)
            {
                // Dequantizes in place, so the caller's coefficient array holds scaled
                // intermediate values afterwards and must be refilled before it is used again.
                // Coefficients and quantization tables are both in natural order, not zigzag.
                valuesPosition[i] *= lastVariable[i];
            }

            /* Pass 1: process rows. */
            for (i = 0; i < 64; i += 8)
            {
                if (valuesPosition[i + 1] == 0 && valuesPosition[i + 2] == 0 && valuesPosition[i + 3] == 0 && valuesPosition[i + 4] == 0 &&
                   valuesPosition[i + 5] == 0 && valuesPosition[i + 6] == 0 && valuesPosition[i + 7] == 0)
                {
                    int a;

                    // This is the shortcut for a row whose AC terms are all zero. Every output
                    // equals the DC times 4·√2 (5793/1024), the same scale the full path reaches
                    // through its sqrt2 >> 8 factor and two halving butterflies. Example: 800
                    // becomes 4526.
                    a = (sqrt2 * valuesPosition[i] + 512) >> 10;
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

                x0 = (sqrt2 * valuesPosition[i] + 128) >> 8;
                x1 = (sqrt2 * valuesPosition[i + 4] + 128) >> 8;
                x2 = valuesPosition[i + 2];
                x3 = valuesPosition[i + 6];
                x4 = (halfSqrt2 * (valuesPosition[i + 1] - valuesPosition[i + 7]) + 128) >> 8;
                x5 = (halfSqrt2 * (valuesPosition[i + 1] + valuesPosition[i + 7]) + 128) >> 8;
                // x6 and x7 are shifted left by 4 so they carry the same 16x scale that the sqrt2
                // >> 8 and cos/sin >> 8 products give the other terms.
                x6 = valuesPosition[i + 3] << 4;
                x7 = valuesPosition[i + 5] << 4;

                tmp = (x0 - x1 + 1) >> 1;
                x0 = (x0 + x1 + 1) >> 1;
                x1 = tmp;

                tmp = (x2 * cos2 + x3 * sin2 + 128) >> 8;
                x2 = (x2 * sin2 - x3 * cos2 + 128) >> 8;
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

                tmp = (x4 * sin3 + x5 * cos3 + 2048) >> 12;
                x4 = (x4 * cos3 - x5 * sin3 + 2048) >> 12;
                x5 = tmp;

                tmp = (x6 * sin1 + x7 * cos1 + 2048) >> 12;
                x6 = (x6 * cos1 - x7 * sin1 + 2048) >> 12;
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

                    // The column shortcut multiplies by √2/4 (5793/16384), matching the full
                    // column path's √2 halved twice. Together with the row pass, the DC gets a
                    // gain of 2 before the final >> 4, i.e. DC/8 overall. Example: 4526 becomes
                    // 1600.
                    a = (sqrt2 * valuesPosition[i + 0] + 8192) >> 14;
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

                // Here the inputs already carry that scale, so the products shift by 12 and the
                // odd terms are not shifted.
                x0 = (sqrt2 * valuesPosition[i] + 2048) >> 12;
                x1 = (sqrt2 * valuesPosition[i + 32] + 2048) >> 12;
                x2 = valuesPosition[i + 16];
                x3 = valuesPosition[i + 48];
                x4 = (halfSqrt2 * (valuesPosition[i + 8] - valuesPosition[i + 56]) + 2048) >> 12;
                x5 = (halfSqrt2 * (valuesPosition[i + 8] + valuesPosition[i + 56]) + 2048) >> 12;
                x6 = valuesPosition[i + 24];
                x7 = valuesPosition[i + 40];

                tmp = (x0 - x1 + 1) >> 1;
                x0 = (x0 + x1 + 1) >> 1;
                x1 = tmp;

                tmp = (x2 * cos2 + x3 * sin2 + 2048) >> 12;
                x2 = (x2 * sin2 - x3 * cos2 + 2048) >> 12;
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

                tmp = (x4 * sin3 + x5 * cos3 + 2048) >> 12;
                x4 = (x4 * cos3 - x5 * sin3 + 2048) >> 12;
                x5 = tmp;

                tmp = (x6 * sin1 + x7 * cos1 + 2048) >> 12;
                x6 = (x6 * cos1 - x7 * sin1 + 2048) >> 12;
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
                // The column pass leaves values 16 times too large, and +8 >> 4 rounds that away.
                // Indexing from 384 instead of clampOffset adds the 128 level shift, because
                // clampTable[256 + c] holds c clamped to 0..255. Example: a block whose only
                // dequantized coefficient is a DC of 800 reaches 1600 here; (1608 >> 4) is 100,
                // and entry 484 gives 228, which is 128 + 800/8.
                int j = 384 + ((valuesPosition[i] + 8) >> 4);
                if (j >= 0 && j < clampTable.Length)
                {
                    variableCache[i] = clampTable[j];
                }
            }
        }

        private int DecodeHuffman(JpegHuffmanTable lastVariable)
        {
            short i;
            int j;
            int bits;

            i = 0;

            for (j = 0; j < 16; )
            {
                if ((bits = this.ReadBit()) == -1)
                {
                    return 9999;
                }

                i = (short)((i << 1) + bits);

                j++;

                // After j bits have been read, the code has length j when it lies within
                // codeCount[j] of minCode[j]. Its symbol sits at valueOffset[j] plus that
                // distance. Symbols are bytes, so 9999 cannot be one; it marks a failed read or a
                // code longer than 16 bits.
                if ((i - lastVariable.minCode[j]) < lastVariable.codeCount[j])
                {
                    i -= (short)lastVariable.minCode[j];
                    return lastVariable.values[lastVariable.valueOffset[j] + i];
                }
            }
            return 9999;
        }

        private int ReceiveExtend(int lastVariable)
        {
            /* construct a value with the given number of bits that was read from
              the input data stream. The bit reader assumes that the next value
              on the top of the input source is the MSB value. This method will
              construct a value and return it to the caller. */
            int value = 0;
            int bits;

            for (int i = 0; i < lastVariable; ++i)
            {
                if ((bits = this.ReadBit()) == -1)
                {
                    return 9999;
                }

                value = (value << 1) + bits;
            }

            // A value whose top bit is 0 is negative and gets 2^s - 1 subtracted. Example with s =
            // 3: bits 010 give 2 - 7 = -5, and bits 110 give 6. For s = 0, C# masks the shift
            // count -1 to 31, the comparison fails and 0 is returned.
            if (value < (1 << (lastVariable - 1)))
            {
                value = value - ((1 << lastVariable) - 1);
            }

            return value;
        }

        private int ReadBit()
        {
            if (this.bitsLeft == 0)
            {
                int result;

                if ((result = this.ReadByte()) == -1)
                {
                    return -1;
                }

                // In entropy-coded data, 0xFF is followed either by a stuffed 0x00, which is taken
                // as a literal 0xFF byte, or by a marker. Extra 0xFF fill bytes are skipped. A
                // marker ends the bits with -1, and both of its bytes are already consumed by
                // then.
                if (result == 0xFF)
                {
                    int count;
                    do
                    {
                        count = this.ReadByte();
                    } while (count == 0xFF);

                    if (count != 0)
                    {
                        return -1;
                    }
                }

                this.bitBuffer = result;
                this.bitsLeft = 8;
            }

            int bit = (this.bitBuffer >> (this.bitsLeft - 1)) & 1;
            this.bitsLeft--;
            return bit;
        }

        /// <summary>
        /// Reads segments until a scan header (true) or until EOI, end of stream, an unsupported
        /// marker or a bad segment (false). Only SOF0, SOF1 and SOF2 frames are accepted; other SOF
        /// types reach default and fail.
        /// </summary>
        internal bool ReadMarkers()
        {
            int marker = 0;

            bool scanDone = false;

            while (!scanDone)
            {
                /* General purpose markers */
                marker = this.ReadMarker();

                switch (marker)
                {
                    // Image Components
                    case 0xC0:
                    case 0xC1:
                        if (this.ReadBaselineFrameHeader() == false) return false; break;
                    case 0xC2:
                        if (this.ReadProgressiveFrameHeader() == false) return false; break;
                    case 0xC4:
                        if (this.ReadHuffmanTables() == false) return false; break;

                    // Stream Components
                    case 0xD9:
                        return false;
                    case 0xDA:
                        if (this.ReadScanHeader() == false) return false; else scanDone = true; break;
                    case 0xDB:
                        if (this.ReadQuantizationTables() == false) return false; break;
                    case 0xDD:
                        if (this.ReadRestartInterval() == false) return false; break;

                    // Miscellaneous Components
                    case 0xE0:
                        if (this.ReadJfifSegment() == false) return false; break;
                    case 0xE1:
                        this.ReadExifSegment(); break;
                    case 0xEE:
                        if (this.ReadAdobeSegment() == false) return false; break;

                    // Rest to Terminations ...
                    case 0xD8:
                        break;
                    default:
                        if (marker == -1) { return false; }
                        else if (marker >= 0xE0)
                        {
                            int i = (this.ReadUInt16() - 2);

                            for (int c = 0; c < i; ++c)
                            {
                                int t = this.ReadByte();
                            }
                        }
                        else { return false; }
                        break;
                }
            }
            return true;
        }

        private bool ReadBaselineFrameHeader()
        {
            int length = this.ReadUInt16();

            int precision = this.ReadByte();

            this.height = this.ReadUInt16();
            this.width = this.ReadUInt16();

            this.componentCount = this.ReadByte();

            // Allows up to 4 components, matching the four-entry component, buffer and table
            // arrays.
            if (this.componentCount <= 0 || this.componentCount > 4)
            {
                this.componentCount = 0;
                return false;
            }

            if (precision != 8)
            {
                return false;
            }

            // A height of 0 passes this check; -1 from end of stream fails it.
            if (this.width <= 0 || this.height < 0)
            {
                return false;
            }

            for (int i = 0; i < this.componentCount; ++i)
            {
                frameComponents[i] = new JpegComponent();
                frameComponents[i].id = this.ReadByte();
                int t = this.ReadByte();
                frameComponents[i].horizontalSampling = (t >> 4) & 0xF;
                frameComponents[i].verticalSampling = t & 0xF;
                frameComponents[i].quantTableIndex = ReadByte();

                if (!IsValidComponent(frameComponents[i]))
                {
                    return false;
                }
            }

            this.progressive = false;
            return true;
        }

        private bool ReadProgressiveFrameHeader()
        {
            int length = this.ReadUInt16();
            int precision = this.ReadByte();

            this.height = this.ReadUInt16();
            this.width = this.ReadUInt16();

            this.componentCount = this.ReadByte();

            if (this.componentCount <= 0 || this.componentCount > 4)
            {
                this.componentCount = 0;
                return false;
            }

            if (precision != 8)
            {
                return false;
            }

            if (this.width <= 0 || this.height < 0)
            {
                return false;
            }

            for (int i = 0; i < this.componentCount; ++i)
            {
                this.frameComponents[i] = new JpegComponent();
                this.frameComponents[i].id = this.ReadByte();
                int t = this.ReadByte();
                this.frameComponents[i].horizontalSampling = (t >> 4) & 0xF;
                this.frameComponents[i].verticalSampling = t & 0xF;
                this.frameComponents[i].quantTableIndex = this.ReadByte();

                if (!IsValidComponent(this.frameComponents[i]))
                {
                    return false;
                }
            }

            this.progressive = true;
            return true;
        }

        /// <summary>
        /// Sampling of 1 to 4 keeps MCUs within 32 pixels, and the table index stays inside the
        /// four quantization tables.
        /// </summary>
        private static bool IsValidComponent(JpegComponent component)
        {
            return component.horizontalSampling >= 1 && component.horizontalSampling <= 4
                && component.verticalSampling >= 1 && component.verticalSampling <= 4
                && component.quantTableIndex >= 0 && component.quantTableIndex < 4;
        }

        private bool ReadScanHeader()
        {
            int length = (this.ReadUInt16() - 2);
            this.scan.componentCount = this.ReadByte();

            if (this.scan.componentCount <= 0 || this.scan.componentCount > 4)
            {
                this.scan.componentCount = 0;
                return false;
            }

            length--;

            // After the count byte, each component takes two bytes, followed by the Ss, Se and
            // Ah/Al bytes. Example: three components need a segment length of 12.
            if (length != (2 * this.scan.componentCount + 3))
            {
                return false;
            }

            this.interleaved = (this.scan.componentCount == this.componentCount);

            // Reset to zero just in case
            int k;

            for (k = 0; k < this.componentCount; ++k) { this.scan.inScan[k] = false; }

            for (k = 0; k < this.scan.componentCount; ++k)
            {
                int f = this.ReadByte();
                int index;

                // Components usually appear in frame order; otherwise they are looked up by id.
                // Table indexes and inScan are stored per frame component.
                if (f == this.frameComponents[k].id)
                {
                    index = k;
                }
                else
                {
                    for (index = 0; index < this.componentCount; index++)
                    {
                        if (f == this.frameComponents[index].id) { break; }
                    }

                    if (index == this.componentCount)
                    {
                        return false;
                    }
                }
                this.scan.inScan[index] = true;
                int t = this.ReadByte();
                this.scan.dcTableIndex[index] = (t >> 4) & 0xF;
                this.scan.acTableIndex[index] = t & 0xF;

                // t < 0 catches end of stream.
                if (t < 0 || this.scan.dcTableIndex[index] >= 4 || this.scan.acTableIndex[index] >= 4)
                {
                    return false;
                }
            }
            this.scan.spectralStart = this.ReadByte();
            this.scan.spectralEnd = this.ReadByte();
            int l = this.ReadByte();
            this.scan.approxHigh = (l >> 4) & 0xF;
            this.scan.approxLow = l & 0xF;
            return true;
        }

        private bool ReadQuantizationTables()
        {
            int length = (this.ReadUInt16() - 2);

            while (length > 0)
            {
                int t = this.ReadByte();

                byte precision = (byte)((t >> 4) & 0xF);
                t &= 0xF;

                if (precision > 1 || t >= 4)
                {
                    return false;
                }

                // quantTableCount only grows when tables arrive in index order.
                if (t == this.quantTableCount) { this.quantTableCount = t + 1; }

                for (int i = 0; i < 64; ++i)
                {
                    // Tables are stored in natural order, with 16-bit entries when precision is 1.
                    if (precision != 0) { quantTables[t][zigZag[i]] = (short)this.ReadUInt16(); }
                    else { quantTables[t][zigZag[i]] = (short)(this.ReadByte()); }
                }

                // Each table takes 1 + 128 or 1 + 64 bytes.
                if (precision != 0) { length -= 129; } else { length -= 65; }
            }
            return true;
        }

        private bool ReadHuffmanTables()
        {
            int length = (this.ReadUInt16() - 2);

            while (length > 0)
            {
                int yp = this.ReadByte();
                length--;

                if ((yp & 0xF) >= 4) { return false; }

                JpegHuffmanTable node;

                // Bit 4 selects an AC table; the low nibble selects slot 0 to 3.
                if ((yp & 0x10) != 0)
                {
                    yp &= 0xF;
                    if (yp >= this.acTableCount) { this.acTableCount = yp + 1; }
                    node = this.acTables[yp];
                }
                else
                {
                    yp &= 0xF;
                    if (yp >= this.dcTableCount) { this.dcTableCount = yp + 1; }
                    node = this.dcTables[yp];
                }

                int a = 0;
                short b = 0;

                for (int i = 1; i <= 16; ++i)
                {
                    int t = this.ReadByte();
                    node.valueOffset[i] = a;
                    node.minCode[i] = b;
                    node.codeCount[i] = (short)t;
                    a = a + t;
                    // The first code of each length is (first code of the previous length + its
                    // count) << 1. Example: counts 0, 1 and 5 for lengths 1 to 3 give first codes
                    // 0, 0 and 2, so the five 3-bit codes are 2 to 6.
                    b = (short)((b + t) << 1);
                }
                length -= 16;

                for (int i = 0; i < a; ++i)
                {
                    node.values[i] = this.ReadByte();
                }
                length -= a;
            }
            return true;
        }

        private bool ReadRestartInterval()
        {
            int length = this.ReadUInt16();

            // A length of 4 is the two length bytes plus the two-byte interval. An interval of 0
            // turns off the restart checks.
            if (length != 4) { return false; }

            this.restartInterval = this.ReadUInt16();

            return true;
        }

        private bool ReadJfifSegment()
        {
            char[] tag = new char[5];

            int length = this.ReadUInt16();

            length = length - 2;

            if (length >= 5)
            {
                for (int i = 0; i < 5; ++i)
                {
                    int t;

                    if ((t = this.ReadByte()) == -1)
                    {
                        return false;
                    }

                    tag[i] = (char)t;
                }

                length -= 5;

                // A JFIF segment makes three-component images YCbCr.
                if (tag[0] == 'J' && tag[1] == 'F' && tag[2] == 'I' && tag[3] == 'F' && tag[4] == '\0')
                {
                    this.jfifFound = true;
                }
            }

            while (length > 0)
            {
                if (this.ReadByte() == -1)
                {
                    return false;
                }
                --length;
            }
            return true;
        }

        private bool ReadAdobeSegment()
        {
            char[] app = new char[12];

            int length = this.ReadUInt16();
            // 14 is the two length bytes plus the 12 read here. The last of those 12 is the
            // transform byte, and any non-zero value turns on YCbCr conversion.
            if (length < 14)
            {
                return false;
            }

            for (int i = 0; i < 12; ++i)
            {
                int t;

                if ((t = this.ReadByte()) == -1)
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

            this.colorTransform = app[11];
            this.adobeFound = true;

            // Skips the remaining length - 14 bytes.
            for (int i = 14; i < length; ++i)
            {
                if (this.ReadByte() == -1)
                {
                    return false;
                }
            }

            return true;
        }

        private void ReadExifSegment()
        {
            byte[] buff = new byte[64];

            int var = PdfNumberReader.ReadUShort(this.inputStream, buff);

            byte[] data = new byte[var - 2];

            this.inputStream.Read(data, 0, data.Length);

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

            // TIFF offsets count from here, right after "Exif" and two zero bytes. Orientation is
            // taken from the first IFD.
            long referencePosition = mem.Position;

            TiffDirectoryReader resolver = new TiffDirectoryReader();

            resolver.BuildBuilder(mem, referencePosition, false, false);

            TiffIfdEntry command = null;

            if (resolver.UpdateRegistry[0].Entries.TryGetValue(TiffTagNumber.Orientation, out command))
            {
                this.orientation = (int)(command.UnsignedValue);
            }
        }

        private bool ReadEndOfImage()
        {
            int marker = this.ReadMarker();
            if (marker != 0xD9)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Skips everything up to an 0xFF, then any fill bytes. A stuffed 0x00 is not a marker, so
        /// scanning goes on. At end of stream it returns -1.
        /// </summary>
        private int ReadMarker()
        {
            int a;

            while (true)
            {
                a = this.ReadByte();

                // a frame marker must start with 0xFF...
                if (a != 0xFF && a != (-1))
                {
                    continue;
                }

                do // Actually can only have on leading 0xFF, but just in case.
                {
                    a = this.ReadByte();
                } while (a == 0xFF);

                // The value cannot be 0
                if (a != 0)
                {
                    break;
                }
            }
            return a;
        }

        /// <summary>
        /// Big-endian; returns -1 at end of stream.
        /// </summary>
        private int ReadUInt16()
        {
            int pleft, pright;

            if ((pleft = this.ReadByte()) == -1)
            {
                return -1;
            }

            if ((pright = this.ReadByte()) == -1)
            {
                return -1;
            }

            return (pleft << 8) + pright;
        }

        private int ReadByte()
        {
            return this.inputStream.ReadByte();
        }
    }
}
