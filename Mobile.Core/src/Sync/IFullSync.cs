/*
 * Runs a full sync, optionally driven by an ExecuteSyncEvent, with a running flag and a reset.
 */
using Mobile.Common.Events;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Sync;

public interface IFullSync
{
    bool IsRunning { get; }
    Task Run(CancellationToken cancellationToken = default);
    Task Run(ExecuteSyncEvent args, CancellationToken cancellationToken = default);
    void Reset();
}
