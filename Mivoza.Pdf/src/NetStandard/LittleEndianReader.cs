using System.IO;
namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// Reads integers little-endian: the first byte is least significant, so bytes 0x01 0x02 give 513.
/// </summary>
internal class LittleEndianReader : BinaryStreamReader
{
private byte[] lastVariable;
internal LittleEndianReader(Stream lastVariable)
: base(lastVariable)
{
this.lastVariable = new byte[8];
}
internal override short ReadInt16()
{
int socketRange = baseStream.Read(lastVariable, 0, 2);
// The cast wraps sums above 32767, so 0xFE 0xFF gives -2.
return (short)(lastVariable[0] + (lastVariable[1] * 256));
}
internal override ushort ReadUInt16()
{
baseStream.Read(lastVariable, 0, 2);
return (ushort)(lastVariable[0] + (lastVariable[1] * 256));
}
internal override int ReadInt32()
{
int socketRange = baseStream.Read(lastVariable, 0, 4);
return lastVariable[0] + (lastVariable[1] * 256) + (lastVariable[2] * 256 * 256) + (lastVariable[3] * 256 * 256 * 256);
}
internal override uint ReadUInt32()
{
int socketRange = baseStream.Read(lastVariable, 0, 4);
// The 256u factors keep the arithmetic unsigned, so a top byte of 0xFF stays positive.
return lastVariable[0] + (lastVariable[1] * 256u) + (lastVariable[2] * 256u * 256u) + (lastVariable[3] * 256u * 256u * 256u);
}
}
}
