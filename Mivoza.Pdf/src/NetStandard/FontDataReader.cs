using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Base reader over a font stream; the virtual readers return -1 or 0 until a subclass supplies
    /// a byte order.
    /// </summary>
    internal class FontDataReader
    {
        #region Constructor

        internal FontDataReader(Stream stream)
        {
            this.stream = stream;
        }
        #endregion
        #region Properties

        internal Stream BaseStream 
        {  
            get
            { 
                return stream;
            }
        }
        #endregion
        #region Support region members


        /// <summary>
        /// Returns -1 at the end of the stream, as Stream.ReadByte does.
        /// </summary>
        internal virtual int ReadByte()
        {
            return stream.ReadByte();
        }

        /// <summary>
        /// A single Read call is made, so the result can be shorter than count even before the
        /// stream ends.
        /// </summary>
        internal byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = stream.Read(buffer, 0, buffer.Length);
            // Returns null rather than an empty array when nothing was read.
            if (read <= 0)
            {
                return null;
            }
            // Trims the array so its length always equals the number of bytes read.
            if (read != count)
            {
                byte[] result = new byte[read];
                Buffer.BlockCopy(buffer, 0, result, 0, read);
                buffer = result;
            }
            return buffer;
        }

        internal virtual short ReadInt16()
        {
            return -1;
        }

        internal virtual ushort ReadUInt16()
        {
            return 0;
        }

        internal virtual int ReadInt32()
        {
            return -1;
        }

        internal virtual uint ReadUInt32()
        {
            return 0;
        }

        #endregion

        #region Members

        protected Stream stream;
        #endregion
    }
}
