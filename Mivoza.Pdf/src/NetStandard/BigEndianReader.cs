using System.IO;
namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// Reads integers big-endian: the first byte is most significant, so bytes 0x01 0x02 give 258.
/// </summary>
internal class BigEndianReader : BinaryStreamReader
{
private byte[] buffer;
internal BigEndianReader(Stream lastVariable)
: base(lastVariable)
{
// One scratch buffer is reused by every read, so a single instance must not be read from
// concurrently.
this.buffer = new byte[sizeof(ulong)];
}
internal override short ReadInt16()
{
int socketRange = baseStream.Read(buffer, 0, 2);
// The sum can exceed 32767; the cast wraps it, so 0xFF 0xFE gives -2.
return (short)(buffer[1] + (buffer[0] * 256));
}
internal override ushort ReadUInt16()
{
baseStream.Read(buffer, 0, 2);
return (ushort)(buffer[1] + (buffer[0] * 256));
}
internal override int ReadInt32()
{
int socketRange = baseStream.Read(buffer, 0, 4);
// A first byte of 128 or more overflows int, making the result negative as a signed read expects.
return buffer[3] + (buffer[2] * 256) + (buffer[1] * 256 * 256) + (buffer[0] * 256 * 256 * 256);
}
internal override uint ReadUInt32()
{
int socketRange = baseStream.Read(buffer, 0, 4);
return buffer[3] + (buffer[2] * 256u) + (buffer[1] * 256u * 256u) +
(buffer[0] * 256u * 256u * 256u);
}
}
}
