using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    ///     Reads little-endian numbers from the underlying stream.
    /// </summary>
    internal class LittleEndianFontDataReader : FontDataReader
    {
        /// <summary>
        /// Scratch space shared by every read; only the first two or four bytes are used.
        /// </summary>
        private readonly byte[] _reader;

        internal LittleEndianFontDataReader(Stream stream)
            : base(stream)
        {
            _reader = new byte[8];
        }

        internal override short ReadInt16()
        {
// ReSharper disable once RedundantAssignment
            var bytesRead = stream.Read(_reader, 0, 2);
            // Little-endian: the first byte is the low one, so 0x34 0x12 gives 0x1234, and 0xFF
            // 0xFF gives -1.
            return (short) (_reader[0] + _reader[1]*0x100);
        }

        internal override ushort ReadUInt16()
        {
// ReSharper disable once RedundantAssignment
            var bytesRead = stream.Read(_reader, 0, 2);
            return (ushort) (_reader[0] + _reader[1]*0x100);
        }

        internal override int ReadInt32()
        {
// ReSharper disable once RedundantAssignment
            var bytesRead = stream.Read(_reader, 0, 4);
            // A high byte of 0x80 or more gives a negative result.
            return _reader[0] + _reader[1]*0x100 + _reader[2]*0x10000 + _reader[3]*0x1000000;
        }

        internal override uint ReadUInt32()
        {
// ReSharper disable once RedundantAssignment
            var bytesRead = stream.Read(_reader, 0, 4);
            // The unsigned factors keep the result unsigned for any high byte.
            return _reader[0] + _reader[1]*0x100u + _reader[2]*0x10000u + _reader[3]*0x1000000u;
        }
    }
}
