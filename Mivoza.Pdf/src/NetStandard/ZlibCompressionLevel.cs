namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Several members share values (0, 1, 5, 6, 9 each appear twice), so converting a number back to a
/// name is ambiguous.
/// </summary>
internal enum ZlibCompressionLevel
{
  lastNames,
  childUrl = 0,
  queryToken,
  lineSet = 1,
  reasonDisposed,
  variableInitialized,
  pathEnabled,
  lockID = 5,
  fontCache,
  keywordsHandle = 6,
  urlAvailable = 7,
  logList,
  rootCancel = 9,
  captionCount = 9
}
