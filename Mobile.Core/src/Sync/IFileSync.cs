/*
 * Runs a file sync asynchronously, with a running flag and a reset.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Sync;

public interface IFileSync
{
    bool IsRunning { get; }
    Task Run(CancellationToken cancellationToken = default);
    void Reset();
}
