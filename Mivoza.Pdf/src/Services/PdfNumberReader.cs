/*
 * Reads big-endian integers and the F2Dot14 and 16.16 fixed-point formats from a stream into a
 * caller-supplied buffer, which must hold at least four bytes. Each read overwrites the buffer's
 * first bytes.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Services
{
    /// <summary>
    /// Represents extension to stream to read bytes as numbers.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PdfNumberReader
    {
        public static int ReadByte(Stream stream)
        {
            return stream.ReadByte();
        }

        public static double ReadF2Dot14(Stream stream, byte[] buffer)
        {
            ushort temp = ReadUShort(stream, buffer);
            // The top two bits are a signed integer part, widened by sign extension: 0x7000 gives
            // 1 + 0.75 = 1.75, and 0xC000 gives -1 + 0 = -1.
            ushort intpart = (ushort)(temp >> 14);
            if ((intpart & 2) == 2)
                intpart |= 0xfffe;
            float fract = (temp & 0x3fff) / 16384f;
            return (short)intpart + fract;
        }

        public static uint ReadUInt(Stream stream, byte[] buffer)
        {
            return (uint) ReadInt(stream, buffer);
        }

        public static int ReadInt(Stream stream, byte[] buffer)
        {
            stream.Read(buffer, 0, 4);
            return (int)((buffer[0] << 24) + (buffer[1] << 16) + (buffer[2] << 8) + (buffer[3]));
        }

        public static uint ReadUInt24(Stream stream, byte[] buffer)
        {
            int read = stream.Read(buffer, 0, 3);
            return ((uint)buffer[0] << 16) + ((uint)buffer[1] << 8) + (buffer[2]);
        }

        public static double ReadFixed(Stream stream, byte[] buffer)
        {
            // 16.16 fixed point: bytes 00 01 80 00 give 98304 / 65536 = 1.5.
            return ReadInt(stream, buffer) / 65536f;
        }

        public static ushort ReadUShort(Stream stream, byte[] buffer)
        {
            stream.Read(buffer, 0, 2);
            return (ushort)((buffer[0] << 8) + (buffer[1]));
        }

        public static short ReadShort(Stream stream, byte[] buffer)
        {
            return (short) ReadUShort(stream, buffer);
        }
    }
}
