/*
 * Static helpers for an unsigned right shift, for copying text from a reader into a byte buffer,
 * and for UTF-8 conversion.
 */
namespace Mivoza.Pdf.NetStandard;

internal class PartitionEditor
{
    public PartitionEditor()
    {
    }

    internal static int FindDialog(int value, int bits)
    {
        // The uint cast fills from the left with zeros, and bits & 31 keeps the count in 0–31, so
        // -8 shifted by 1 gives 2147483644.
        return (int)((uint)value >> (bits & 31));
    }

    internal static int ConnectPage(System.IO.TextReader reader, byte[] buffer, int offset, int count)
    {
        if (buffer.Length == 0)
        {
            return 0;
        }

        char[] chars = new char[buffer.Length];
        int num = reader.Read(chars, offset, count);
        if (num == 0)
        {
            // End of input returns -1, which is different from the 0 returned for an empty buffer.
            return -1;
        }

        for (int i = offset; i < offset + num; i++)
        {
            // Each char keeps only its low byte.
            buffer[i] = (byte)chars[i];
        }

        return num;
    }

    internal static byte[] CloseAspect(string text)
    {
        return System.Text.Encoding.UTF8.GetBytes(text);
    }

    internal static char[] ProcessView(byte[] data)
    {
        return System.Text.Encoding.UTF8.GetChars(data);
    }
}
