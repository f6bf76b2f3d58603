/*
 * Signing choices, drawing or typing; Draw is zero, so it is the default.
 */
namespace Client.Core.ViewModels.Helpers
{
    public enum SigningMethod
    {
        Draw,
        Type
    }
}
