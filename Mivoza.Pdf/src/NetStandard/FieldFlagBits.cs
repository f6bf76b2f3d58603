namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// Bits 3 to 11 are unused. firstCategory (0x20 &lt;&lt; 20) equals 1 &lt;&lt; 25, the same value
/// as parentColor, so a flag test for either name matches both.
/// </summary>
[System.Flags]
internal enum FieldFlagBits
{
lastVariable = 1,
valuesPosition = 1 << 1,
variableCache = 4,
/// <summary>
/// 1 &lt;&lt; 8 &lt;&lt; 6 = 1 &lt;&lt; 14 = 16384.
/// </summary>
variableLength = 1 << 8 << 6,
userDataID = 1 << 15,
categoryDisposed = 1 << 16,
parentColor = 1 << 25,
nodePosition = 1 << 8 << 4,
sessionCollection = 1 << 13,
/// <summary>
/// 1 &lt;&lt; 8 &lt;&lt; 4 &lt;&lt; 8 = 1 &lt;&lt; 20.
/// </summary>
activeOptions = 1 << 8 << 4 << 8,
timerAvailable = 1 << 22,
activeTimer = 1 << 23,
uriMap = 1 << 24,
firstCategory = 0x20 << 20,
fontHeader = 1 << 8 << 9,
filterInitialized = 1 << 8 << 8 << 2,
currentId = 1 << 19,
/// <summary>
/// 2097152 = 1 &lt;&lt; 21, which fills the bit between activeOptions and timerAvailable.
/// </summary>
rootQuery = 2097152,
messageAvailable = 1 << 26,
}
}
