using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.NetStandard
{
    internal class DataMatrixAsciiEncoder : DataMatrixEncoder
    {
        internal DataMatrixAsciiEncoder() { }

        internal override byte[] Encode(byte[] data)
        {
            if (data == null)
                return null;

            MemoryStream encodedStream = new MemoryStream();

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] < 128) // this is 7 bit char
                {
                    bool done = false;
                    // Two adjacent digits pack into one codeword, 130 + their value; for example
                    // "42" becomes 172.
                    if (data[i] >= '0' && data[i] <= '9' && i + 1 < data.Length &&
                        data[i + 1] >= '0' && data[i + 1] <= '9')
                    {
                        byte write = (byte)(130 + ((data[i] - '0') * 10) + (data[i + 1] - '0'));
                        encodedStream.WriteByte(write);
                        i++;
                        done = true;
                    }

                    if (!done)
                    {
                        // A single 7-bit byte is written as value + 1; for example 'A' (65)
                        // becomes 66.
                        encodedStream.WriteByte((byte)(data[i] + 1));
                    }
                }
                else //this is 8 bit char
                {
                    // Bytes from 128 upward take two codewords, 235 and then value - 127; for
                    // example 200 becomes 235, 73.
                    encodedStream.WriteByte(235); //escape to 8 bit char
                    encodedStream.WriteByte((byte)(data[i] - 128 + 1));
                }
            }

            return encodedStream.ToArray();
        }
    }
}
