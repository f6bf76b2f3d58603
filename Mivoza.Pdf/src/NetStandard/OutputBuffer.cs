using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Fixed 64 KiB staging buffer (1 &lt;&lt; 16 = 65536 bytes); nothing here grows the array.
    /// </summary>
    internal class OutputBuffer
    {
        internal OutputBuffer(Stream stream)
        {
            _readStream = stream;
            valuesPosition = 1 << 16;
            lastVariable = new byte[valuesPosition];
            variableCache = 0;
            variableLength = 0;
        }

        /// <summary>
        /// Writes only the pending bytes and resets both counters. With nothing pending it writes
        /// nothing, and it always returns true.
        /// </summary>
        internal bool UpdateAspect()
        {
            if (variableLength > 0)
            {
                _readStream.Write(lastVariable, 0, variableLength);
                variableLength = 0;
                variableCache = 0;
            }

            return true;
        }

        internal byte[] lastVariable;
        internal int valuesPosition;
        internal int variableCache;
        internal int variableLength;
        private Stream _readStream;
    }
}
