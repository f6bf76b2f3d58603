namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Values are explicit where gaps exist: 7 to 11, 13 to 15, 18, 20 and 21 are unused.
/// </summary>
internal enum DerElementTag
{
  lastNames,
  childUrl,
  queryToken,
  lineSet,
  reasonDisposed,
  variableInitialized,
  pathEnabled,
  /// <summary>
  /// Jumps from 6 to 12, so later members do not follow array order.
  /// </summary>
  lockID = 12,
  fontCache = 16,
  keywordsHandle,
  urlAvailable = 19,
  logList = 22,
  rootCancel,
  captionCount
}
