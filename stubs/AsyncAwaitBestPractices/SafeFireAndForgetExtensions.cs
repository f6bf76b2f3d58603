// Stand-in for the AsyncAwaitBestPractices package (not served): SafeFireAndForget runs a task
// without awaiting it and hands any exception to the given handler instead of losing it.
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex) when (onException != null)
            {
                onException(ex);
            }
        }

    }
}
