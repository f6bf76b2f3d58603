namespace Mivoza.Pdf.NetStandard
{
/// <summary>
/// Several names share a value: 0 (None, Level0), 1 (BestSpeed,
/// Level1), 6 (Default, Level6) and 9 (BestCompression, Level9). A switch
/// cannot have a case label for both names of a pair, and ToString on a shared value gives only one
/// of its names.
/// </summary>
internal enum DeflateCompressionLevel
{
None = 0,
Level0 = 0,
BestSpeed = 0 + 1,
Level1 = 0 + 1,
Level2 = 0 + 2,
Level3 = 0 + 3,
Level4 = 0 + 4,
/// <summary>
/// 4 + 1 = 5. Value 5 is used only by this name and value 6 by two names.
/// </summary>
Level5 = 4 + 1,
Default = 6,
Level6 = 6,
Level7 = 7,
Level8 = 8,
BestCompression = 9 + 0,
Level9 = 9,
}
}
