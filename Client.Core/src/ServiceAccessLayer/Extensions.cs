/*
 * Turns the begin/end pairs of a WebRequest into tasks that the calling thread blocks on for up to
 * timeout milliseconds, 30 seconds by default. On timeout the request is aborted and an exception
 * is thrown. A completed task is returned, so awaiting it yields the stream or response at once; a
 * faulted operation already throws an AggregateException from Wait.
 */
using System.Net;
using System.Threading.Tasks;

namespace Client.Core.ServiceAccessLayer
{
    public static class Extensions
    {
        public static Task<System.IO.Stream> GetRequestStreamAsyncWorking(this WebRequest wr, int timeout = 30000)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            var result = Task<System.IO.Stream>.Factory.FromAsync(wr.BeginGetRequestStream, wr.EndGetRequestStream, null);
#pragma warning restore CA1416 // Validate platform compatibility

            // wait for the timeout
            result.Wait(timeout);

            if (!result.IsCompleted)
            {
                wr.Abort();
                // Raised as a plain Exception, whereas the response wait below raises
                // TimeoutException.
                throw new System.Exception("Unable to generate request");
            }

            return result;
        }

        public static Task<WebResponse> GetResponseAsyncWorking(this WebRequest wr, int timeout = 30000)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            var result = Task<WebResponse>.Factory.FromAsync(wr.BeginGetResponse, wr.EndGetResponse, null);
#pragma warning restore CA1416 // Validate platform compatibility

            // wait for the timeout
            result.Wait(timeout);

            if (!result.IsCompleted)
            {
                wr.Abort();
                throw new System.TimeoutException("The request timed out");
            }

            return result;
        }
    }
}
