namespace Client.Core.ServiceAccessLayer.Sync;

public enum SyncState
{
	/// <summary>
	/// Every state other than Active means syncing is stopped in some way.
	/// </summary>
	Active, //everything's a go
	BackgroundSyncStopped,
	ForceStop
}
