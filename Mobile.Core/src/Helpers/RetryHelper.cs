/*
 * Runs an async operation and retries after failures, waiting a fixed delay between attempts. One
 * overload returns the operation's value and the other is for operations with no result. A
 * StoppingException ends the loop at once and is not logged. Any other exception goes to the
 * optional log callback with its 1-based attempt number before the retry limit is checked.
 */
using Mobile.Core.Exceptions;
using System;
using System.Threading.Tasks;

namespace Mobile.Core.Helpers
{
    public static class RetryHelper
    {
        public static async Task<T> Retry<T>(Func<Task<T>> func, Action<Exception, int>? logAction = null, int retryCount = 3, int waitMilliseconds = 500)
        {
            T result;
            var attempt = 0;

            while (true)
            {
                try
                {
                    result = await func().ConfigureAwait(false);
                    break;
                }
                catch (Exception e)
                {
                    attempt++;

                    if (e is StoppingException)
                    {
                        throw;
                    }

                    logAction?.Invoke(e, attempt);

                    // With the default retryCount of 3, func runs up to 4 times: the fourth
                    // failure makes attempt 4, which exceeds 3, so the original exception is
                    // rethrown.
                    if (attempt > retryCount)
                    {
                        throw;
                    }

                    await Task.Delay(waitMilliseconds).ConfigureAwait(false);
                }
            }

            return result;
        }

        public static async Task Retry(Func<Task> func, Action<Exception, int>? logAction = null, int retryCount = 3, int waitMilliseconds = 500)
        {
            var attempt = 0;

            while (true)
            {
                try
                {
                    await func().ConfigureAwait(false);
                    break;
                }
                catch (Exception e)
                {
                    attempt++;

                    if (e is StoppingException)
                    {
                        throw;
                    }

                    logAction?.Invoke(e, attempt);

                    if (attempt > retryCount)
                    {
                        throw;
                    }

                    await Task.Delay(waitMilliseconds).ConfigureAwait(false);
                }
            }
        }
    }
}
