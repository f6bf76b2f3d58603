namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Provides functionality to compute hash codes based on the Fowler-Noll-Vo hash function.
/// </summary>
internal sealed class FnvHash
{
    /// <summary>
    /// Returns a Fowler-Noll-Vo hash code for the specified string.
    /// </summary>
    /// <returns>A 32-bit unsigned hash code calculated from the input string, or 0 for a null string.</returns>
    internal static uint ComputeHash(string text)
    {
        uint hash = 0;

        if (text != null)
        {
            // 2166136261 and 16777619 are the 32-bit FNV offset basis and prime; each UTF-16 unit
            // is XORed in before the multiply (FNV-1a), and the multiply wraps without an overflow
            // check.
            hash = 2166136261;

            for (int i = 0; i < text.Length; i++)
            {
                hash = ((uint)text[i] ^ hash) * 16777619;
            }
        }
        return hash;
    }
}
