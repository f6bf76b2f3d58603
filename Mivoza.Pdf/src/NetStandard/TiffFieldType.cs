namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// The values start at 2, so default(TiffFieldType), which is 0, matches no member.
/// </summary>
internal enum TiffFieldType
{
lastVariable = 2,
valuesPosition = 3,
variableCache = 4,
variableLength = 5,
}
}
