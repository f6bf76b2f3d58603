/*
 * Reads little-endian 16- and 32-bit integers from the inherited stream childUrl, least
 * significant byte first, into a reused eight-byte buffer. Each reader first calls ReadExact,
 * which keeps reading until the buffer holds the requested count of bytes, then combines buffer
 * positions 0 upward.
 */
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    internal class FormTree : NetworkDictionary
    {
        private byte[] m_buffer;

        internal FormTree(Stream stream)
            : base(stream)
        {
            this.m_buffer = new byte[8];
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops, writing each chunk after
        /// the bytes already read. A return of zero or less throws EndOfStreamException. count must
        /// not exceed the buffer's eight bytes.
        /// </summary>
        private int ReadExact(int count)
        {
            int total = 0;
            while (total < count)
            {
                int n = childUrl.Read(m_buffer, total, count - total);
                if (n <= 0)
                    throw new EndOfStreamException();
                total += n;
            }
            return total;
        }

        internal override short HideDisk()
        {
            int bytesRead = ReadExact(2);

            // Bytes 0x02 0x01 give 2 + 1*256 = 258; 0xFE 0xFF give 65534, which the short cast
            // turns into -2.
            return (short)((m_buffer[0]) + (m_buffer[1]) * 256);
        }

        internal override ushort ClearDialog()
        {
            int bytesRead = ReadExact(2);

            return (ushort)(m_buffer[0] + m_buffer[1] * 256);
        }
        internal override int EditClient()
        {
            int bytesRead = ReadExact(4);

            // Bytes 0x00 0x01 0x00 0x00 give 256; a last byte of 0x80 or more wraps the sum to a
            // negative int.
            return (m_buffer[0]) + (m_buffer[1]) * 256 + (m_buffer[2]) * 256 * 256 + (m_buffer[3]) * 256 * 256 * 256;
        }

        internal override uint RegisterFunction()
        {
            int bytesRead = ReadExact(4);

            return (uint)((m_buffer[0]) + (m_buffer[1]) * 256 + (m_buffer[2]) * 256 * 256 + (m_buffer[3]) * 256 * 256 * 256);
        }
    }
}
