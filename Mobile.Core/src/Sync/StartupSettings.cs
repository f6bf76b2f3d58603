/*
 * Holds the names of startup flags; each string equals its constant's name.
 */
namespace Mobile.Core.Sync;

public static class StartupSettings
{
    public const string FullSyncCompleted = "FullSyncCompleted";
    public const string RanEnoughToDisplayUi = "RanEnoughToDisplayUi";
    public const string ReloggingIn = "ReloggingIn";
}
