/*
 * Runs an incremental sync over resource changes, passed as null by default, and returns a
 * SyncResult; it also has a running flag and a reset.
 */
using Mobile.Common.Models;
using Mobile.Common.Sync;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Sync;

public interface IIncrementalSync
{
    bool IsRunning { get; }

    Task<SyncResult> Run(IEnumerable<ResourceChangeDto> changes = null, CancellationToken cancellationToken = default);
    void Reset();
}
