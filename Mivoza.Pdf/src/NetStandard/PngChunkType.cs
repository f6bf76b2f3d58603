namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// PngDecoder compares these same values as literals, so keep both in step.
/// </summary>
internal class PngChunkType
{
	internal const int HeaderChunk = 1229472850;

	internal const int PaletteChunk = 1347179589;

	internal const int DataChunk = 1229209940;

	internal const int EndChunk = 1229278788;

	internal const int TransparencyChunk = 1951551059;
}
