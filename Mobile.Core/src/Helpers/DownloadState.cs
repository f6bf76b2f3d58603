/*
 * Keeps a progress total shared by concurrent download tasks; the lock makes each add-and-report
 * step atomic, and a null count reports without adding.
 */
namespace Mobile.Core.Helpers;

public class DownloadState(int total)
{
    private readonly object _runningTotalLock = new();

    public int Total { get; } = total;
    public int RunningTotal { get; private set; }

    public void UpdateStatus(int? count, Action<int> updateFunc)
    {
        lock (_runningTotalLock)
        {
            if (count.HasValue)
            {
                RunningTotal += count.Value;
            }

            updateFunc(RunningTotal);
        }
    }
}
