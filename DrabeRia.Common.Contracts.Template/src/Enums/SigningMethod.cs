/*
 * Says whether signing is drawn, typed as text, or both.
 */
namespace DrabeRia.Common.Contracts.Template.Enums
{
    public enum SigningMethod
    {
        Draw,
        Text,
        Both,
    }
}
