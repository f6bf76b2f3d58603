/*
 * Wraps a single System.Net.Http.HttpClient behind virtual members, which lets a subclass stand in
 * for the real network call. Properties and SendAsync forward to the inner client. After Dispose
 * clears that client, MaxResponseContentBufferSize reads 0 and ignores writes, and
 * DefaultRequestHeaders returns null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Core.ServiceAccessLayer.WebServices
{
    public class HttpClientWrapper : IDisposable
    {
        private System.Net.Http.HttpClient httpClient;

        public virtual long MaxResponseContentBufferSize
        {
            get => httpClient?.MaxResponseContentBufferSize ?? 0;
            set
            {
                if (httpClient == null)
                {
                    return;
                }

                httpClient.MaxResponseContentBufferSize = value;
            }
        }

        public virtual HttpRequestHeaders DefaultRequestHeaders
        {
            get { return httpClient?.DefaultRequestHeaders ?? null; }
        }

        /// <summary>
        /// With a handler the client sends through it; with null, HttpClient creates its own
        /// default handler.
        /// </summary>
        public HttpClientWrapper(HttpClientHandler handler = null)
        {
            if (handler != null)
            {
                httpClient = new System.Net.Http.HttpClient(handler);
            }
            else
            {
                httpClient = new System.Net.Http.HttpClient();
            }
        }

        public virtual async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            HttpCompletionOption completionOption, CancellationToken cancellationToken)
        {
            return await httpClient?.SendAsync(request, completionOption, cancellationToken);
        }

        public void Dispose()
        {
            httpClient?.Dispose();
            httpClient = null;
        }
    }
}
