using System;

namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Each member is a single bit, so members can be combined with bitwise OR.
/// </summary>
[Flags]
internal enum FormFieldFlags
{
  lastNames = 1,
  childUrl = 2,
  queryToken = 4,
  lineSet = 16384,
  reasonDisposed = 32768,
  variableInitialized = 65536,
  /// <summary>
  /// pathEnabled and captionCount are both 33554432 and so cannot be told apart once combined.
  /// </summary>
  pathEnabled = 33554432,
  lockID = 4096,
  fontCache = 8192,
  keywordsHandle = 1048576,
  urlAvailable = 4194304,
  logList = 8388608,
  rootCancel = 16777216,
  captionCount = 33554432,
  parentVariable = 131072,
  currentOutput = 262144,
  node = 524288,
  currentLine = 2097152,
  syncObjectID = 67108864
}
