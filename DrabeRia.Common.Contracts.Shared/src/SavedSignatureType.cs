/*
 * Separates a saved full signature (0) from saved initials (1).
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public enum SavedSignatureType
    {
        Signature = 0,

        Initials = 1
    }
}
