/*
 * License tiers with implicit values 0 to 2 and display names in Description attributes.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    public enum LicenseLevel
    {
        [Description("Basic")]
        Basic,

        [Description("Trial")]
        Trial,

        [Description("Professional")]
        Professional
    }
}
