using System;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Enums;

namespace Client.Core.BusinessLayer;

public static class ClientDefExtensions
{
    /// <summary>
    /// Maps the subscription name to a license. Unlisted names, including null, give Basic.
    /// </summary>
    public static LicenseLevel GetLicense(this ClientDef cd)
    {
        switch (cd.Subscription)
        {
            case "gf-professional":
                return LicenseLevel.Professional;
            
            case "gf-basic":
                // Basic counts as Trial only while the trial end is in the future, compared
                // against local time. Otherwise it is Basic.
                return cd.TrialEndDate > DateTime.Now ? LicenseLevel.Trial : LicenseLevel.Basic;
            
            default:
                return LicenseLevel.Basic;
        }
    }
}
