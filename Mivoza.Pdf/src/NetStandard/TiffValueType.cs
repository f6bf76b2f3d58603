namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Numbering starts at 2, so default(TiffValueType) matches no member.
/// </summary>
internal enum TiffValueType
{
  lastNames = 2,
  childUrl,
  queryToken,
  lineSet
}
