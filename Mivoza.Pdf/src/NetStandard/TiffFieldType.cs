namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// The values start at 2, so default(TiffFieldType), which is 0, matches no member.
/// </summary>
internal enum TiffFieldType
{
Ascii = 2,
Short = 3,
Long = 4,
Rational = 5,
}
}
