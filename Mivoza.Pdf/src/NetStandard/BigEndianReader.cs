using System.IO;
namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// Reads integers big-endian: the first byte is most significant, so bytes 0x01 0x02 give 258.
/// </summary>
internal class BigEndianReader : BinaryStreamReader
{
private byte[] lastVariable;
internal BigEndianReader(Stream lastVariable)
: base(lastVariable)
{
// One scratch buffer is reused by every read, so a single instance must not be read from
// concurrently.
this.lastVariable = new byte[sizeof(ulong)];
}
internal override short BuildBuilder()
{
int socketRange = valuesPosition.Read(lastVariable, 0, 2);
// The sum can exceed 32767; the cast wraps it, so 0xFF 0xFE gives -2.
return (short)(lastVariable[1] + (lastVariable[0] * 256));
}
internal override ushort SearchPlugin()
{
valuesPosition.Read(lastVariable, 0, 2);
return (ushort)(lastVariable[1] + (lastVariable[0] * 256));
}
internal override int SearchPartition()
{
int socketRange = valuesPosition.Read(lastVariable, 0, 4);
// A first byte of 128 or more overflows int, making the result negative as a signed read expects.
return lastVariable[3] + (lastVariable[2] * 256) + (lastVariable[1] * 256 * 256) + (lastVariable[0] * 256 * 256 * 256);
}
internal override uint UpdateAspect()
{
int socketRange = valuesPosition.Read(lastVariable, 0, 4);
return lastVariable[3] + (lastVariable[2] * 256u) + (lastVariable[1] * 256u * 256u) +
(lastVariable[0] * 256u * 256u * 256u);
}
}
}
