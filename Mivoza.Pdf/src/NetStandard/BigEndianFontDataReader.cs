using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Reads big-endian integers from font data, taking the most significant byte first.
    /// </summary>
    internal class BigEndianFontDataReader : FontDataReader
    {
        #region Constructor

        internal BigEndianFontDataReader(Stream stream)
            : base(stream)
        {
            _buffer = new byte[8];
        }
        #endregion
        #region Support region members

        /// <summary>
        /// The bytes are joined as an int and then cast, so values of 0x8000 and above wrap to
        /// negative shorts.
        /// </summary>
        internal override short ReadInt16()
        {
            // The count returned by Read is not checked, so a short read leaves bytes from the
            // previous call in the buffer.
            stream.Read(_buffer, 0, 2);

            return (short)(_buffer[1] + (_buffer[0] * 256));
        }

        internal override ushort ReadUInt16()
        {
            stream.Read(_buffer, 0, 2);

            return (ushort)(_buffer[1] + (_buffer[0] * 256));
        }

        internal override int ReadInt32()
        {
            stream.Read(_buffer, 0, 4);

            // The top byte times 256^3 overflows int for bytes of 128 and above, which gives the
            // negative signed value in unchecked code.
            return _buffer[3] + (_buffer[2] * 256) + (_buffer[1] * 256 * 256) + (_buffer[0] * 256 * 256 * 256);
        }

        internal override uint ReadUInt32()
        {
            stream.Read(_buffer, 0, 4);

            return _buffer[3] + (_buffer[2] * 256u) + (_buffer[1] * 256u * 256u) + (_buffer[0] * 256u * 256u * 256u);
        }
        #endregion

        #region Members

        private byte[] _buffer;
        #endregion
    }
}
