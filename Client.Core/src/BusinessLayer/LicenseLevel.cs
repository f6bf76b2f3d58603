/*
 * Ranks license tiers with fixed integer values, Basic lowest at zero.
 */
namespace Client.Core.BusinessLayer
{
    public enum LicenseLevel
    {
        Basic = 0,

        Trial = 1,

        Professional = 2
    }
}
