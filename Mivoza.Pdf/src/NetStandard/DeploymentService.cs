/*
 * Reads big-endian 16- and 32-bit integers from the inherited stream childUrl into one reused
 * eight-byte buffer, combining the bytes most significant first.
 */
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    internal class DeploymentService : NetworkDictionary
    {
        private byte[] m_buffer;

        internal DeploymentService(Stream stream)
            : base(stream)
        {
            this.m_buffer = new byte[8];
        }

        internal override short HideDisk()
        {
            int bytesRead = childUrl.Read(m_buffer, 0, 2);

            // Bytes 0x01 0x02 give 1 + 0*256... rather 0x02 + 0x01*256 = 258; bytes 0xFF 0xFE give
            // 65534, which the short cast turns into -2.
            return (short)(m_buffer[1] + m_buffer[0] * 256);
        }

        internal override ushort ClearDialog()
        {
            int bytesRead = childUrl.Read(m_buffer, 0, 2);

            return (ushort)(m_buffer[1] + m_buffer[0] * 256);
        }

        internal override int EditClient()
        {
            this.childUrl.Read(m_buffer, 0, 4);

            // Bytes 0x00 0x00 0x01 0x00 give 256; with default unchecked arithmetic a first byte
            // of 0x80 or more wraps the sum to a negative int.
            return (m_buffer[3]) + (m_buffer[2]) * 256 + (m_buffer[1]) * 256 * 256 + (m_buffer[0]) * 256 * 256 * 256;
        }

        internal override uint RegisterFunction()
        {
            int bytesRead = childUrl.Read(m_buffer, 0, 4);

            // The int sum may wrap negative, and the uint cast restores the unsigned value, so
            // 0xFF 0xFF 0xFF 0xFF gives 4294967295.
            return (uint)((m_buffer[3]) + (m_buffer[2]) * 256 + (m_buffer[1]) * 256 * 256 + (m_buffer[0]) * 256 * 256 * 256);
        }
    }
}
