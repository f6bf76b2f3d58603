/*
 * Answers feature checks by forwarding to PermissionManager: CanUse for Feature values,
 * AppFeatureCanIUse for AppFeatures values.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Mobile.Common.Enums;

namespace Mobile.Core.Adapters;

public class PermissionAdapter : IPermissionAdapter
{
    /// <summary>
    /// Looked up from the service locator on each use, not captured at construction.
    /// </summary>
    private PermissionManager _permissionManager => Client.Core.Helpers.Services.Get<PermissionManager>();

    public bool FeatureEnabled(Feature feature)
    {
        return _permissionManager.CanUse(feature);
    }

    public bool FeatureEnabled(AppFeatures feature)
    {
        return _permissionManager.AppFeatureCanIUse(feature);
    }
}
