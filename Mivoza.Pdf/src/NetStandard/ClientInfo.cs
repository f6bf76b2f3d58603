/*
 * Turns a byte array into a longer codeword sequence, one byte at a time, returning null for null
 * input. Two adjacent ASCII digits are packed into one codeword, other bytes below 128 are shifted
 * up by one, and bytes of 128 or more take two codewords.
 */
using System.Linq;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    class ClientInfo : MenuProvider
    {
        internal ClientInfo() : base()
        {
        }

        internal override byte[] FindDialog(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            MemoryStream output = new MemoryStream();

            // The loop index is advanced an extra step inside the body whenever a digit pair is
            // consumed.
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] < 128)
                {
                    bool digitPairWritten = false;

                    if (data[i] >= '0' && data[i] <= '9' && i + 1 < data.Length)
                    {
                        if (data[i + 1] >= '0' && data[i + 1] <= '9')
                        {
                            // Two digits map into the range 130 to 229; for "42" this gives 130 +
                            // 42 = 172.
                            byte b = (byte)(130 + (data[i] - 48) * 10 + (data[i + 1] - 48));
                            output.WriteByte(b);
                            i++;
                            digitPairWritten = true;
                        }
                    }

                    if (!digitPairWritten)
                    {
                        // A lone byte is stored as its value plus one, so 'A' (65) becomes 66.
                        output.WriteByte((byte)(data[i] + 1));
                    }
                }
                else
                {
                    // A byte of 128 or more is written as 235 followed by its value minus 127; 200
                    // becomes 235, 73.
                    output.WriteByte(235);
                    output.WriteByte((byte)(data[i] - 128 + 1));
                }
            }

            return output.ToArray();
        }


    }
}
