/*
 * Answers whether a feature is enabled, taking either a Feature or an AppFeatures value.
 */
using Mobile.Common.Enums;

namespace Mobile.Core.Helpers;

public interface IPermissionUtility
{
    bool FeatureEnabled(Feature feature);
    bool FeatureEnabled(AppFeatures feature);
}
