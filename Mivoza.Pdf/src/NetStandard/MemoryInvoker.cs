namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// The values start at 2, so default(MemoryInvoker), which is 0, matches no member.
/// </summary>
internal enum MemoryInvoker
{
lastVariable = 2,
valuesPosition = 3,
variableCache = 4,
variableLength = 5,
}
}
