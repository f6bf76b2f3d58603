/*
 * Answers whether a feature is enabled by passing either feature type straight to the permission
 * adapter, with no logic of its own.
 */
using Mobile.Common.Enums;
using Mobile.Core.Adapters;

namespace Mobile.Core.Helpers;

public class PermissionUtility(IPermissionAdapter adapter) : IPermissionUtility
{
    private readonly IPermissionAdapter _adapter = adapter;

    public bool FeatureEnabled(Feature feature)
    {
        return _adapter.FeatureEnabled(feature);
    }

    public bool FeatureEnabled(AppFeatures feature)
    {
        return _adapter.FeatureEnabled(feature);
    }
}
