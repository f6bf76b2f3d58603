namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// This flag set has a single bit. The zero value means no flag is set.
/// </summary>
[System.Flags]
internal enum Jbig2Options
{
Embedded = 1,
}
}
