using System;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Services;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// JPEG decoder for 8-bit baseline and progressive DCT images with 1 to 4 components.
    /// Interleaved baseline scans are decoded one MCU row at a time into rowBuffers. Progressive
    /// and non-interleaved images are decoded completely into imageBuffers first. Samples are
    /// pulled out in order through ReadSample, ReadPixel or DecodeTo.
    /// </summary>
    internal class JpegDecoder
    {
        /////////////////////////////////////////////////////////////////////
        // Constructor for Decoder class
        /////////////////////////////////////////////////////////////////////
        internal JpegDecoder(Stream inStream)
        {
            // Initialize JPEGDecoder stream
            inputStream = inStream;

            // Set initial values for start of frame
            colorTransform = -1;

            // Set initial values for misc
            progressive = interleaved = false;

            width = height = 0;
            // 1 is the EXIF value for no rotation. An APP1 Exif segment may replace it.
            orientation = 1;
            mcuWidth = mcuHeight = 0;

            componentCount = 0;
            outComponent = 0;
            outColumn = outRow = mcuRowLine = 0;

            // Create component structure
            rowBuffers[0] = new int[32][];
            // 32 lines per component covers the tallest MCU: vertical sampling 4 × 8 rows.
            rowBuffers[1] = new int[32][];
            rowBuffers[2] = new int[32][];
            rowBuffers[3] = new int[32][];

            // Create quantization tables
            quantTables[0] = new short[64];
            quantTables[1] = new short[64];
            quantTables[2] = new short[64];
            quantTables[3] = new short[64];

            // Create Huffman Tables
            dcTables[0] = new JpegDecoderHuffmanTable();
            dcTables[1] = new JpegDecoderHuffmanTable();
            dcTables[2] = new JpegDecoderHuffmanTable();
            dcTables[3] = new JpegDecoderHuffmanTable();

            acTables[0] = new JpegDecoderHuffmanTable();
            acTables[1] = new JpegDecoderHuffmanTable();
            acTables[2] = new JpegDecoderHuffmanTable();
            acTables[3] = new JpegDecoderHuffmanTable();

            for (int i = 0; i < 4; i++)
            {
                // Set tables to null
                for (int j = 0; j < 32; j++)
                {
                    rowBuffers[i][j] = null;
                }
                imageBuffers[i] = null;
            }

            // tableInitialized is an instance field, so it is always 0 here and every decoder
            // builds its own table. Entry clampOffset+v holds 0 for v in [-256, 0), v for [0,
            // 256), and 255 for [256, 512).
            if (tableInitialized == 0)
            {
                for (int i = -256; i < 0; i++)
                    clampTable[clampOffset + i] = 0;

                for (int i = 0; i < clampOffset; i++)
                    clampTable[clampOffset + i] = i;

                for (int i = clampOffset; i < 512; i++)
                    clampTable[clampOffset + i] = 255;

                tableInitialized = 1;
            }
        }

        // scan order for 8x8 matrix
        static int[] zigZag = {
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
            get { return width; }
        }

        internal int Height
        {
            get { return height; }
        }

        internal int ComponentCount
        {
            get { return componentCount; }
        }

        internal int Orientation
        {
            get { return orientation; }
        }

        internal bool AdobeMarkerFound
        {
            get { return adobeFound; }
        }

        /// <summary>
        /// Reads every segment up to the first scan and prepares the decode. A non-negative
        /// imageHeight replaces the frame height; pass -1 to keep it. If the headers fail, outRow
        /// is set to height, so every read afterwards returns nothing.
        /// </summary>
        internal void ReadHeaders(bool cmykConvert, int imageHeight)
        {
            this.cmykConvert = cmykConvert;

            progressive = interleaved = false;
            width = height = 0;

            componentCount = 0;
            quantTableCount = 0;
            dcTableCount = 0;
            acTableCount = 0;

            jfifFound = false;
            adobeFound = false;
            restartInterval = 0;

            if (ReadMarkers() == false)
            {
                outRow = height;
                return;
            }

            if (imageHeight >= 0)
                height = imageHeight;

            // A single-component image is always decoded as 1x1, whatever the header says, so its
            // MCU is one 8x8 block.
            if (componentCount == 1)
                frameComponents[0].horizontalSampling = frameComponents[0].verticalSampling = 1;

            // MCU size is given by the largest sampling factors
            mcuWidth = frameComponents[0].horizontalSampling;
            mcuHeight = frameComponents[0].verticalSampling;
            for (int c = 1; c < componentCount; c++)
            {
                if (frameComponents[c].horizontalSampling > mcuWidth)
                    mcuWidth = frameComponents[c].horizontalSampling;
                if (frameComponents[c].verticalSampling > mcuHeight)
                    mcuHeight = frameComponents[c].verticalSampling;
            }
            mcuWidth *= 8;
            mcuHeight *= 8;

            // -1 means no Adobe marker set the transform. Three components count as YCbCr unless
            // there is no JFIF marker and the component ids are 'R','G','B'. Any other component
            // count gets no conversion.
            if (colorTransform == -1)
            {
                if (componentCount == 3)
                {
                    if (jfifFound)
                        colorTransform = 1;
                    else if (frameComponents[0].id == 'R' && frameComponents[1].id == 'G' && frameComponents[2].id == 'B')
                        colorTransform = 0;
                    else
                        colorTransform = 1;
                }
                else
                {
                    colorTransform = 0;
                }
            }

            // Progressive and non-interleaved images need every scan before any pixel is final, so
            // the whole image is buffered. Sizes are rounded up to whole MCUs; for example, width
            // 100 with a 16-pixel MCU gives 112.
            if (progressive || !interleaved)
            {
                bufferWidth = (width + mcuWidth - 1) / mcuWidth * mcuWidth;
                bufferHeight = (height + mcuHeight - 1) / mcuHeight * mcuHeight;
                for (int c = 0; c < componentCount; c++)
                {
                    imageBuffers[c] = new int[bufferWidth * bufferHeight];
                }

                // Each scan restarts the RST0 sequence, the DC predictors and the bit buffer. The
                // loop ends when ReadMarkers reaches EOI or fails.
                do
                {
                    nextRestartMarker = markerRst0;
                    ResetScanState();
                    DecodeProgressiveScan();
                } while (ReadMarkers());

                // De-quantize, inverse DCT and color conversion
                DequantizeAndConvert();

                outComponent = 0;
                outColumn = 0;
                outRow = 0;
                return;
            }

            // Interleaved baseline keeps only one MCU row per component. Setting mcuRowLine to
            // mcuHeight makes the first read decode the first row.
            bufferWidth = (width + mcuWidth - 1) / mcuWidth * mcuWidth;
            for (int c = 0; c < componentCount; c++)
            {
                for (int line = 0; line < mcuHeight; line++)
                {
                    rowBuffers[c][line] = new int[bufferWidth];
                }
            }

            outComponent = 0;
            outColumn = 0;
            outRow = 0;
            mcuRowLine = mcuHeight;
            nextRestartMarker = markerRst0;
            ResetScanState();
        }

        internal void DecodeTo(Stream output, bool toByteArray)
        {
            // Three components with cmykConvert count as four output bytes per pixel.
            int components = componentCount == 3 && cmykConvert ? 4 : componentCount;
            // toByteArray requires output to be a PdfArgbStream whose buffer holds at least
            // width*height ints. Each pixel is packed as opaque ARGB.
            if (toByteArray)
            {
                // create destination array
                byte[] pixelRows = new byte[components];

                // convert Buffers to interleaved byte data
                int[] outData = (output as Mivoza.Pdf.Core.PdfArgbStream).Buffer;
                if (cmykConvert)
                {
                    // acquire buffer pointers
                    double c = 0, m = 0, y = 0;
                    double[] cmyk = new double[4];
                    byte r = 0, g = 0, b = 0;
                    for (int i = 0; i < (width * height); i++)
                    {
                        ReadPixel(pixelRows, 0);
                        // rescale color components from 0-255 to decimal 0-1;
                        cmyk[0] = pixelRows[0] / 255.0;
                        cmyk[1] = pixelRows[1] / 255.0;
                        cmyk[2] = pixelRows[2] / 255.0;
                        cmyk[3] = pixelRows[3] / 255.0;
                        // convert to rgb
                        PdfColorUtility.ConvertCmykToRgb(cmyk, 0, ref c, ref m, ref y);
                        // assign the values to buffer
                        r = (byte)(c * 255.0 + 0.5);
                        g = (byte)(m * 255.0 + 0.5);
                        b = (byte)(y * 255.0 + 0.5);
                        // For example, r=255, g=128, b=0 packs to 0xFFFF8000.
                        outData[i] = unchecked((int)0xFF000000 | (r << 16) | (g << 8) | b);
                    }
                }
                else
                {
                    for (int i = 0; i < (width * height); i++)
                    {
                        ReadPixel(pixelRows, 0);
                        // assign the values to buffer
                        outData[i] = unchecked((int)0xFF000000 | (pixelRows[0] << 16) | (pixelRows[components > 1 ? 1 : 0] << 8) | pixelRows[components > 2 ? 2 : 0]);
                    }
                }
            }
            else
            {
                // create destination array
                byte[] pixelRows = new byte[components * width];
                int rowOffset = 0;
                // convert Buffers to interleaved byte data
                // and write it to the output
                for (int j = 0; j < height; j++)
                {
                    rowOffset = 0;
                    for (int i = 0; i < width; i++)
                    {
                        ReadPixel(pixelRows, rowOffset);
                        rowOffset += components;
                    }
                    // write it to the output
                    output.Write(pixelRows, 0, pixelRows.Length);
                }
            }
        }

        /// <summary>
        /// Drops all sample buffers. No more samples can be read after this.
        /// </summary>
        internal void ReleaseBuffers()
        {
            // Set tables to null
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 32; j++)
                {
                    rowBuffers[i][j] = null;
                }
                imageBuffers[i] = null;
            }
        }

        /// <summary>
        /// Returns the next single component sample, cycling through the components before moving
        /// to the next pixel. Returns -1 after the last row or when a row fails to decode.
        /// </summary>
        internal int ReadSample()
        {
            if (outRow >= height)
            {
                return -1;
            }
            int mcuEntry;
            if (progressive || !interleaved)
            {
                mcuEntry = imageBuffers[outComponent][outRow * bufferWidth + outColumn];

                outComponent++;
                if (outComponent == componentCount)
                {
                    outComponent = 0;
                    outColumn++;
                    if (outColumn == width)
                    {
                        outColumn = 0;
                        outRow++;
                    }
                }
            }
            else
            {
                // The current MCU row is used up, so the next one is decoded on demand. A decode
                // failure ends the image.
                if (mcuRowLine >= mcuHeight)
                {
                    // decode the next row of MCUs
                    if (!DecodeMcuRow())
                    {
                        outRow = height;
                        return -1;
                    }
                    outComponent = 0;
                    outColumn = 0;
                    mcuRowLine = 0;
                }
                mcuEntry = rowBuffers[outComponent][mcuRowLine][outColumn];

                outComponent++;
                if (outComponent == componentCount)
                {
                    outComponent = 0;
                    outColumn++;
                    if (outColumn == width)
                    {
                        outColumn = 0;
                        outRow++;
                        mcuRowLine++;
                        if (outRow == height)
                        {
                            // The EOI check's result is ignored. The last sample has already been
                            // produced.
                            ReadEndOfImage();
                        }
                    }
                }
            }
            return mcuEntry;
        }

        /// <summary>
        /// Writes all components of the next pixel at outOffset. Once past the last row it does
        /// nothing and leaves outData untouched.
        /// </summary>
        internal void ReadPixel(byte[] outData, int outOffset)
        {
            if (outRow >= height)
            {
                return;
            }
            if (progressive || !interleaved)
            {
                for (int j = 0; j < componentCount; j++)
                {
                    outData[j + outOffset] = (byte)(imageBuffers[j][outRow * bufferWidth + outColumn]);
                }
                outComponent = 0;
                outColumn++;
                if (outColumn == width)
                {
                    outColumn = 0;
                    outRow++;
                }
            }
            else
            {
                if (mcuRowLine >= mcuHeight)
                {
                    // decode the next row of MCUs
                    if (!DecodeMcuRow())
                    {
                        outRow = height;
                        return;
                    }
                    outComponent = 0;
                    outColumn = 0;
                    mcuRowLine = 0;
                }
                for (int j = 0; j < componentCount; j++)
                {
                    outData[j + outOffset] = (byte)(rowBuffers[j][mcuRowLine][outColumn]);
                }
                outComponent = 0;
                outColumn++;
                if (outColumn == width)
                {
                    outColumn = 0;
                    outRow++;
                    mcuRowLine++;
                    if (outRow == height)
                    {
                        ReadEndOfImage();
                    }
                }
            }
        }

        /// <summary>
        /// Same as ReadSample without advancing. It may still decode the next MCU row.
        /// </summary>
        private int PeekSample()
        {
            if (outRow >= height)
            {
                return -1;
            }
            if (progressive || !interleaved)
            {
                return imageBuffers[outComponent][outRow * bufferWidth + outColumn];
            }
            if (mcuRowLine >= mcuHeight)
            {
                if (!DecodeMcuRow())
                {
                    outRow = height;
                    return -1;
                }
                outComponent = 0;
                outColumn = 0;
                mcuRowLine = 0;
            }
            return rowBuffers[outComponent][mcuRowLine][outColumn];
        }

        /// <summary>
        /// Runs at the start of each scan and after each restart marker. Buffered bits are dropped
        /// because restart markers are byte-aligned. DC predictors restart at 0, and any pending
        /// end-of-band run is cleared.
        /// </summary>
        private void ResetScanState()
        {
            // Reset bit stream buffer
            bitsLeft = 0;

            // Get interval from define marker
            restartsLeft = restartInterval;

            // Reset component predictors
            for (int i = 0; i < componentCount; i++)
                frameComponents[i].dcPrediction = 0;

            // Reset end of band run
            eobRun = 0;
        }

        /// <summary>
        /// Decodes one row of MCUs into rowBuffers and converts its colour in place. Returns false
        /// when an expected restart marker is missing or the entropy data ends.
        /// </summary>
        private bool DecodeMcuRow()
        {
            // Create an array of temp block data
            int[] blockTemp = new int[64];
            int[] temp = new int[64];
            int[] line, nextLine;

            // Create outData values
            int yData, cbData, crData, rData, bData, gData;

            int column = 0;

            // iterate through each mcu of the mcuRow
            while (column < width)
            {
                // check the restart marker at the end of the restart interval
                if ((restartInterval > 0) && (restartsLeft == 0))
                {
                    // Restart markers must arrive in sequence, RST0 to RST7 and then back to RST0.
                    if (ReadMarker() != nextRestartMarker)
                    {
                        return false;
                    }
                    nextRestartMarker++;

                    if (nextRestartMarker == markerRst7 + 1)
                        nextRestartMarker = markerRst0;

                    ResetScanState();
                }

                // iterate through the components, e.g. 3 components for YCbCr, 4 components for YCCK
                for (int ci = 0; ci < componentCount; ci++)
                {
                    int xSample = frameComponents[ci].horizontalSampling;
                    int ySample = frameComponents[ci].verticalSampling;
                    // size of a block of this component in pixels
                    int xFraction = mcuWidth / xSample;
                    int yFraction = mcuHeight / ySample;
                    int xEntry = xFraction / 8;                         // xRepeat
                    int yEntry = yFraction / 8;                         // yRepeat

                    for (int mcuY = 0; mcuY < mcuHeight; mcuY += yFraction)
                    {
                        for (int mcuX = 0; mcuX < mcuWidth; mcuX += xFraction)
                        {
                            // decode the block of the mcu component
                            if (DecodeBlock(dcTables[scan.dcTableIndex[ci]], acTables[scan.acTableIndex[ci]], ref frameComponents[ci].dcPrediction, blockTemp) == false)
                                return false;

                            // De-quantize, perform the inverse DCT transformation on mcu component
                            InverseDct(quantTables[frameComponents[ci].quantTableIndex], blockTemp, temp);

                            // rowBuffers are bufferWidth wide, rounded up to whole MCUs, so the
                            // last MCU in the row fits.
                            int offset = column + mcuX;
                            if (xEntry == 1 && yEntry == 1)
                            {
                                // if xRepeat == 1 && yRepeat == 1, then store the vals normally
                                for (int y = 0, k = 0; y < 8; y++, k += 8)
                                {
                                    line = rowBuffers[ci][mcuY + y];
                                    line[offset] = temp[k];
                                    line[offset + 1] = temp[k + 1];
                                    line[offset + 2] = temp[k + 2];
                                    line[offset + 3] = temp[k + 3];
                                    line[offset + 4] = temp[k + 4];
                                    line[offset + 5] = temp[k + 5];
                                    line[offset + 6] = temp[k + 6];
                                    line[offset + 7] = temp[k + 7];
                                }
                            }
                            else if (xEntry == 2 && yEntry == 2)
                            {
                                // implementation for 2x2 repeated data
                                for (int y = 0, k = 0; y < 16; y += 2, k += 8)
                                {
                                    line = rowBuffers[ci][mcuY + y];
                                    nextLine = rowBuffers[ci][mcuY + y + 1];
                                    line[offset] = line[offset + 1] = nextLine[offset] = nextLine[offset + 1] = temp[k];
                                    line[offset + 2] = line[offset + 3] = nextLine[offset + 2] = nextLine[offset + 3] = temp[k + 1];
                                    line[offset + 4] = line[offset + 5] = nextLine[offset + 4] = nextLine[offset + 5] = temp[k + 2];
                                    line[offset + 6] = line[offset + 7] = nextLine[offset + 6] = nextLine[offset + 7] = temp[k + 3];
                                    line[offset + 8] = line[offset + 9] = nextLine[offset + 8] = nextLine[offset + 9] = temp[k + 4];
                                    line[offset + 10] = line[offset + 11] = nextLine[offset + 10] = nextLine[offset + 11] = temp[k + 5];
                                    line[offset + 12] = line[offset + 13] = nextLine[offset + 12] = nextLine[offset + 13] = temp[k + 6];
                                    line[offset + 14] = line[offset + 15] = nextLine[offset + 14] = nextLine[offset + 15] = temp[k + 7];
                                }
                            }
                            else
                            {
                                // generalized implementation for xRepeat and yrepeat
                                int k = 0;
                                for (int y = 0, yy = 0; y < 8; y++, yy += yEntry)
                                {
                                    for (int x = 0, xx = 0; x < 8; x++, xx += xEntry)
                                    {
                                        for (int ly = 0; ly < yEntry; ly++)
                                        {
                                            for (int lx = 0; lx < xEntry; lx++)
                                            {
                                                rowBuffers[ci][mcuY + yy + ly][offset + xx + lx] = temp[k];
                                            }
                                        }
                                        k++;
                                    }
                                }
                            }
                        }
                    }
                }

                // restartsLeft counts MCUs left until the next restart marker.
                restartsLeft--;

                // YCbCr or YCCK to RGB or CMYK
                if (colorTransform != 0)
                {
                    if (componentCount == 3)
                    {
                        for (int y = 0; y < mcuHeight; y++)
                        {
                            for (int x = 0; x < mcuWidth; x++)
                            {
                                int shift = 16;
                                yData = rowBuffers[0][y][column + x];
                                cbData = rowBuffers[1][y][column + x] - 128;
                                crData = rowBuffers[2][y][column + x] - 128;

                                // calculate r data
                                rData = (yData << shift) + crToR * crData + (1 << (shift - 1));
                                rData >>= shift;
                                rowBuffers[0][y][column + x] = clampTable[clampOffset + rData];

                                // calculate g data
                                gData = (yData << shift) + cbToG * cbData + crToG * crData + (1 << (shift - 1));
                                gData >>= shift;
                                rowBuffers[1][y][column + x] = clampTable[clampOffset + gData];

                                // calculate b data
                                bData = (yData << shift) + cbToB * cbData + (1 << (shift - 1));
                                bData >>= shift;
                                rowBuffers[2][y][column + x] = clampTable[clampOffset + bData];
                            }
                        }
                    }
                    else if (componentCount == 4)
                    {
                        for (int y = 0; y < mcuHeight; y++)
                        {
                            for (int x = 0; x < mcuWidth; x++)
                            {
                                int shift = 16;
                                yData = rowBuffers[0][y][column + x];
                                cbData = rowBuffers[1][y][column + x] - 128;
                                crData = rowBuffers[2][y][column + x] - 128;

                                // calculate r data
                                rData = (yData << shift) + crToR * crData + (1 << (shift - 1));
                                rData >>= shift;
                                rowBuffers[0][y][column + x] = 255 - clampTable[clampOffset + rData];

                                // calculate g data
                                gData = (yData << shift) + cbToG * cbData + crToG * crData + (1 << (shift - 1));
                                gData >>= shift;
                                rowBuffers[1][y][column + x] = 255 - clampTable[clampOffset + gData];

                                // calculate b data
                                bData = (yData << shift) + cbToB * cbData + (1 << (shift - 1));
                                bData >>= shift;
                                rowBuffers[2][y][column + x] = 255 - clampTable[clampOffset + bData];
                            }
                        }
                    }
                }

                // move into the next mcu
                column += mcuWidth;
            }
            return true;
        }

        /// <summary>
        /// Decodes one scan into the whole-image buffers. Until DequantizeAndConvert runs, each
        /// block's 64 coefficients are kept in the block's own area: 8 columns wide, in rows
        /// yRepeat8 apart.
        /// </summary>
        private void DecodeProgressiveScan()
        {
            int[] blockTemp = new int[64];
            int xFraction, yFraction;

            // A single-component scan is not interleaved. Each unit is one block of that
            // component, covering its block span in pixels.
            if (scan.componentCount == 1)
            {
                int i;

                // get the first valid index
                for (i = 0; i < componentCount; i++)
                {
                    if (scan.inScan[i])
                        break;
                }

                // acquire the x and y expansion factors
                xFraction = mcuWidth / frameComponents[i].horizontalSampling;
                yFraction = mcuHeight / frameComponents[i].verticalSampling;
            }
            else
            {
                xFraction = mcuWidth;
                yFraction = mcuHeight;
            }

            // iterate through each mcuRow
            for (int mcuRow = 0; mcuRow < height; mcuRow += yFraction)
            {
                // iterate through each mcu
                for (int mcu = 0; mcu < width; mcu += xFraction)
                {
                    // check the restart marker at the end of the restart interval
                    if ((restartInterval > 0) && (restartsLeft == 0))
                    {
                        if (ReadMarker() != nextRestartMarker)
                        {
                            // A missing restart marker abandons the rest of the scan. Coefficients
                            // already stored are kept.
                            return;
                        }
                        nextRestartMarker++;

                        if (nextRestartMarker == markerRst7 + 1)
                            nextRestartMarker = markerRst0;

                        ResetScanState();
                    }

                    // iterate through the components, e.g. 3 components for YCbCr
                    for (int ci = 0; ci < componentCount; ci++)
                    {
                        if (scan.inScan[ci])
                        {
                            int xScan = frameComponents[ci].horizontalSampling;
                            int yScan = frameComponents[ci].verticalSampling;
                            int xRepeat = mcuWidth / xScan;
                            int yRepeat = mcuHeight / yScan;
                            int yRepeat8 = yRepeat / 8;

                            for (int y = 0; y < yFraction; y += yRepeat)
                            {
                                for (int x = 0; x < xFraction; x += xRepeat)
                                {
                                    int[] tempBuf = imageBuffers[ci];

                                    // Copy the coefficients of the block
                                    int index = (mcuRow + y) * bufferWidth + (mcu + x);
                                    int t = 0;
                                    for (int yy = 0; yy < 8; yy++)
                                    {
                                        blockTemp[t] = tempBuf[index];
                                        blockTemp[t + 1] = tempBuf[index + 1];
                                        blockTemp[t + 2] = tempBuf[index + 2];
                                        blockTemp[t + 3] = tempBuf[index + 3];
                                        blockTemp[t + 4] = tempBuf[index + 4];
                                        blockTemp[t + 5] = tempBuf[index + 5];
                                        blockTemp[t + 6] = tempBuf[index + 6];
                                        blockTemp[t + 7] = tempBuf[index + 7];
                                        index += bufferWidth * yRepeat8;
                                        t += 8;
                                    }

                                    // Outside progressive mode, this path decodes non-interleaved
                                    // baseline scans as whole blocks.
                                    if (progressive)
                                    {
                                        if (DecodeProgressiveBlock(dcTables[scan.dcTableIndex[ci]], acTables[scan.acTableIndex[ci]], ref frameComponents[ci].dcPrediction, blockTemp) == false)
                                            return;
                                    }
                                    else
                                    {
                                        if (DecodeBlock(dcTables[scan.dcTableIndex[ci]], acTables[scan.acTableIndex[ci]], ref frameComponents[ci].dcPrediction, blockTemp) == false)
                                            return;
                                    }

                                    tempBuf = imageBuffers[ci];

                                    // Store Buffers
                                    index = (mcuRow + y) * bufferWidth + (mcu + x);
                                    t = 0;
                                    for (int yy = 0; yy < 8; yy++)
                                    {
                                        tempBuf[index] = blockTemp[t];
                                        tempBuf[index + 1] = blockTemp[t + 1];
                                        tempBuf[index + 2] = blockTemp[t + 2];
                                        tempBuf[index + 3] = blockTemp[t + 3];
                                        tempBuf[index + 4] = blockTemp[t + 4];
                                        tempBuf[index + 5] = blockTemp[t + 5];
                                        tempBuf[index + 6] = blockTemp[t + 6];
                                        tempBuf[index + 7] = blockTemp[t + 7];
                                        index += bufferWidth * yRepeat8;
                                        t += 8;
                                    }
                                }
                            }
                        }
                    }

                    restartsLeft--;
                }
            }
        }

        /// <summary>
        /// Huffman-decodes one 8x8 block into natural row-major order. The DC value is stored as a
        /// difference from the previous block of the same component, so dcPred carries it forward.
        /// 9999 from a helper means the bits ran out or a code did not match.
        /// </summary>
        private bool DecodeBlock(JpegDecoderHuffmanTable pHuffTableDC, JpegDecoderHuffmanTable pHuffTableAC, ref int dcPred, int[] blockData)
        {
            int t;
            if ((t = DecodeHuffman(pHuffTableDC)) == 9999)
            {
                return false;
            }
            int diff;
            if (t > 0)
            {
                if ((diff = ReceiveExtend(t)) == 9999)
                {
                    return false;
                }
            }
            else
            {
                diff = 0;
            }
            blockData[0] = dcPred = dcPred + diff;
            int k;
            for (k = 1; k < 64; k++)
            {
                blockData[k] = 0;
            }

            k = 1;
            while (k < 64)
            {
                int r = 0;
                int s = DecodeHuffman(pHuffTableAC);
                // ZRL (0xF0) stands for 16 zeros. At most three are absorbed here, because r < 48.
                while ((s == 0xf0) && (r < 48))
                {
                    r += 16;
                    s = DecodeHuffman(pHuffTableAC);
                }
                if (s == 9999)
                {
                    return false;
                }
                // EOB: the remaining coefficients stay zero.
                if (s == 0x00)
                {
                    break;
                }
                r += (s >> 4) & 0x0f;
                t = s & 0x0f;
                if ((diff = ReceiveExtend(t)) == 9999)
                {
                    return false;
                }
                // Coefficients that would fall past position 63 are dropped.
                k += r;
                if (k < 64)
                {
                    // zigZag maps a position in scan order to its row-major index within the
                    // block.
                    int i = zigZag[k++];
                    blockData[i] = diff;
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes one block's share of a progressive scan: the DC first pass or refinement, then
        /// the AC band from spectralStart to spectralEnd. The AC loop also serves first passes,
        /// because no coefficient in the band is non-zero yet and so no correction bits are read.
        /// </summary>
        private bool DecodeProgressiveBlock(JpegDecoderHuffmanTable pHuffTableDC, JpegDecoderHuffmanTable pHuffTableAC, ref int dcPred, int[] blockData)
        {
            int i;
            int t, diff;
            int offset = scan.spectralStart;

            if (offset == 0)
            {
                if (scan.approxHigh == 0)
                {
                    // DC Coefficient decoding
                    if ((t = DecodeHuffman(pHuffTableDC)) == 9999)
                    {
                        return false;
                    }
                    if (t > 0)
                    {
                        if ((diff = ReceiveExtend(t)) == 9999)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        diff = 0;
                    }
                    // Point Transform
                    blockData[0] += (dcPred = dcPred + diff) << scan.approxLow;
                }
                else
                {
                    // DC Coefficient refinement
                    if ((diff = ReadBit()) == 9999)
                    {
                        return false;
                    }
                    // Point Transform
                    blockData[0] += diff << scan.approxLow;
                }
                offset++;
            }

            if (scan.spectralEnd == 0)
            {
                return true;
            }
            // Inside an end-of-band run this block gets no new coefficients. Only correction bits
            // for coefficients that are already non-zero are read.
            if (eobRun > 0)
            {
                // if in EOB run, only the non-zero coefficients are refined
                while (offset <= scan.spectralEnd)
                {
                    i = zigZag[offset++];
                    if (blockData[i] != 0)
                    {
                        diff = ReadBit();
                        if (diff == -1)
                        {
                            return false;
                        }
                        if (diff != 0)
                        {
                            // refine the coefficient
                            blockData[i] += ((blockData[i] > 0 ? 1 : -1) << scan.approxLow);
                        }
                    }
                }
                eobRun--;
                return true;
            }
            int huff;
            while (offset <= scan.spectralEnd)
            {
                if ((huff = DecodeHuffman(pHuffTableAC)) == 9999)
                {
                    return false;
                }
                if (huff == 0xf0)
                {
                    int k = 0;
                    while (k < 16)
                    {
                        i = zigZag[offset++];
                        if (blockData[i] == 0)
                        {
                            k++;
                            continue;
                        }

                        diff = ReadBit();
                        if (diff == -1)
                        {
                            return false;
                        }
                        if (diff != 0)
                        {
                            // refine the coefficient
                            blockData[i] += ((blockData[i] > 0 ? 1 : -1) << scan.approxLow);
                        }
                    }
                    continue;
                }
                if ((huff & 0x0f) == 0x00)
                {
                    // EOBn: the run is 2^n plus n extra bits, and it includes this block. For
                    // example, 0x20 followed by bits 01 gives 4 + 1 = 5 blocks.
                    int eob = huff >> 4;
                    eobRun = 0;
                    for (int k = 0; k < eob; k++)
                    {
                        diff = ReadBit();
                        if (diff == -1)
                        {
                            return false;
                        }
                        eobRun = (eobRun << 1) | diff;
                    }
                    eobRun += (1 << eob);

                    // refine the non-zero values of the rest of the band
                    while (offset <= scan.spectralEnd)
                    {
                        i = zigZag[offset++];
                        if (blockData[i] == 0)
                            continue;

                        diff = ReadBit();
                        if (diff == -1)
                        {
                            return false;
                        }
                        if (diff != 0)
                        {
                            // refine the coefficient
                            blockData[i] += ((blockData[i] > 0 ? 1 : -1) << scan.approxLow);
                        }
                    }
                    eobRun--;
                    break;
                }
                else
                {
                    // Skips zeroCount coefficients that are still zero, refining every non-zero
                    // one passed on the way, then places the new coefficient.
                    int zeroCount = (huff >> 4) & 0x0f;
                    int s = huff & 0x0f;
                    if ((diff = ReceiveExtend(s)) == 9999)
                    {
                        return false;
                    }
                    int k = 0;
                    int bit;
                    do
                    {
                        i = zigZag[offset++];
                        while (blockData[i] != 0)
                        {
                            // refine the coefficient
                            if ((bit = ReadBit()) == -1)
                            {
                                return false;
                            }
                            if (bit != 0)
                            {
                                blockData[i] += ((blockData[i] > 0 ? 1 : -1) << scan.approxLow);
                            }
                            i = zigZag[offset++];
                        }
                        k++;
                    } while (k <= zeroCount);

                    blockData[i] = diff << scan.approxLow;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs after all scans. Each block's stored coefficients are copied out before being
        /// overwritten, because the pixels go into the same area: IDCT, upsampling by the sampling
        /// ratio, then colour conversion per MCU.
        /// </summary>
        private void DequantizeAndConvert()
        {
            int[] blockTemp = new int[64];
            int[] temp = new int[64];
            short[] quantTable;
            int xFraction, yFraction, xEntry, yEntry, v;
            int yData, cbData, crData, rData, bData, gData;

            for (int mcuY = 0; mcuY < bufferHeight; mcuY += mcuHeight)
            {
                for (int mcuX = 0; mcuX < bufferWidth; mcuX += mcuWidth)
                {
                    // here we iterate over the components of the image
                    for (int ci = 0; ci < componentCount; ci++)
                    {
                        quantTable = quantTables[frameComponents[ci].quantTableIndex];
                        // sampling factors of the color component
                        xEntry = frameComponents[ci].horizontalSampling;
                        yEntry = frameComponents[ci].verticalSampling;
                        // size of a block of this component in pixels
                        xFraction = mcuWidth / xEntry;
                        yFraction = mcuHeight / yEntry;
                        int xDelim = xFraction / 8;
                        int yDelim = yFraction / 8;

                        // for 4:2:0 each mcu has 64 values for y, but 64 values repeated into 16 each for cb and cr
                        // So we loop through each color component in each mcu and repeat the same value to generate
                        // a scaled-up result image

                        for (int y = 0; y < mcuHeight; y += yFraction)
                        {
                            for (int x = 0; x < mcuWidth; x += xFraction)
                            {
                                int[] tempBuf = imageBuffers[ci];
                                // Copy the coefficients of the block
                                int i = (mcuY + y) * bufferWidth + (mcuX + x);
                                int k = 0;
                                for (int val = 0; val < 8; val++)
                                {
                                    blockTemp[k] = tempBuf[i];
                                    blockTemp[k + 1] = tempBuf[i + 1];
                                    blockTemp[k + 2] = tempBuf[i + 2];
                                    blockTemp[k + 3] = tempBuf[i + 3];
                                    blockTemp[k + 4] = tempBuf[i + 4];
                                    blockTemp[k + 5] = tempBuf[i + 5];
                                    blockTemp[k + 6] = tempBuf[i + 6];
                                    blockTemp[k + 7] = tempBuf[i + 7];
                                    // The stride must match DecodeProgressiveScan: rows of
                                    // coefficients are yDelim lines apart.
                                    i += bufferWidth * yDelim;
                                    k += 8;
                                }
                                InverseDct(quantTable, blockTemp, temp);
                                // Copy the samples back
                                tempBuf = imageBuffers[ci];
                                i = (mcuY + y) * bufferWidth + (mcuX + x);
                                k = 0;
                                if (xDelim == 1 && yDelim == 1)
                                {
                                    for (int val = 0; val < 8; val++)
                                    {
                                        // if xRepeat == 1 && yRepeat == 1, then return vals normally
                                        tempBuf[i] = (temp[k] & 0xff);
                                        tempBuf[i + 1] = (temp[k + 1] & 0xff);
                                        tempBuf[i + 2] = (temp[k + 2] & 0xff);
                                        tempBuf[i + 3] = (temp[k + 3] & 0xff);
                                        tempBuf[i + 4] = (temp[k + 4] & 0xff);
                                        tempBuf[i + 5] = (temp[k + 5] & 0xff);
                                        tempBuf[i + 6] = (temp[k + 6] & 0xff);
                                        tempBuf[i + 7] = (temp[k + 7] & 0xff);
                                        i += bufferWidth;
                                        k += 8;
                                    }
                                }
                                else if (xDelim == 2 && yDelim == 2)
                                {
                                    v = i + bufferWidth;
                                    for (int val = 0; val < 16; val += 2)
                                    {
                                        // implementation for 2x2 repeated data
                                        tempBuf[i] = tempBuf[i + 1] = tempBuf[v] = tempBuf[v + 1] = (temp[k] & 0xff);
                                        tempBuf[i + 2] = tempBuf[i + 3] = tempBuf[v + 2] = tempBuf[v + 3] = (temp[k + 1] & 0xff);
                                        tempBuf[i + 4] = tempBuf[i + 5] = tempBuf[v + 4] = tempBuf[v + 5] = (temp[k + 2] & 0xff);
                                        tempBuf[i + 6] = tempBuf[i + 7] = tempBuf[v + 6] = tempBuf[v + 7] = (temp[k + 3] & 0xff);
                                        tempBuf[i + 8] = tempBuf[i + 9] = tempBuf[v + 8] = tempBuf[v + 9] = (temp[k + 4] & 0xff);
                                        tempBuf[i + 10] = tempBuf[i + 11] = tempBuf[v + 10] = tempBuf[v + 11] = (temp[k + 5] & 0xff);
                                        tempBuf[i + 12] = tempBuf[i + 13] = tempBuf[v + 12] = tempBuf[v + 13] = (temp[k + 6] & 0xff);
                                        tempBuf[i + 14] = tempBuf[i + 15] = tempBuf[v + 14] = tempBuf[v + 15] = (temp[k + 7] & 0xff);

                                        i += bufferWidth * 2;
                                        v += bufferWidth * 2;
                                        k += 8;
                                    }
                                }
                                else
                                {
                                    k = 0;
                                    for (int yy = 0; yy < 8; yy++)
                                    {
                                        for (int xx = 0, uu = 0; xx < 8; xx++, uu += xDelim)
                                        {
                                            int index2 = i + uu;
                                            // generalized implementation for xRepeat and yrepeat
                                            for (int lj = 0; lj < yDelim; lj++)
                                            {
                                                for (int li = 0; li < xDelim; li++)
                                                {
                                                    tempBuf[index2 + li] = temp[k] & 0xff;
                                                }
                                                index2 += bufferWidth;
                                            }
                                            k++;
                                        }
                                        i += (bufferWidth * yDelim);
                                    }
                                }
                            }
                        }
                    }

                    // YCbCr-to-RGB
                    if (colorTransform != 0)
                    {
                        if (componentCount == 3)
                        {
                            for (int y = 0; y < mcuHeight; y++)
                            {
                                int lineOffset = (mcuY + y) * bufferWidth + mcuX;
                                for (int x = 0; x < mcuWidth; x++)
                                {
                                    int shift = 16;
                                    yData = imageBuffers[0][lineOffset + x];
                                    cbData = imageBuffers[1][lineOffset + x] - 128;
                                    crData = imageBuffers[2][lineOffset + x] - 128;
                                    // calculate r data
                                    rData = (yData << shift) + crToR * crData + (1 << (shift - 1));
                                    rData >>= shift;
                                    imageBuffers[0][lineOffset + x] = clampTable[clampOffset + rData];

                                    // calculate g data
                                    gData = (yData << shift) + cbToG * cbData + crToG * crData + (1 << (shift - 1));
                                    gData >>= shift;
                                    imageBuffers[1][lineOffset + x] = clampTable[clampOffset + gData];

                                    // calculate b data
                                    bData = (yData << shift) + cbToB * cbData + (1 << (shift - 1));
                                    bData >>= shift;
                                    imageBuffers[2][lineOffset + x] = clampTable[clampOffset + bData];
                                }
                            }
                        }
                        else if (componentCount == 4)
                        {
                            for (int y = 0; y < mcuHeight; y++)
                            {
                                int lineOffset = (mcuY + y) * bufferWidth + mcuX;
                                for (int x = 0; x < mcuWidth; x++)
                                {
                                    int shift = 16;
                                    yData = imageBuffers[0][lineOffset + x];
                                    cbData = imageBuffers[1][lineOffset + x] - 128;
                                    crData = imageBuffers[2][lineOffset + x] - 128;
                                    // calculate r data
                                    rData = (yData << shift) + crToR * crData + (1 << (shift - 1));
                                    rData >>= shift;
                                    imageBuffers[0][lineOffset + x] = 255 - clampTable[clampOffset + rData];

                                    // calculate g data
                                    gData = (yData << shift) + cbToG * cbData + crToG * crData + (1 << (shift - 1));
                                    gData >>= shift;
                                    imageBuffers[1][lineOffset + x] = 255 - clampTable[clampOffset + gData];

                                    // calculate b data
                                    bData = (yData << shift) + cbToB * cbData + (1 << (shift - 1));
                                    bData >>= shift;
                                    imageBuffers[2][lineOffset + x] = 255 - clampTable[clampOffset + bData];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dequantizes blockData in place, then runs a separable fixed-point 8-point IDCT, rows
        /// first and then columns. The output is level-shifted by +128 and clamped to 0-255. The
        /// constants are scaled by 4096; for example, sqrt2 = 5793 ≈ 4096·√2 and cos1 = 4017 ≈
        /// 4096·cos(π/16).
        /// </summary>
        private void InverseDct(short[] quantize, int[] blockData, int[] imageRow)
        {
            int t0, t1, t2, t3, t4, t5, t6, t7;
            int p3;

            // The quantisation table is in natural order, the same as blockData.
            for (int k = 0; k < 64; k++)
                blockData[k] *= quantize[k];

            // inverse DCT on rows

            for (int y = 0; y < 64; y += 8)
            {
                // Analysis
                if ((blockData[y + 1] == 0) &&
                    (blockData[y + 2] == 0) &&
                    (blockData[y + 3] == 0) &&
                    (blockData[y + 4] == 0) &&
                    (blockData[y + 5] == 0) &&
                    (blockData[y + 6] == 0) &&
                    (blockData[y + 7] == 0))
                {
                    // AC terms all zero
                    int dcval = (blockData[y] * sqrt2 + (1 << 9)) >> 10;

                    blockData[y] = dcval;
                    blockData[y + 1] = dcval;
                    blockData[y + 2] = dcval;
                    blockData[y + 3] = dcval;
                    blockData[y + 4] = dcval;
                    blockData[y + 5] = dcval;
                    blockData[y + 6] = dcval;
                    blockData[y + 7] = dcval;
                }
                else
                {
                    // Procedure
                    t0 = (blockData[y] * sqrt2 + (1 << 7)) >> 8;
                    t1 = (blockData[y + 4] * sqrt2 + (1 << 7)) >> 8;
                    t2 = blockData[y + 2];
                    t3 = blockData[y + 6];
                    t4 = (blockData[y + 1] - blockData[y + 7]) * halfSqrt2 + (1 << 7) >> 8;
                    t7 = (blockData[y + 1] + blockData[y + 7]) * halfSqrt2 + (1 << 7) >> 8;
                    t5 = blockData[y + 3] << 4;
                    t6 = blockData[y + 5] << 4;

                    // Stage 2

                    p3 = t0 - t1 + 1 >> 1;
                    t0 = t0 + t1 + 1 >> 1;
                    t1 = p3;
                    p3 = t2 * cos2 + t3 * sin2 + (1 << 7) >> 8;
                    t2 = t2 * sin2 - t3 * cos2 + (1 << 7) >> 8;
                    t3 = p3;
                    p3 = t4 - t6 + 1 >> 1;
                    t4 = t4 + t6 + 1 >> 1;
                    t6 = p3;
                    p3 = t7 + t5 + 1 >> 1;
                    t5 = t7 - t5 + 1 >> 1;
                    t7 = p3;

                    // Stage 3

                    p3 = t0 - t3 + 1 >> 1;
                    t0 = t0 + t3 + 1 >> 1;
                    t3 = p3;
                    p3 = t1 - t2 + 1 >> 1;
                    t1 = t1 + t2 + 1 >> 1;
                    t2 = p3;
                    p3 = t4 * sin3 + t7 * cos3 + (1 << 11) >> 12;
                    t4 = t4 * cos3 - t7 * sin3 + (1 << 11) >> 12;
                    t7 = p3;
                    p3 = t5 * sin1 + t6 * cos1 + (1 << 11) >> 12;
                    t5 = t5 * cos1 - t6 * sin1 + (1 << 11) >> 12;
                    t6 = p3;

                    // Stage 4

                    blockData[y + 0] = t0 + t7;
                    blockData[y + 7] = t0 - t7;
                    blockData[y + 1] = t1 + t6;
                    blockData[y + 6] = t1 - t6;
                    blockData[y + 2] = t2 + t5;
                    blockData[y + 5] = t2 - t5;
                    blockData[y + 3] = t3 + t4;
                    blockData[y + 4] = t3 - t4;
                }
            }
            for (int x = 0; x < 8; x++)
            {
                // Analysis
                if ((blockData[x + 8] == 0) &&
                    (blockData[x + 16] == 0) &&
                    (blockData[x + 24] == 0) &&
                    (blockData[x + 32] == 0) &&
                    (blockData[x + 40] == 0) &&
                    (blockData[x + 48] == 0) &&
                    (blockData[x + 56] == 0))
                {
                    // AC terms all zero
                    int dcval = (blockData[x] * sqrt2 + (1 << 13)) >> 14;

                    blockData[x] = dcval;
                    blockData[x + 8] = dcval;
                    blockData[x + 16] = dcval;
                    blockData[x + 24] = dcval;
                    blockData[x + 32] = dcval;
                    blockData[x + 40] = dcval;
                    blockData[x + 48] = dcval;
                    blockData[x + 56] = dcval;
                }
                else
                {
                    // Procedure
                    t0 = (blockData[x] * sqrt2 + (1 << 11)) >> 12;
                    t1 = (blockData[x + 32] * sqrt2 + (1 << 11)) >> 12;
                    t2 = blockData[x + 16];
                    t3 = blockData[x + 48];
                    t4 = (blockData[x + 8] - blockData[x + 56]) * halfSqrt2 + (1 << 11) >> 12;
                    t7 = (blockData[x + 8] + blockData[x + 56]) * halfSqrt2 + (1 << 11) >> 12;
                    t5 = blockData[x + 24];
                    t6 = blockData[x + 40];

                    // Stage 2

                    p3 = t0 - t1 + 1 >> 1;
                    t0 = t0 + t1 + 1 >> 1;
                    t1 = p3;
                    p3 = t2 * cos2 + t3 * sin2 + (1 << 11) >> 12;
                    t2 = t2 * sin2 - t3 * cos2 + (1 << 11) >> 12;
                    t3 = p3;
                    p3 = t4 - t6 + 1 >> 1;
                    t4 = t4 + t6 + 1 >> 1;
                    t6 = p3;
                    p3 = t7 + t5 + 1 >> 1;
                    t5 = t7 - t5 + 1 >> 1;
                    t7 = p3;

                    // Stage 3

                    p3 = t0 - t3 + 1 >> 1;
                    t0 = t0 + t3 + 1 >> 1;
                    t3 = p3;
                    p3 = t1 - t2 + 1 >> 1;
                    t1 = t1 + t2 + 1 >> 1;
                    t2 = p3;
                    p3 = t4 * sin3 + t7 * cos3 + (1 << 11) >> 12;
                    t4 = t4 * cos3 - t7 * sin3 + (1 << 11) >> 12;
                    t7 = p3;
                    p3 = t5 * sin1 + t6 * cos1 + (1 << 11) >> 12;
                    t5 = t5 * cos1 - t6 * sin1 + (1 << 11) >> 12;
                    t6 = p3;

                    // Stage 4

                    blockData[x + 0] = t0 + t7;
                    blockData[x + 56] = t0 - t7;
                    blockData[x + 8] = t1 + t6;
                    blockData[x + 48] = t1 - t6;
                    blockData[x + 16] = t2 + t5;
                    blockData[x + 40] = t2 - t5;
                    blockData[x + 24] = t3 + t4;
                    blockData[x + 32] = t3 - t4;
                }
            }

            // DC Level Adjust
            for (int k = 0; k < 64; k++)
            {
                // Adds 128 and drops the 4 fraction bits, rounding, before looking up the clamp.
                int index = clampOffset + 128 + ((blockData[k] + 8) >> 4);
                if (index >= 0 && index < clampTable.Length)
                {
                    imageRow[k] = clampTable[index];
                }
            }
        }

        /// <summary>
        /// Reads a canonical code bit by bit, up to 16 bits. At each length, a code within
        /// codeCount of minCode is a hit. Returns 9999 at end of data or when nothing matches.
        /// </summary>
        private int DecodeHuffman(JpegDecoderHuffmanTable huffTableNode)
        {
            int temp;
            short code = 0;
            int k = 0;
            do
            {
                if ((temp = ReadBit()) == -1)
                {
                    return 9999;
                }
                code = (short)((code << 1) + temp);
                k++;
                if ((code - huffTableNode.minCode[k]) < huffTableNode.codeCount[k])
                {
                    code -= huffTableNode.minCode[k];
                    return huffTableNode.values[huffTableNode.valueOffset[k] + code];
                }
            } while (k < 16);
            return 9999;
        }

        /// <summary>
        /// An n-bit value with a leading 0 is negative. For example, n=3 with bits 010 = 2 &lt; 4
        /// gives 2 − 7 = −5.
        /// </summary>
        private int ReceiveExtend(int n)
        {
            int v = 0;
            int temp;
            for (int k = 0; k < n; k++)
            {
                if ((temp = ReadBit()) == -1)
                {
                    return 9999;
                }
                v = (v << 1) + temp;
            }
            if (v < (1 << (n - 1)))
            {
                v -= ((1 << n) - 1);
            }
            return v;
        }

        /// <summary>
        /// Reads bits most significant first. A 0xFF byte must be followed by a stuffed 0x00 (fill
        /// 0xFF bytes are skipped). Any other marker ends the entropy data and returns -1.
        /// </summary>
        private int ReadBit()
        {
            if (bitsLeft == 0)
            {
                int t;
                if ((t = ReadByte()) == -1)
                {
                    return -1;
                }
                if (t == 0xff)
                {
                    int next;
                    do
                    {
                        next = ReadByte();
                    } while (next == 0xff);
                    if (next != 0x00)
                    {
                        return -1;
                    }
                }
                bitBuffer = t;
                bitsLeft = 8;
            }
            int bitValue = (bitBuffer >> (bitsLeft - 1)) & 0x01;
            bitsLeft--;

            return bitValue;
        }

        /// <summary>
        /// Processes segments until SOS, which returns true, or EOI, end of stream or a bad
        /// segment, which return false. Other APPn and COM segments are skipped by their length.
        /// Any other marker below APP0 fails, including unsupported frame types.
        /// </summary>
        internal bool ReadMarkers()
        {
            bool finish;
            int nextMarker = 0;
            finish = false;
            while (!finish)
            {
                // Read next marker
                nextMarker = ReadMarker();
                if (nextMarker == -1)
                {
                    return false;
                }
                switch (nextMarker)
                {
                    case markerSof0:
                    case markerSof1:
                        if (ReadBaselineFrameHeader() == false)
                            return false;
                        continue;

                    case markerSof2:
                        if (ReadProgressiveFrameHeader() == false)
                            return false;
                        continue;

                    case markerDht:
                        if (ReadHuffmanTables() == false)
                            return false;
                        continue;

                    case markerEoi:
                        return false;

                    case markerSos:
                        if (ReadScanHeader() == false)
                            return false;
                        finish = true;
                        continue;

                    case markerDqt:
                        if (ReadQuantizationTables() == false)
                            return false;
                        continue;

                    case markerDri:
                        if (ReadRestartInterval() == false)
                            return false;
                        continue;

                    case markerApp0:
                        if (ReadJfifSegment() == false)
                            return false;
                        continue;

                    case markerApp1:
                        // Its result isn't checked. A bad APP1 only leaves the orientation
                        // unchanged.
                        ReadExifSegment();
                        continue;

                    case markerApp14:
                        if (ReadAdobeSegment() == false)
                            return false;
                        continue;

                    case markerSoi:
                        continue;
                }

                // skip the segment of any other application marker
                if (nextMarker >= markerApp0)
                {
                    int readSoFar = ReadUInt16() - 2;
                    for (int i = 0; i < readSoFar; i++)
                    {
                        ReadByte();
                    }
                }
                else
                {
                    return false;
                }
            } // end of while

            return true;
        }

        /// <summary>
        /// SOF0 and SOF1 both come here. Only 8-bit precision and 1 to 4 components are accepted.
        /// </summary>
        private bool ReadBaselineFrameHeader()
        {
            int lenFrame = ReadUInt16();
            int precision = ReadByte();

            height = ReadUInt16();
            width = ReadUInt16();
            componentCount = ReadByte();

            if (componentCount <= 0 || componentCount > 4)
            {
                componentCount = 0;
                return false;
            }

            if (precision != 8)
                return false;

            for (int val = 0; val < componentCount; val++)
            {
                frameComponents[val] = new JpegFrameComponent();
                frameComponents[val].id = ReadByte();
                int temp = ReadByte();
                frameComponents[val].horizontalSampling = (temp >> 4) & 0x0F;
                frameComponents[val].verticalSampling = temp & 0x0F;
                frameComponents[val].quantTableIndex = ReadByte();
                if (!IsFrameComponentValid(frameComponents[val]))
                    return false;
            }

            progressive = false;

            return true;
        }

        private bool ReadProgressiveFrameHeader()
        {
            int lenFrame = ReadUInt16();
            int precision = ReadByte();

            height = ReadUInt16();
            width = ReadUInt16();
            componentCount = ReadByte();

            if (componentCount <= 0 || componentCount > 4)
            {
                componentCount = 0;
                return false;
            }

            if (precision != 8)
                return false;

            for (int val = 0; val < componentCount; val++)
            {
                frameComponents[val] = new JpegFrameComponent();
                frameComponents[val].id = ReadByte();
                int temp = ReadByte();
                frameComponents[val].horizontalSampling = (temp >> 4) & 0x0F;
                frameComponents[val].verticalSampling = temp & 0x0F;
                frameComponents[val].quantTableIndex = ReadByte();
                if (!IsFrameComponentValid(frameComponents[val]))
                    return false;
            }

            progressive = true;

            return true;
        }

        /// <summary>
        /// Quantisation tables 0-3 and sampling factors 1-4 only. Single-component images skip the
        /// sampling check because ReadHeaders forces 1x1.
        /// </summary>
        private bool IsFrameComponentValid(JpegFrameComponent component)
        {
            if (component.quantTableIndex < 0 || component.quantTableIndex >= 4)
                return false;
            // a single component image always uses 1x1 sampling
            if (componentCount == 1)
                return true;
            return component.horizontalSampling >= 1 && component.horizontalSampling <= 4 &&
                component.verticalSampling >= 1 && component.verticalSampling <= 4;
        }

        /// <summary>
        /// The length check matches Ls − 3 = 2·Ns + 3: two bytes per component selector, plus Ss,
        /// Se and Ah/Al. For example, three components need Ls = 12.
        /// </summary>
        private bool ReadScanHeader()
        {
            int lenScan = ReadUInt16() - 2;
            scan.componentCount = ReadByte();
            if (scan.componentCount <= 0 || scan.componentCount > 4)
            {
                scan.componentCount = 0;
                return false;
            }
            lenScan--;

            // ensure the currect length after the number of components have been read
            if (lenScan != (2 * scan.componentCount + 3))
                return false;

            // determine interleaved status, i.e. number of scanning components is equal
            // to the number of image components
            interleaved = scan.componentCount == componentCount;

            int tempi;
            int c, t;
            int i;

            for (i = 0; i < componentCount; i++)
            {
                scan.inScan[i] = false;
            }
            for (t = 0; t < scan.componentCount; t++)
            {
                tempi = ReadByte();
                // Selectors usually follow frame order, so the matching position is tried before
                // searching.
                if (tempi == frameComponents[t].id)
                {
                    i = t;
                }
                else
                {
                    for (i = 0; i < componentCount; i++)
                    {
                        if (tempi == frameComponents[i].id)
                            break;
                    }
                    if (i == componentCount)
                    {
                        return false;
                    }
                }

                scan.inScan[i] = true;
                c = ReadByte();
                // Table indexes are stored by frame component index, not scan order, because the
                // decode loops walk the frame components.
                scan.dcTableIndex[i] = (c >> 4) & 0x0F;
                scan.acTableIndex[i] = c & 0x0F;
                if (scan.dcTableIndex[i] >= 4 || scan.acTableIndex[i] >= 4)
                {
                    return false;
                }
            }

            scan.spectralStart = ReadByte();
            scan.spectralEnd = ReadByte();
            c = ReadByte();
            scan.approxHigh = (c >> 4) & 0x0F;
            scan.approxLow = c & 0x0F;

            return true;
        }

        /// <summary>
        /// Each table takes 1 + 64 bytes when 8-bit, or 1 + 128 when 16-bit. Several tables may
        /// share one segment.
        /// </summary>
        private bool ReadQuantizationTables()
        {
            int lenDQT = ReadUInt16() - 2;
            while (lenDQT > 0)
            {
                int b = ReadByte();
                int precision = (b >> 4) & 0x0f;
                int index = b & 0x0f;
                if ((precision > 1) || (index >= 4))
                {
                    return false;
                }
                // quantTableCount grows only when tables are defined in index order.
                if (index == quantTableCount)
                    quantTableCount = index + 1;

                for (int tempi = 0; tempi < 64; tempi++)
                {
                    if (precision != 0)
                    {
                        // Tables arrive in zigzag order. Storing them through zigZag gives natural
                        // order, which InverseDct multiplies element by element.
                        quantTables[index][zigZag[tempi]] = (short)ReadUInt16();
                    }
                    else
                    {
                        quantTables[index][zigZag[tempi]] = (short)ReadByte();
                    }
                }

                if (precision != 0)
                    lenDQT -= 129;
                else
                    lenDQT -= 65;
            }
            return true;
        }

        /// <summary>
        /// Builds canonical decoding data. minCode[n] is the first code of length n, and
        /// valueOffset[n] is where its symbols start. For example, counts 0, 1, 5 for lengths 1-3
        /// give minCode 0, 0, 2 and offsets 0, 0, 1.
        /// </summary>
        private bool ReadHuffmanTables()
        {
            JpegDecoderHuffmanTable pNode;
            int lenDHT = ReadUInt16() - 2;
            while (lenDHT > 0)
            {
                int b = ReadByte();
                lenDHT--;
                if ((b & 0x0f) >= 4)
                {
                    return false;
                }

                if ((b & 0x10) != 0)
                {
                    b &= 0x0f;
                    if (b >= acTableCount)
                        acTableCount = b + 1;
                    pNode = acTables[b];
                }
                else
                {
                    b &= 0x0f;
                    if (b >= dcTableCount)
                        dcTableCount = b + 1;
                    pNode = dcTables[b];
                }
                short tempj = 0;
                int tempi = 0;
                for (int i = 1; i <= 16; i++)
                {
                    int q = ReadByte();
                    pNode.valueOffset[i] = tempi;
                    pNode.minCode[i] = tempj;
                    pNode.codeCount[i] = (short)q;
                    tempi = tempi + q;
                    tempj = (short)((tempj + q) << 1);
                }
                lenDHT -= 16;

                for (int i = 0; i < tempi; i++)
                {
                    pNode.values[i] = ReadByte();
                }
                lenDHT -= tempi;
            }

            return true;
        }

        /// <summary>
        /// The length must be exactly 4. The interval counts MCUs, and 0 turns off restart checks.
        /// </summary>
        private bool ReadRestartInterval()
        {
            if (ReadUInt16() != 4)
                return false;

            restartInterval = ReadUInt16();

            return true;
        }

        /// <summary>
        /// Only the "JFIF\0" identifier is checked; the rest of the segment is skipped. The marker
        /// only affects the default colour transform.
        /// </summary>
        private bool ReadJfifSegment()
        {
            int remaining;
            char[] identifier = new char[5];
            remaining = ReadUInt16();
            remaining -= 2;
            if (remaining >= 5)
            {
                for (int i = 0; i < 5; i++)
                {
                    int mark;
                    if ((mark = ReadByte()) == -1)
                    {
                        return false;
                    }
                    identifier[i] = (char)mark;
                }
                remaining -= 5;
                if ((identifier[0] == 'J') && (identifier[1] == 'F') && (identifier[2] == 'I') && (identifier[3] == 'F') && (identifier[4] == '\0'))
                {
                    jfifFound = true;
                }
            }

            while (remaining > 0)
            {
                // Skip the rest of the segment
                if (ReadByte() == -1)
                {
                    return false;
                }
                remaining--;
            }
            return true;
        }

        /// <summary>
        /// The length must cover at least the 12 bytes read here plus its own 2 bytes. The last
        /// byte read is the transform flag: 0 means no colour conversion, and any other value turns
        /// conversion on.
        /// </summary>
        private bool ReadAdobeSegment()
        {
            int remaining;
            char[] identifier = new char[12];
            remaining = ReadUInt16();

            if (remaining < 14)
                return false;

            for (int i = 0; i < 12; i++)
            {
                int mark;
                if ((mark = ReadByte()) == -1)
                {
                    return false;
                }
                identifier[i] = (char)mark;
            }

            string check = new string(identifier);
            if (check.IndexOf("Adobe") == -1)
                return false;

            colorTransform = identifier[11];
            adobeFound = true;

            // Starts at 14 because the length field and the 12 identifier bytes are already read.
            for (int i = 14; i < remaining; i++)
            {
                // Skip the rest of the segment
                if (ReadByte() == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the whole APP1 segment, so non-Exif payloads are consumed and ignored. For Exif,
        /// the TIFF data is parsed and Orientation is taken from the first directory when present.
        /// </summary>
        private void ReadExifSegment()
        {
            byte[] apptest = new byte[64];
            int len = PdfNumberReader.ReadUShort(inputStream, apptest);
            byte[] applicationData = new byte[len - 2];
            inputStream.Read(applicationData, 0, applicationData.Length);

            MemoryStream appStream = new MemoryStream(applicationData);
            appStream.Read(apptest, 0, 4);

            if (apptest[0] != 'E' || apptest[1] != 'x' || apptest[2] != 'i' || apptest[3] != 'f')
                return;

            if (PdfNumberReader.ReadUShort(appStream, apptest) != 0) // 00 00
                return;

            long tiffStart = appStream.Position;

            TiffReader settings = new TiffReader();
            settings.Read(appStream, tiffStart, false, false);
            TiffDirectoryEntry entry = null;
            if (settings.Frames[0].Entries.TryGetValue(TiffTagCode.Orientation, out entry))
            {
                orientation = (int)entry.ValueOrOffset;
            }
        }

        private bool ReadEndOfImage()
        {
            if (ReadMarker() != markerEoi)
                return false;
            return true;
        }

        /// <summary>
        /// Skips to the next 0xFF, passes over fill 0xFF bytes and ignores stuffed 0xFF00 pairs.
        /// Returns the marker code, or -1 at end of stream.
        /// </summary>
        private int ReadMarker()
        {
            int mark;
            while (true)
            {
                mark = ReadByte();
                if (mark != 0xff && mark != -1)
                    continue;

                do
                {
                    mark = ReadByte();
                } while (mark == 0xff);

                if (mark != 0x00)
                    break;
            }

            return mark;
        }

        /// <summary>
        /// Big-endian. Returns -1 if either byte is missing.
        /// </summary>
        private int ReadUInt16()
        {
            int temp, temp2;
            if ((temp = ReadByte()) == -1)
            {
                return -1;
            }
            if ((temp2 = ReadByte()) == -1)
            {
                return -1;
            }
            return (temp << 8) + temp2;
        }

        private int ReadByte()
        {
            return inputStream.ReadByte();
        }

        // Private Fields

        // offset of the zero value in the clamping table
        private const int clampOffset = 256;

        // fixed point inverse DCT constants
        private const int cos1 = 4017, sin1 = 799, cos2 = 3784, sin2 = 1567, cos3 = 3406, sin3 = 2276, sqrt2 = 5793, halfSqrt2 = 2896;

        // fixed point YCbCr to RGB constants
        private const int crToR = 91881, cbToG = -22553, crToG = -46802, cbToB = 116130;

        // Markers
        const int markerSof0 = 0xc0;
        const int markerSof1 = 0xc1;
        const int markerSof2 = 0xc2;
        const int markerDht = 0xc4;
        const int markerRst0 = 0xd0;
        /// <summary>
        /// RST0 to RST7 are consecutive codes, so incrementing steps through the sequence.
        /// </summary>
        const int markerRst7 = 0xd7;
        const int markerSoi = 0xd8;
        const int markerEoi = 0xd9;
        const int markerSos = 0xda;
        const int markerDqt = 0xdb;
        const int markerDri = 0xdd;
        const int markerApp0 = 0xe0;
        const int markerApp1 = 0xe1;
        const int markerApp14 = 0xee;

        // The accessor object for the input stream
        Stream inputStream;

        // image properties
        int width;
        int height;
        int componentCount;
        int orientation;
        /// <summary>
        /// One entry per component, at most 4. Entries are created when a frame header is read.
        /// </summary>
        JpegFrameComponent[] frameComponents = new JpegFrameComponent[4];

        // scan types
        bool progressive;
        bool interleaved;
        bool cmykConvert;

        /// <summary>
        /// -1 until a marker or ReadHeaders decides. 0 means samples are used as decoded.
        /// </summary>
        int colorTransform;
        bool jfifFound;
        bool adobeFound;

        // MCU size and padded buffer size
        int mcuWidth;
        int mcuHeight;
        int bufferWidth;
        /// <summary>
        /// Image size rounded up to whole MCUs. Used only by the whole-image path.
        /// </summary>
        int bufferHeight;

        // tables
        int quantTableCount;
        int dcTableCount;
        int acTableCount;
        short[][] quantTables = new short[4][];
        JpegDecoderHuffmanTable[] dcTables = new JpegDecoderHuffmanTable[4];
        JpegDecoderHuffmanTable[] acTables = new JpegDecoderHuffmanTable[4];
        JpegDecoderScanHeader scan = new JpegDecoderScanHeader();

        // restart interval
        int restartInterval;
        int restartsLeft;
        int nextRestartMarker;

        // bit stream state
        int bitBuffer;
        /// <summary>
        /// The number of unread bits in bitBuffer, taken from the top down.
        /// </summary>
        int bitsLeft;
        /// <summary>
        /// Blocks left in the current progressive end-of-band run.
        /// </summary>
        int eobRun;

        // output position
        int outComponent;
        int outColumn;
        int outRow;
        /// <summary>
        /// The line of the current MCU row being read. mcuHeight means the row is used up.
        /// </summary>
        int mcuRowLine;

        // pointer to the mcuRow buffers, one line per row of the mcu per color component
        int[][][] rowBuffers = new int[4][][];

        // whole image buffers, one per color component
        int[][] imageBuffers = new int[4][];

        // The array which holds the clamping table
        int[] clampTable = new int[768];

        /// <summary>
        /// Starts at 0 for every instance, so the clamp table is built once per decoder.
        /// </summary>
        int tableInitialized;
    }
}
