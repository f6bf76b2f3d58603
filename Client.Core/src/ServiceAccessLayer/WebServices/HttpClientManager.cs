/*
 * Sends HTTP requests through one HttpClientWrapper shared by every instance in the process, and
 * turns cancellations and timeouts into synthetic responses instead of exceptions. The constructor
 * counts live instances under a static lock and creates the shared client on first use. Dispose
 * decrements that count and disposes the client only when it reaches zero. Each send registers its
 * own CancellationTokenSource in this instance's list until it finishes, so CancelAllRequests
 * reaches only this instance's in-flight requests. The three public send methods all route through
 * SendRequestAndCheckForContent, which checks connectivity, sends, maps cancellation to 410 Gone
 * or 408 RequestTimeout, and lets HttpResponse.CreateHttpResponse build the matching result type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;

namespace Client.Core.ServiceAccessLayer.WebServices
{
    /// <summary>
    /// Class HttpClientManager provides a thin wrapper around System.Net.HttpClient that caches an HttpClient object and keeps it available.
    /// All requests sent through an instance can be aborted with CancelAllRequests.
    /// </summary>
    public class HttpClientManager : IDisposable
    {
        /// <summary>
        /// One source per request of this instance that is still in flight; every read and write
        /// happens under lock(this).
        /// </summary>
        List<CancellationTokenSource> transactionTokens;
        /// <summary>
        /// Shared by all instances: it is created by the first constructor and disposed by the
        /// Dispose that brings liveInstances to zero, both under httpClientLock.
        /// </summary>
        private static HttpClientWrapper httpClient;
        private static readonly object httpClientLock = new object();
        /// <summary>
        /// Number of constructed, not yet disposed instances, used as a reference count for the
        /// shared client.
        /// </summary>
        private static int liveInstances;
        /// <summary>
        /// Makes Dispose idempotent, so a second call cannot decrement liveInstances again and
        /// dispose a client other instances still use.
        /// </summary>
        private bool disposed;

        public virtual string AppVersion
        {
            get
            {
                // Falls back to a fixed version string when no DeviceManager is registered.
                return !Services.IsSet<DeviceManager>() ? "1.0.0.0" : Services.Get<DeviceManager>().GetAppVersion();
            }
        }
        public HttpClientManager()
        {
            transactionTokens = new List<CancellationTokenSource>();

            // The lock makes concurrent constructors create only one shared client.
            lock (httpClientLock) {
                liveInstances++;
                if (httpClient == null) {
                    httpClient = CreateHttpClient();
                }
            }
        }

        /// <summary>
        /// Called only while no shared client exists, so the headers and handler chosen here apply
        /// to every later request from every instance, and AppVersion is read once, at creation
        /// time.
        /// </summary>
        protected virtual HttpClientWrapper CreateHttpClient()
        {
            // Uses the DeviceManager's platform handler when one is registered, otherwise null,
            // which gives the wrapper a default HttpClient.
            return new HttpClientWrapper(Services.IsSet<DeviceManager>() ? Services.Get<DeviceManager>().GetHttpClientHandlerForPlatform : null)
            {
                MaxResponseContentBufferSize = int.MaxValue,
                DefaultRequestHeaders =
                                {
                                    { "X-ClientVersion", AppVersion},
                                    { "Cache-Control", "no-cache" }
                                }
            };
        }

        /// <summary>
        /// No body is read, so the result carries only status, reason phrase and the cancellation
        /// flag.
        /// </summary>
        public virtual async Task<HttpResponse> SendRequest(HttpRequestMessage request,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        {
            return await SendRequestAndCheckForContent(request, completionOption, ExpectedContentType.None);
        }

        public virtual async Task<HttpResponseWithStringContent> SendRequestExpectingStringContent(HttpRequestMessage request,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        {
            var response =
                await SendRequestAndCheckForContent(request, completionOption, ExpectedContentType.String) as
                    HttpResponseWithStringContent;
            // The factory builds the string subtype for ExpectedContentType.String, so null would
            // mean a different type came back; an exception is thrown rather than returning null.
            if (response == null)
                throw new Exception(
                    "SendRequestExpectingStringContent did not receive a HttpResponseWithStringContent when `readStringContent` was specified.");
            return response;
        }

        public virtual async Task<HttpResponseWithStreamContent> SendRequestExpectingStreamContent(HttpRequestMessage request,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        {
            // The returned response holds a MemoryStream and is IDisposable, so the caller
            // disposes it when done.
            var response =
                await SendRequestAndCheckForContent(request, completionOption, ExpectedContentType.Stream) as
                    HttpResponseWithStreamContent;
            if (response == null)
                throw new Exception(
                    "SendRequestExpectingStringContent did not receive a HttpResponseWithStreamContent when `readStreamContent` was specified.");
            return response;
        }

        private async Task<HttpResponse> SendRequestAndCheckForContent(HttpRequestMessage request,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            ExpectedContentType expectedResponseContent = ExpectedContentType.None)
        {
            // A fresh source per request lets CancelAllRequests cancel this send without affecting
            // requests on other instances.
            var source = new CancellationTokenSource();
            try
            {
                // Registered before the connectivity check and the send, so a cancel issued while
                // the send is pending reaches it.
                AddToken(source);

                HttpResponseMessage response = null;
                var wasCancelled = false;

                try
                {
                    if (!Services.Get<ConnectionManagerBase>().HasConnection())
                    {
                        // This is caught just below, but because it is not a cancellation it is
                        // rethrown, so callers see a WebException when offline.
                        throw new WebException("No Connection", WebExceptionStatus.ConnectFailure);
                    }

                    response = await httpClient.SendAsync(request, completionOption, source.Token);
                }
                catch (Exception e)
                {
                    // TaskCanceledException is checked first, either directly or as the inner
                    // exception of an AggregateException; any other OperationCanceledException is
                    // caught by the fallback.
                    TaskCanceledException taskCanceledException = null;
                    OperationCanceledException operationCanceledException = null;
                    if (e is TaskCanceledException)
                    {
                        taskCanceledException = e as TaskCanceledException;
                    }
                    else if (e is AggregateException && e.InnerException is TaskCanceledException)
                    {
                        taskCanceledException = e.InnerException as TaskCanceledException;
                    }
                    else
                    {
                        operationCanceledException = e as OperationCanceledException;
                    }

                    // Every other failure is rethrown with its original stack through throw;.
                    if (taskCanceledException == null && operationCanceledException == null) throw;

                    // For example, CancelAllRequests cancels source, so the send ends with 410
                    // Gone and wasCancelled true. A TaskCanceledException whose token is not
                    // cancelled, with this source also not cancelled, becomes 408.
                    if (operationCanceledException != null ||
                            ((taskCanceledException != null && taskCanceledException.CancellationToken.IsCancellationRequested) || 
                                source.Token.IsCancellationRequested))
                    {
                        response = new HttpResponseMessage(HttpStatusCode.Gone);
                        wasCancelled = true;
                    }
                    else
                    {
                        response = new HttpResponseMessage(HttpStatusCode.RequestTimeout);
                    }
                }

                await LogRequestResponse(request, response);

                // The body is read here according to the expected content type, for real and
                // synthetic responses alike.
                var result = await HttpResponse.CreateHttpResponse(expectedResponseContent, wasCancelled, response);

                response = null;

                return result;
            }
            finally
            {
                // Runs on success and when an exception propagates, so the list never keeps
                // finished requests.
                RemoveToken(source);
            }
        }

        public void CancelAllRequests()
        {
            List<CancellationTokenSource> cancellationTokenSources;
            // A snapshot is taken under the lock and cancelled outside it, so a request removing
            // its token while the loop runs cannot change the list being enumerated.
            lock (this) {
                cancellationTokenSources = transactionTokens.ToList();
            }

            foreach (var cancellationTokenSource in cancellationTokenSources)
            {
                cancellationTokenSource?.Cancel();
            }
        }

        private void AddToken(CancellationTokenSource cancellationTokenSource)
        {
            lock (this)
            {
                transactionTokens.Add(cancellationTokenSource);
            }
        }

        private void RemoveToken(CancellationTokenSource cancellationTokenSource)
        {
            lock (this)
            {
                transactionTokens.Remove(cancellationTokenSource);
            }
        }

        /// <summary>
        /// For a 404 with string content this yields "HttpClient reponse: status=NotFound:(404)
        /// content As String=" followed by the body; a null response returns a fixed message early.
        /// </summary>
        public static string GenerateHttpClientErrorDetails(HttpResponse response)
        {
            var detailsString = "";
            try
            {
                if (response == null)
                {
                    return "HttpClient returned null response";
                }

                detailsString = $"HttpClient reponse: status={response.StatusCode}:({(int)(response.StatusCode)})";
            }
            catch (Exception e)
            {
                detailsString = "GenerateHttpClientErrorDetails encountered an exception while assembling error details: " + JargonManager.ExceptionToString(e);
            }

            try
            {
                if (response is HttpResponseWithStringContent)
                {
                    detailsString += " content As String=" + (response as HttpResponseWithStringContent)?.Content;
                }
                else if (response is HttpResponseWithStreamContent)
                {
                    // For a stream this appends the MemoryStream's ToString, which is its type
                    // name, not its bytes.
                    detailsString +=  " content As Stream =" + (response as HttpResponseWithStreamContent)?.Content?.ToString();
                }
            }
            catch (Exception e)
            {
                // An exception here replaces the whole string, including the status part built
                // above.
                detailsString = "GenerateHttpClientErrorDetails encountered an exception while assembling error details: " + JargonManager.ExceptionToString(e);
            }

            return detailsString;
        }

        private static async Task LogRequestResponse(HttpRequestMessage request, HttpResponseMessage response)
        {
        }

        public void Dispose()
        {
            // In-flight requests are cancelled before the shared client is disposed. That client
            // is static, so it is only disposed once the last live instance is disposed.
            CancelAllRequests();

            lock (httpClientLock) {
                // Checked inside the lock, so two racing Dispose calls on one instance decrement
                // the count only once.
                if (disposed) return;
                disposed = true;
                // With two instances, the first Dispose takes the count from 2 to 1 and returns;
                // the second goes from 1 to 0, disposes the client and clears it so the next
                // constructor builds a new one.
                if (--liveInstances > 0) return;
                httpClient?.Dispose();
                httpClient = null;
            }
        }
    }
}
