using System;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.NetStandard
{
    internal class DataMatrixBase256Encoder : DataMatrixEncoder
    {
        internal DataMatrixBase256Encoder() {}

        private byte Randomize255(int data, int p)
        {
            // The pseudo-random offset depends on the array index. For p = 1: 149 * 2 = 298, 298 %
            // 255 = 43, plus 1 gives 44. A sum above 255 wraps by subtracting 256.
            int n = ((149 * (p + 1)) % 255) +1;
            int aim = data + n;
            if (aim <= 255)
                return((byte)aim);
            else
                return ((byte)(aim - 256));
        }
        
        internal override byte[] Encode(byte[] data)
        {
            if (data == null)
                return null;

            var idle = 1;
            // A length of up to 249 fits in one byte. Longer lengths use two bytes, (len / 250) +
            // 249 and then len % 250; for example 300 gives 250, 50.
            if (data.Length > 249)
            {
                idle++;
            }
            var finalData = new byte[1 + idle + data.Length]; //latch byte + length bytes + data
            finalData[0] = 231; 
            if (data.Length <= 249)
            {
                finalData[1] = (byte)data.Length;
            }
            else
            {
                finalData[1] = (byte)((data.Length / 250) + 249); //from 249
                finalData[2] = (byte)((data.Length % 250));
            }

            Array.Copy(data, 0, finalData, 1 + idle, data.Length);

            //apply 255-state randomizing
            for (int i = 1; i < finalData.Length; i++)
            {
                finalData[i] = Randomize255(finalData[i], i);
            }

            return finalData;
        }

    }
}
