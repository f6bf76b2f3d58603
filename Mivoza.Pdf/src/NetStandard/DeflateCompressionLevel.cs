namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// Several names share a value: 0 (lastVariable, valuesPosition), 1 (variableCache,
/// variableLength), 6 (sessionCollection, activeOptions) and 9 (uriMap, firstCategory). A switch
/// cannot have a case label for both names of a pair, and ToString on a shared value gives only one
/// of its names.
/// </summary>
internal enum DeflateCompressionLevel
{
lastVariable = 0,
valuesPosition = 0,
variableCache = 0 + 1,
variableLength = 0 + 1,
userDataID = 0 + 2,
categoryDisposed = 0 + 3,
parentColor = 0 + 4,
/// <summary>
/// 4 + 1 = 5. Value 5 is used only by this name and value 6 by two names.
/// </summary>
nodePosition = 4 + 1,
sessionCollection = 6,
activeOptions = 6,
timerAvailable = 7,
activeTimer = 8,
uriMap = 9 + 0,
firstCategory = 9,
}
}
