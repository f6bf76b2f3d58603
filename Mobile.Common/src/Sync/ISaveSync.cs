/*
 * Runs a save sync, plain or driven by an ExecuteSyncEvent, returning a SyncResult; IsRunning
 * reports whether a run is under way.
 */
using Mobile.Common.Events;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Common.Sync
{
    public interface ISaveSync
    {
        Task<SyncResult> Run(CancellationToken cancellationToken = default);

        Task<SyncResult> Run(ExecuteSyncEvent args, CancellationToken cancellationToken = default);

        void Reset();

        bool IsRunning { get; }
    }
}
