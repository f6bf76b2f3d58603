using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Reads the markers of a JPEG stream up to its frame header: the size and component count
    /// from SOFn, the Adobe APP14 marker (whose four-component images store inverted CMYK) and
    /// the EXIF orientation from APP1. The stream is read from its current position.
    /// </summary>
    internal class JpegParser
    {
        private Stream stream;
        private int width;
        private int height;
        private int componentCount;
        private bool isAdobe;
        private int orientation;

        internal JpegParser(Stream stream)
        {
            this.stream = stream;
            this.orientation = 1;
        }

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

        internal bool IsAdobe
        {
            get { return isAdobe; }
        }

        /// <summary>
        /// The EXIF orientation, 1 (top left) when the image has none.
        /// </summary>
        internal int Orientation
        {
            get { return orientation; }
        }

        /// <summary>
        /// Reads the markers; false when the stream is no JPEG or ends before the frame header.
        /// </summary>
        internal bool Parse()
        {
            if (stream.ReadByte() != 0xFF || stream.ReadByte() != 0xD8)
            {
                return false;
            }

            // Bytes other than 0xFF between segments are skipped until a marker prefix appears.
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return false;
                }
                if (b != 0xFF)
                {
                    continue;
                }

                int marker = stream.ReadByte();
                // Fill bytes before a marker.
                while (marker == 0xFF)
                {
                    marker = stream.ReadByte();
                }
                if (marker < 0)
                {
                    return false;
                }

                // Markers without a length: TEM, RSTn, SOI.
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                {
                    continue;
                }
                if (marker == 0xD9 || marker == 0xDA)
                {
                    // End of image or start of scan before any frame header.
                    return false;
                }

                // The length counts its own two bytes, so 2 means an empty body. End of stream
                // gives -1, which the check below rejects.
                int length = ReadUInt16();
                if (length < 2)
                {
                    return false;
                }
                byte[] segment = new byte[length - 2];
                if (!ReadFully(segment))
                {
                    return false;
                }

                // Every SOFn segment has the same header layout: a precision byte, then height,
                // width and component count, all big-endian. C4, C8 and CC fall in the same marker
                // range but are other segment types, so they are excluded.
                bool isFrameHeader = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (isFrameHeader)
                {
                    if (segment.Length < 6)
                    {
                        return false;
                    }
                    height = (segment[1] << 8) | segment[2];
                    width = (segment[3] << 8) | segment[4];
                    componentCount = segment[5];
                    // Parsing stops at the first frame header, so APP segments placed after it
                    // never set IsAdobe or Orientation.
                    return width > 0 && height > 0 && componentCount > 0;
                }

                if (marker == 0xEE && segment.Length >= 5 && segment[0] == 'A' && segment[1] == 'd' && segment[2] == 'o' && segment[3] == 'b' && segment[4] == 'e')
                {
                    isAdobe = true;
                }
                else if (marker == 0xE1)
                {
                    ReadExifOrientation(segment);
                }
            }
        }

        /// <summary>
        /// The 14-byte minimum is the 6-byte Exif header plus the 8-byte TIFF header: byte order,
        /// magic and first IFD offset.
        /// </summary>
        private void ReadExifOrientation(byte[] segment)
        {
            // "Exif\0\0", then a TIFF header whose first IFD may hold tag 0x0112.
            if (segment.Length < 14 || segment[0] != 'E' || segment[1] != 'x' || segment[2] != 'i' || segment[3] != 'f' || segment[4] != 0 || segment[5] != 0)
            {
                return;
            }

            const int tiffStart = 6;
            bool littleEndian = segment[tiffStart] == 'I' && segment[tiffStart + 1] == 'I';
            if (!littleEndian && !(segment[tiffStart] == 'M' && segment[tiffStart + 1] == 'M'))
            {
                return;
            }

            long ifdOffset = ReadUInt32(segment, tiffStart + 4, littleEndian);
            // The IFD offset counts from the start of the TIFF header, 6 bytes into the segment.
            // The arithmetic is done in long so a huge offset cannot wrap before the bounds check,
            // which keeps the int casts below in range.
            long ifd = tiffStart + ifdOffset;
            if (ifd + 2 > segment.Length)
            {
                return;
            }

            int entryCount = ReadUInt16(segment, (int)ifd, littleEndian);
            for (int i = 0; i < entryCount; i++)
            {
                // After the 2-byte count, each IFD entry takes 12 bytes: tag, type, count, then a
                // 4-byte value field whose first two bytes hold a SHORT value in the file's byte
                // order. For example, with the IFD at 8 the first entry starts at 10.
                int entry = (int)ifd + 2 + i * 12;
                if (entry + 12 > segment.Length)
                {
                    return;
                }
                if (ReadUInt16(segment, entry, littleEndian) == 0x0112)
                {
                    int value = ReadUInt16(segment, entry + 8, littleEndian);
                    // Values outside 1..8 are ignored, so the default of 1 stays.
                    if (value >= 1 && value <= 8)
                    {
                        orientation = value;
                    }
                    return;
                }
            }
        }

        private int ReadUInt16()
        {
            int high = stream.ReadByte();
            int low = stream.ReadByte();
            if (high < 0 || low < 0)
            {
                return -1;
            }
            return (high << 8) | low;
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private static int ReadUInt16(byte[] data, int offset, bool littleEndian)
        {
            return littleEndian ? data[offset] | (data[offset + 1] << 8) : (data[offset] << 8) | data[offset + 1];
        }

        /// <summary>
        /// The result is a long so that offsets of 2^31 or more stay positive.
        /// </summary>
        private static long ReadUInt32(byte[] data, int offset, bool littleEndian)
        {
            return littleEndian
                ? (long)(data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16) | ((long)data[offset + 3] << 24))
                : (long)(((long)data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }
    }
}
