/*
 * Distinguishes a full signature (0) from initials (1).
 */
namespace DrabeRia.Common.Contracts.Template.Enums
{
    public enum SignatureType
    {
        Signature,
        Initials
    }
}
