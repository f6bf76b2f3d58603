/*
 * Computes Adler-32 checksums, decodes JBIG2 image data into packed bitmap rows with inverted
 * bits, and holds four plain values behind properties. Jbig2DecodeFilter reads any JBIG2Globals
 * stream once, at construction, into a shared context. Each Decode call then buffers its input,
 * decodes the page against those globals and writes the resulting bytes out. Adler32Checksum and
 * ConnectionHelper share no state with the filter.
 */
namespace Mivoza.Pdf.NetStandard;

internal sealed class Adler32Checksum
{
    public Adler32Checksum()
    {
    }

    /// <summary>
    /// 65521 is the largest prime below 65536, so after reduction each sum fits in its 16-bit half.
    /// </summary>
    private static readonly uint Modulus = 65521u;
    /// <summary>
    /// At most this many bytes are summed between reductions so num2 cannot overflow 32 bits.
    /// </summary>
    private static readonly int MaxBlock = 5552;

    /// <summary>
    /// Adler-32 update: low 16 bits hold the byte sum, high 16 the sum of sums, both modulo 65521.
    /// A null buffer returns 1, the start value, ignoring adler.
    /// </summary>
    internal static uint Update(uint adler, byte[] buffer, int offset, int length)
    {
        if (buffer == null)
        {
            return 1u;
        }
        // The running value splits into its two sums; the start value 1 gives num 1 and num2 0.
        uint num = adler & 65535u;
        uint num2 = adler >> 16 & 65535u;
        int num3;
        while (length > 0)
        {
            // Bytes are taken in blocks of at most MaxBlock, with a reduction after each block;
            // 6000 bytes run as 5552 and then 448.
            int i = ((length >= MaxBlock) ? MaxBlock : length);
            length -= i;
            // Sixteen bytes are summed per pass, unrolled; a full block of 5552 runs 347 passes
            // and leaves no remainder.
            for (; i >= 16; i -= 16)
            {
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
                num += buffer[offset++];
                num2 += num;
            }

            // The remaining 1 to 15 bytes are summed one at a time.
            if (i != 0)
            {
                do
                {
                    num += buffer[offset++];
                    num2 += num;
                    num3 = i - 1;
                    i = num3;
                }
                while (num3 != 0);
            }

            // Reducing only once per block is safe because MaxBlock bounds how far num2 can grow
            // in between.
            num %= Modulus;
            num2 %= Modulus;
        }

        // Starting from 1, the single byte 97 gives num 98 and num2 98, so 0x00620062.
        return num2 << 16 | num;
    }
}

/// <summary>
/// Decodes JBIG2 data, sharing segments from the JBIG2Globals stream when the decode parameters
/// hold one; otherwise globals stay null.
/// </summary>
internal class Jbig2DecodeFilter
{
    private ClientList globals;

    internal Jbig2DecodeFilter(Mivoza.Pdf.Core.Cos.PdfCosDictionary decodeParams)
    {
        // Without decode parameters or a JBIG2Globals stream, pages decode with no shared
        // segments.
        this.globals = null;
        if (decodeParams != null)
        {
            Mivoza.Pdf.Core.Cos.PdfCosStream pdfCosStream = decodeParams[Mivoza.Pdf.Core.PdfNames.JBIG2Globals] as Mivoza.Pdf.Core.Cos.PdfCosStream;
            if (pdfCosStream != null)
            {
                byte[] data = (pdfCosStream.DecodedStream as Mivoza.Pdf.Core.PdfBlockStream).QuoteDialog();
                // The globals context is built once and reused by every Decode call on this
                // filter; it has no globals of its own.
                this.globals = Jbig2ContextFactory.CreateContext(BuilderTable.categoryInstance, null);
                int num = Jbig2ContextFactory.AddData(this.globals, data);
            }
        }
    }

    internal void Decode(System.IO.Stream input, Mivoza.Pdf.Core.PdfBlockStream output)
    {
        // The whole input is buffered, so the stream must report its Length.
        byte[] array = new byte[input.Length];
        int num = input.Read(array, 0, array.Length);
        // Each call gets a fresh context, so pages share data only through the globals.
        ClientList clientList = Jbig2ContextFactory.CreateContext(BuilderTable.categoryInstance, this.globals);
        int num2 = Jbig2ContextFactory.AddData(clientList, array);
        // DecodePage builds the page that GetPage then reads out as packed bytes.
        int num3 = Jbig2PageReader.DecodePage(clientList);
        Jbig2PageBitmap controlEventArgs = Jbig2PageReader.GetPage(clientList);
        int i = 0;
        // Flipping every bit turns JBIG2's 1 for black into the PDF image convention of 0 for
        // black; byte 0xF0 becomes 0x0F.
        while (i < controlEventArgs.data.Length)
        {
            controlEventArgs.data[i] = (byte)(controlEventArgs.data[i] ^ 255);
            i++;
        }
        output.Write(controlEventArgs.data, 0, controlEventArgs.data.Length);
    }
}

/// <summary>
/// Holds four values behind plain get and set properties, with no checks or side effects.
/// </summary>
internal class ConnectionHelper
{
    private int rebuildPath;
    private ushort disconnectBuilder;
    private byte copyBuilder;
    private byte cloneServer;
    internal ConnectionHelper()
    {
    }

    internal int RebuildPath
    {
        get
        {
            return rebuildPath;
        }
        set
        {
            rebuildPath = value;
        }
    }

    internal ushort DisconnectBuilder
    {
        get
        {
            return disconnectBuilder;
        }
        set
        {
            disconnectBuilder = value;
        }
    }

    internal byte CopyBuilder
    {
        get
        {
            return copyBuilder;
        }
        set
        {
            copyBuilder = value;
        }
    }

    internal byte CloneServer
    {
        get
        {
            return cloneServer;
        }
        set
        {
            cloneServer = value;
        }
    }
}
