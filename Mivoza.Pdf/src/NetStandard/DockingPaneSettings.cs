/*
 * Produces a codeword block that begins with 231 and a length field of one or two bytes, followed
 * by the data. Every byte after the first is then offset by a value computed from its position and
 * wrapped into the range 0 to 255.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
    class DockingPaneSettings : MenuProvider
    {
        internal DockingPaneSettings() : base()
        {
        }

        byte Randomize(int value, int position)
        {
            // For position 1 this gives 149 * 2 % 255 + 1 = 44.
            int pseudoRandom = 149 * (position + 1) % 255 + 1;
            int sum = value + pseudoRandom;

            if (sum <= 255)
            {
                return (byte)sum;
            }

            // Sums above 255 wrap around, so value 250 at position 1 becomes 294 - 256 = 38.
            return (byte)(sum - 256);
        }

        internal override byte[] FindDialog(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            int lengthOfLengthField = 1;

            if (data.Length > 249)
            {
                lengthOfLengthField++;
            }

            byte[] output = new byte[1 + lengthOfLengthField + data.Length];

            output[0] = 231;//encodation mode code

            if (data.Length <= 249)
            {
                output[1] = (byte)data.Length;
            }
            else
            {
                //two-byte length field
                output[1] = (byte)(data.Length / 250 + 249);
                output[2] = (byte)(data.Length % 250);
            }

            Array.Copy(data, 0, output, 1 + lengthOfLengthField, data.Length);

            // Starting at 1 leaves the 231 marker unchanged while the length field and data are
            // offset.
            for (int i = 1; i < output.Length; i++)
            {
                output[i] = Randomize(output[i], i);
            }

            return output;
        }
    }
}
