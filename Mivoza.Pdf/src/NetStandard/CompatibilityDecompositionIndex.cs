namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The characters that have a compatibility decomposition, as pairs (character, index of its
	/// decomposition in CompatibilityDecompositions.lastVariable) sorted by character; UnicodeNormalizer searches it
	/// binarily.
	/// </summary>
	internal static class CompatibilityDecompositionIndex
	{
		internal static readonly int[] entries = Build();

		private static int[] Build()
		{
			char[] characters = CompatibilityDecompositions.characters;
			int[] pairs = new int[characters.Length * 2];
			for (int i = 0; i < characters.Length; i++)
			{
				pairs[i * 2] = characters[i];
				pairs[i * 2 + 1] = i;
			}
			return pairs;
		}
	}
}
