/// <summary>
/// Computes a running Adler-32 checksum. The low 16 bits of the incoming value hold the byte sum
/// and the high 16 bits the sum of sums; both are reduced modulo 65521 after each chunk of at most
/// 5552 bytes, then recombined as high&lt;&lt;16|low. A null buffer returns 1.
/// </summary>
internal sealed class Adler32
{
    private const int BASE = 65521;
    private const int NMAX = 5552;

    internal long Update(long adler, byte[] buffer, int offset, int length)
    {
        if (buffer == null)
            return 1L;
        long num1 = adler & (long)ushort.MaxValue;
        long num2 = adler >> 16 & (long)ushort.MaxValue;
        while (length > 0)
        {
            int count = length < NMAX ? length : NMAX;
            length -= count;
            for (; count >= 16; count -= 16)
            {
                for (int step = 0; step < 16; ++step)
                {
                    num1 += buffer[offset++] & byte.MaxValue;
                    num2 += num1;
                }
            }
            while (count != 0)
            {
                num1 += buffer[offset++] & byte.MaxValue;
                num2 += num1;
                --count;
            }
            num1 %= BASE;
            num2 %= BASE;
        }
        return num2 << 16 | num1;
    }
}
