/*
 * Declares feature checks with two overloads, one for Feature and one for AppFeatures.
 */
using Mobile.Common.Enums;

namespace Mobile.Core.Adapters;

public interface IPermissionAdapter
{
    bool FeatureEnabled(Feature feature);
    bool FeatureEnabled(AppFeatures feature);
}
