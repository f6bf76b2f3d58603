namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// The values run from 0 to 4 with no gaps, and the default is lastVariable.
/// </summary>
internal enum FlushType
{
lastVariable = 0,
valuesPosition = 1,
variableCache = 2,
variableLength = 3,
userDataID = 4,
}
}
