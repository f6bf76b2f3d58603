namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Values run 0 to 6, then 8; 7 is unassigned.
/// </summary>
internal enum TiffPhotometricCode
{
  lastNames,
  childUrl,
  queryToken,
  lineSet,
  reasonDisposed,
  variableInitialized,
  pathEnabled,
  lockID = 8
}
