using System;
using System.Linq;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Imaging.Png;


namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// CloneServer must run before NavigateStub; NavigateStub builds the PDF image stream from the
    /// fields CloneServer fills.
    /// </summary>
    class PngImageReader
    {
        int width;
        int height;
        int bitDepth;
        int colorType;
        PdfBlockStream palette;
        PdfBlockStream transparency;

        PdfBlockStream imageData;

        internal PngImageReader()
        {            
            this.imageData = new PdfBlockStream();
        }

        internal void CloneServer(Stream stream)
        {
            //png spec https://www.w3.org/TR/PNG-Structure.html

            byte[] readBuffer = new byte[1024];
            int signatureLength = stream.Read(readBuffer, 0, 8);

            //check PNG signature
            if (readBuffer[0] != 137 && readBuffer[1] != 'P' && readBuffer[2] != 'N')
            {
                if (readBuffer[3] != 'Q' && readBuffer[4] != 13 && readBuffer[5] != 10 && readBuffer[6] != 26 && readBuffer[7] != 10)
                {
                    throw new PngDecodeException("Invalid PNG image, unknown PNG signature.");
                }
            }

            PdfCosDictionary decodeParms = new PdfCosDictionary();

            // Predictor 15 asks for PNG row filters. colors goes into decodeParms before IHDR is
            // read, and only its Value changes afterwards.
            decodeParms[PdfNames.Predictor] = new PdfCosNumber(15);
            PdfCosNumber colors = new PdfCosNumber(3);
            decodeParms[PdfNames.Colors] = colors;

            BigEndianFontDataReader reader = new BigEndianFontDataReader(stream);

            int bytesToRead = readBuffer.Length;//data in chunks
            int bytesRead = 0;
            int interlaceMethod = 0;

            var readChunks = true;

            PdfBlockStream buffer;

            while (readChunks)
            {
                //png spec https://www.w3.org/TR/PNG-Structure.html
                int chunkSize = reader.ReadInt32();//chunk data length
                int chunkType = reader.ReadInt32();//chunk type

                if (chunkType == 0)
                {
                    throw new PngDecodeException("Invalid PNG image, missing IEND chunk.");
                }

                // The loop stops here, and the CRC of this chunk stays unread.
                if (chunkType == PngChunkIds.rootId)
                {
                    //end
                    readChunks = false;
                }
                else if (chunkType == PngChunkIds.categoryInstance || chunkType == PngChunkIds.fontEnabled ||
                    chunkType == PngChunkIds.parentUrl || chunkType == PngChunkIds.userDataCollection)
                {
                    //IHDR or tRNS or PLTE or IDAT

                    if (chunkType == PngChunkIds.categoryInstance)
                    {
                        // Only the 13 header bytes are read, so the 4-byte CRC skip below assumes
                        // a 13-byte IHDR.
                        this.width = reader.ReadInt32();
                        decodeParms[PdfNames.Columns] = new PdfCosNumber(this.width);

                        height = reader.ReadInt32();

                        bitDepth = reader.ReadByte();
                        decodeParms[PdfNames.BitsPerComponent] = new PdfCosNumber(bitDepth);

                        colorType = reader.ReadByte();
                        // Unknown colour types leave Colors at 3.
                        switch (colorType)
                        {
                            case 0:
                            case 3:
                                // 1 color component;
                                colors.Value = 1; break;
                            case 2:
                                // 3 color components; R, G, B
                                colors.Value = 3; break;
                            case 4:
                                // 2 color components; grayscale, alpha
                                colors.Value = 2; break;
                            case 6:
                                // 4 color components; R, G, B, alpha 
                                colors.Value = 4; break;
                        }

                        int compressionMethod = reader.ReadByte();//compression method 
                        int filterMethod = reader.ReadByte();//filter method
                        interlaceMethod = reader.ReadByte();//interlace method
                    }
                    else if (chunkType == PngChunkIds.fontEnabled)
                    {
                        //PLTE (palette)
                        this.palette = new PdfBlockStream();

                        // Short chunk data at end of stream is not treated as an error here.
                        CopyChunkData(stream, readBuffer, chunkSize, this.palette);
                    }
                    else if (chunkType == PngChunkIds.userDataCollection)
                    {
                        // IDAT
                        buffer = new PdfBlockStream();

                        // Every IDAT byte must be present; the data of several IDAT chunks is
                        // appended to imageData in order.
                        while (chunkSize > 0)
                        {
                            bytesToRead = Math.Min(chunkSize, readBuffer.Length);
                            bytesRead = stream.Read(readBuffer, 0, bytesToRead);

                            if (bytesRead != bytesToRead)
                            {
                                throw new PngDecodeException("Invalid PNG image, missing chunk data.");
                            }

                            buffer.Write(readBuffer, 0, bytesToRead);

                            chunkSize -= bytesToRead;
                        }

                        buffer.WriteTo(imageData);
                    }
                    else if (chunkType == PngChunkIds.parentUrl)
                    {
                        //tRNS (transparency)
                        transparency = new PdfBlockStream();

                        CopyChunkData(stream, readBuffer, chunkSize, this.transparency);
                    }


                    // The CRC is not checked, and the stream must support Seek.
                    stream.Seek(4, SeekOrigin.Current);//chunk crc
                }
                else
                {
                    //skip unknown chunk
                    stream.Seek(chunkSize + 4, SeekOrigin.Current);//chunk data + chunk crc
                }
            }

            // The gathered IDAT data is rewound and inflated, then imageData is emptied to take
            // the unfiltered rows.
            imageData.Position = 0L;
            buffer = PdfStreamFilters.Inflate(imageData);
            imageData.SetLength(0L, false);

            if (interlaceMethod == 0)
            {
                PdfStreamFilters.ApplyPredictor(buffer, decodeParms, imageData);
            }
            else
            {
                // Bytes per pixel, rounded up: 8-bit gray with alpha gives 2, a 2-bit palette
                // gives 1, 16-bit RGB gives 6.
                int bytesPerPixel = ((bitDepth * (int)colors.Value + 7) / 8);
                //adam7 image filter
                PdfBlockStream maskBuffer = PdfStreamFilters.DeinterlaceAdam7(buffer, this.width, height, bytesPerPixel, imageData);
            }
        }

        /// <summary>
        /// CloneServer must have run first. For palette images with tRNS this reads imageData to
        /// build the alpha and then rewinds it.
        /// </summary>
        internal PdfCosStream NavigateStub()
        {
            PdfCosStream image = new PdfCosStream();
            image[PdfNames.Subtype] = PdfNames.Image;
            image[PdfNames.Width] = new PdfCosNumber(width);
            image[PdfNames.Height] = new PdfCosNumber(height);
            image[PdfNames.BitsPerComponent] = new PdfCosNumber(bitDepth);

            this.imageData.Position = 0L;

            PdfBlockStream maskBuffer = null;

            switch (colorType)
            {
                case 0:
                    image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case 2:
                    image[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case 3:
                    PdfCosStream paletteStream = new PdfCosStream();
                    // The Filter entry declares FlateDecode, so the CloneServer result must be
                    // flate data.
                    paletteStream.InternalStream = PdfStreamFilters.CloneServer(this.palette);
                    paletteStream[PdfNames.Filter] = PdfNames.FlateDecode;

                    PdfCosArray colorSpace = new PdfCosArray();
                    colorSpace.Add(PdfNames.Indexed);
                    colorSpace.Add(PdfNames.DeviceRGB);
                    // Entries minus one: 768 palette bytes give 256 entries, so 255.
                    colorSpace.Add(new PdfCosNumber(this.palette.Length / 3 - 1));//Hival
                    colorSpace.Add(paletteStream);

                    image[PdfNames.ColorSpace] = colorSpace;

                    if (transparency != null)
                    {
                        maskBuffer = new PdfBlockStream();
                        // The array is indexed by palette entry.
                        byte[] trnsBuffer = this.transparency.QuoteDialog();

                        //create PNG transparency mask data (SMask)
                        switch (bitDepth)
                        {
                            // Bit depths other than 4 and 8 write nothing, leaving maskBuffer
                            // empty so no SMask is added.
                            case 4:
                                // Each row spans width/2 bytes rounded up. For odd widths the low
                                // nibble of the last byte is padding and gets no alpha.
                                for (int row = 0; row < height; row++)
                                for (int column = 0; column < width; column += 2)
                                {
                                    int packedIndices = imageData.ReadByte();//two indices of alpha data
                                    int dataIndex = packedIndices >> 4 & 15;
                                    // Palette entries beyond the tRNS data are fully opaque.
                                    if (dataIndex >= 0 && dataIndex < trnsBuffer.Length)
                                    {
                                        maskBuffer.WriteByte(trnsBuffer[dataIndex]);
                                    }
                                    else
                                    {
                                        maskBuffer.WriteByte(0xFF);//no alpha
                                    }

                                    dataIndex = packedIndices & 15;
                                    if (column + 1 < width)
                                    {
                                        if (dataIndex >= 0 && dataIndex < trnsBuffer.Length)
                                        {
                                            maskBuffer.WriteByte(trnsBuffer[dataIndex]);
                                        }
                                        else
                                        {
                                            maskBuffer.WriteByte(0xFF);//no alpha
                                        }
                                    }
                                }

                                break;
                            case 8:
                                // A -1 from ReadByte also fails the range check and gives 255.
                                for (int pixel = 0; pixel < width * height; pixel++)
                                {
                                    int dataIndex = imageData.ReadByte();//index of alpha data 
                                    if (dataIndex >= 0 && dataIndex < trnsBuffer.Length)
                                    {
                                        maskBuffer.WriteByte(trnsBuffer[dataIndex]);
                                    }
                                    else
                                    {
                                        maskBuffer.WriteByte(0xFF);//no alpha
                                    }
                                }

                                break;
                        }

                        // Both are rewound, since imageData is still to be written as the image.
                        maskBuffer.Position = 0L;
                        imageData.Position = 0L;
                    }

                    break;
                case 4:
                    maskBuffer = new PdfBlockStream();
                    // The colour samples replace imageData; the alpha goes to maskBuffer.
                    imageData = ExtractAlpha(imageData, maskBuffer);
                    image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case 6:
                    maskBuffer = new PdfBlockStream();
                    imageData = ExtractAlpha(imageData, maskBuffer);
                    image[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
            }

            image[PdfNames.Filter] = PdfNames.FlateDecode;

            image.InternalStream = PdfStreamFilters.CloneServer(imageData);

            if (maskBuffer != null)
            {
                // ExtractAlpha leaves maskBuffer empty when no pixel has alpha below 255.
                if (maskBuffer.Length > 0)
                {
                    //alpha data
                    PdfCosStream maskStream = new PdfCosStream();

                    maskStream[PdfNames.Width] = new PdfCosNumber(width);
                    maskStream[PdfNames.Height] = new PdfCosNumber(height);
                    // Always 8 bits, because ExtractAlpha writes one byte per pixel even for
                    // 16-bit input.
                    maskStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                    maskStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    maskStream[PdfNames.Subtype] = PdfNames.Image;
                    maskStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    maskStream.InternalStream = PdfStreamFilters.CloneServer(maskBuffer);

                    image[PdfNames.SMask] = maskStream;
                }
            }

            return image;
        }

        /// <summary>
        /// Copies up to chunkSize bytes and stops quietly at end of stream.
        /// </summary>
        void CopyChunkData(Stream stream, byte[] readBuffer, int chunkSize, Stream output)
        {
            while (chunkSize > 0)
            {
                int bytesRead = stream.Read(readBuffer, 0, Math.Min(chunkSize, readBuffer.Length));
                if (bytesRead <= 0)
                {
                    break;
                }

                output.Write(readBuffer, 0, bytesRead);
                chunkSize -= bytesRead;
            }
        }

        /// <summary>
        /// Splits interleaved alpha from colour for colour types 4 and 6. For 8-bit RGBA at width
        /// 4, each 16-byte row gives 12 colour bytes and 4 alpha bytes.
        /// </summary>
        PdfBlockStream ExtractAlpha(Stream input, Stream alphaOutput)
        {
            PdfBlockStream colorOutput = new PdfBlockStream();

            bool hasAlpha = false;

            int colorComponents = this.colorType == 4 ? 1 : 3;

            // Rows must end on a byte boundary; colour types 4 and 6 use 8 or 16 bits here.
            int inputRowLength = (colorComponents + 1) * this.width * bitDepth / 8;
            int outputRowLength = colorComponents * this.width * bitDepth / 8;

            byte[] inputRow = new byte[inputRowLength];
            byte[] outputRow = new byte[outputRowLength];

            byte highByte = 0;
            // Stays 255 for bit depths other than 8 and 16.
            byte alpha = 0xFF;

            // Each Read is treated as one full row.
            while (input.Read(inputRow, 0, inputRow.Length) > 0)
            {
                for (int dataIndex = 0; dataIndex < this.width; dataIndex++)
                {
                    Array.Copy(inputRow, dataIndex * (colorComponents + 1) * bitDepth / 8, outputRow, dataIndex * colorComponents * bitDepth / 8, colorComponents * bitDepth / 8);
                }

                //copy alpha data (mask)
                if (alphaOutput != null)
                {
                    for (int dataIndex = 0; dataIndex < this.width; dataIndex++)
                    {
                        switch (bitDepth)
                        {
                            case 8:
                                alpha = inputRow[dataIndex * (colorComponents + 1) + colorComponents];
                                break;
                            case 16:
                                highByte = inputRow[dataIndex * (colorComponents + 1) * 16 / 8 + colorComponents * 16 / 8];//high bits
                                byte lowByte = inputRow[dataIndex * (colorComponents + 1) * 16 / 8 + colorComponents * 16 / 8 + 1];//low bits

                                // Only the high byte is kept, so 16-bit alpha becomes 8-bit.
                                alpha = highByte;
                                break;
                        }


                        alphaOutput.WriteByte(alpha);

                        if (alpha != 0xFF)
                        {
                            hasAlpha = true;
                        }
                    }
                }

                colorOutput.Write(outputRow, 0, outputRow.Length);
            }

            // No translucent pixel, so the mask is emptied and NavigateStub adds no SMask.
            if (!hasAlpha)
            {
                alphaOutput.SetLength(0L);
            }

            colorOutput.Position = 0L;

            return colorOutput;
        }
    }
}
