/*
 * Polls a condition every 10 ms and runs the action once it holds, giving up silently after 100
 * waits, about one second.
 */
using System;
using System.Threading.Tasks;

namespace Client.Core.Helpers
{
    public static class WaitHelper
    {
        public static async Task TryWhen(Func<bool> whenFunc, Action func, int? previousRetryCount = null)
        {
            if (whenFunc())
            {
                func();
            }
            else
            {
                // The first failure counts as 0, so up to 101 checks run: 0 through 99 retry and
                // 100 stops.
                var retryCount = previousRetryCount.HasValue ? previousRetryCount.Value + 1 : 0;
                if (retryCount < 100)
                {
                    await Task.Delay(10);
                    await TryWhen(whenFunc, func, retryCount);
                }
            }
        }
    }
}
