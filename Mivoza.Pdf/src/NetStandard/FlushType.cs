namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// The values run from 0 to 4 with no gaps, and the default is None.
/// </summary>
internal enum FlushType
{
None = 0,
Partial = 1,
Sync = 2,
Full = 3,
Finish = 4,
}
}
