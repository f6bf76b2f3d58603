namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Numbering starts at 2, so default(CommandType) matches no member.
/// </summary>
internal enum CommandType
{
  lastNames = 2,
  childUrl,
  queryToken,
  lineSet
}
