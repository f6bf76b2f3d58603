namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Provides string hashing.
	/// </summary>
	internal sealed class Fnv1aHash
	{
		#region Method declaration block

		/// <summary>
		/// Computes a 32-bit FNV-1a hash of the specified string.
		/// </summary>
		internal static uint Compute(string text)
		{
			// A null string hashes to 0 and never enters the loop.
			uint hash = default;
			if (text != null)
			{
				// An empty string returns this offset basis unchanged.
				hash = (uint)0x811C9DC5;
				for (var i = 0; i < text.Length; i++)
				{
					// Multiplication wraps in unchecked uint arithmetic, so long strings cannot
					// overflow into an exception.
					hash = ((uint)text[i] ^ hash) * 16777619;
				}
			}

			return hash;
		}
		#endregion Method declaration block
	}
}
