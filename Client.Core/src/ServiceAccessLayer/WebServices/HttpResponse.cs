/*
 * Turns an HttpResponseMessage into a result object that keeps the status code, reason phrase and
 * a cancellation flag, plus an optional body read right away. CreateHttpResponse picks the type
 * from ExpectedContentType: a string subtype, a stream subtype, or the base class with no body.
 * The body sits in one protected object set through SetContent, and each subtype casts it to its
 * own type, so a skipped or failed read leaves Content null. Read failures are logged and
 * swallowed, so the caller still gets the status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.Core.ServiceAccessLayer.WebServices
{
    public class HttpResponse
    {
        public HttpStatusCode StatusCode { get; private set; }
        public string ReasonPhrase { get; private set; }
        /// <summary>
        /// Set when the sending side treated the request as cancelled, for example the synthetic
        /// 410 from HttpClientManager.
        /// </summary>
        public bool WasCancelled { get; set; }

        protected object content { get; private set; }

        public bool IsSuccessStatusCode
        {
            // Inclusive 2xx range: 204 gives true, 304 and 404 give false.
            get { return (int)StatusCode >= 200 && (int)StatusCode <= 299; }
        }

        public bool IsBadRequestWithContent
        {
            // True for the whole 4xx range, including the synthetic 408 that HttpClientManager
            // creates for timeouts.
            get { return (int)StatusCode >= 400 && (int)StatusCode <= 499; }
        }

        /// <summary>
        /// Only status and reason phrase are copied; no reference to the message itself is kept.
        /// </summary>
        protected HttpResponse(HttpResponseMessage httpResponseMessage, bool wasCancelled = false)
        {
            StatusCode = httpResponseMessage.StatusCode;
            ReasonPhrase = httpResponseMessage.ReasonPhrase;
            WasCancelled = wasCancelled;
        }

        protected void SetContent(object content)
        {
            this.content = content;
        }

        /// <summary>
        /// Returns the same instance on success, so it can be chained; any non-2xx status throws
        /// HttpRequestException.
        /// </summary>
        public HttpResponse EnsureSuccessStatusCode()
        {
            if (IsSuccessStatusCode)
            {
                return this;
            }

            throw new HttpRequestException($"HttpResponseWithContent not successful.  Status={StatusCode}");
        }

        public static async Task<HttpResponse> CreateHttpResponse(ExpectedContentType expectedContentType, bool wasCancelled, HttpResponseMessage httpResponseMessage)
        {
            if (expectedContentType == ExpectedContentType.String)
            {
                var response = new HttpResponseWithStringContent(httpResponseMessage, wasCancelled);
                try
                {
                    await response.ReadContent(httpResponseMessage.Content);
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown, so the response is returned with
                    // its status and a null Content.
                    Logger.LogException($"Unable to read string content from response with `readStringContent` set.  Response={httpResponseMessage}",e);
                }

                return response;
            }
            else if (expectedContentType == ExpectedContentType.Stream)
            {
                var response = new HttpResponseWithStreamContent(httpResponseMessage, wasCancelled);
                try
                {
                    await response.ReadContent(httpResponseMessage.Content);
                }
                catch (Exception e)
                {
                    Logger.LogException($"Unable to read Stream content from response with `readStreamContent` set.  Response={httpResponseMessage}", e);
                }

                return response;
            }
            else
            {
                // Any expected type other than String or Stream gives a status-only response, and
                // the body is never read.
                return new HttpResponse(httpResponseMessage, wasCancelled);
            }
        }
    }

    public class HttpResponseWithStreamContent : HttpResponse, IDisposable
    {
        /// <summary>
        /// Null when the body was absent, the status was not 2xx, the read failed, or the response
        /// was disposed.
        /// </summary>
        public virtual System.IO.MemoryStream Content => content as System.IO.MemoryStream;

        protected internal HttpResponseWithStreamContent(HttpResponseMessage httpResponseMessage, bool wasCancelled) 
            : base(httpResponseMessage, wasCancelled)
        {
        }

        public async Task ReadContent(HttpContent httpContent)
        {
            if (httpContent == null)
            {
                return;
            }

            // Only 2xx bodies are copied, so a 404 leaves Content null.
            if (IsSuccessStatusCode)
            {
                // Do not dispose this stream.  It's attached to httpContent and will cause errors if disposed.
                var netStream = await httpContent.ReadAsStreamAsync();

                // The body is copied into memory so it stays readable after the network stream is
                // no longer needed.
                var memoryStream = new System.IO.MemoryStream();

                // After this copy the source is already at its end, so the buffer's position is
                // moved back to the start for readers of Content.
                await netStream?.CopyToAsync(memoryStream);
                // The copy leaves the buffer positioned at its end, so it is rewound for readers
                // of Content.
                memoryStream.Position = 0;
                SetContent(memoryStream);
            }
        }

        /// <summary>
        /// Releases the buffer and clears the content, so Content returns null afterwards.
        /// </summary>
        public void Dispose()
        {
            Content?.Dispose();
            SetContent(null);
        }
    }

    public class HttpResponseWithStringContent : HttpResponse
    {
        public virtual string Content => content as string;

        protected internal HttpResponseWithStringContent(HttpResponseMessage httpResponseMessage, bool wasCancelled) 
            : base(httpResponseMessage, wasCancelled)
        {
        }

        public async Task ReadContent(HttpContent httpContent)
        {
            if (httpContent == null)
            {
                return;
            }

            // 4xx bodies are read too, so error text from a 400 can reach callers and
            // GenerateHttpClientErrorDetails; 3xx and 5xx leave Content null.
            if (IsSuccessStatusCode || IsBadRequestWithContent)
            {
                SetContent(await httpContent.ReadAsStringAsync());
            }
        }

    }
}
