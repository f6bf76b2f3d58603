namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// The values run from 0 to 23 with no gaps, so each member can serve as an index into a 24-entry
/// table.
/// </summary>
internal enum PdfObjectTokenType
{
lastVariable = 0,
valuesPosition = 1,
variableCache = 2,
variableLength = 3,
userDataID = 4,
categoryDisposed = 5,
parentColor = 6,
nodePosition = 7,
sessionCollection = 8,
activeOptions = 9,
timerAvailable = 10,
activeTimer = 11,
uriMap = 12,
firstCategory = 13,
fontHeader = 14,
filterInitialized = 15,
currentId = 16,
rootQuery = 17,
messageAvailable = 18,
previousMessage = 19,
rootData = 20,
activeColor = 21,
nextFilter = 22,
logHeader = 23,
}
}
