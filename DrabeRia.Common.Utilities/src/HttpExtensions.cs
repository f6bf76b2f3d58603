/*
 * Extension methods on HttpClient that send GET, POST, PUT, PATCH and DELETE requests and return
 * the response body, either as a string or as a deserialized object. The verb overloads only
 * choose a method and forward to Send. Object payloads first pass through JsonContent, which
 * serializes them with JsonExtensions.ToJson. Send calls SendAndGetResponse, which builds the
 * request and turns an HttpRequestException into a synthetic 503 response. Send then turns a 503
 * or any other failure status into an HttpException, and the typed variants deserialize the
 * returned body with Newtonsoft defaults.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DrabeRia.Common.Utilities
{
    public static class HttpExtensions
    {
        #region Get

        /// <summary>
        /// Plain GET with no body and no extra headers. The result is the raw response body, or an
        /// empty string when the response has no content object.
        /// </summary>
        public static async Task<string> Get(this HttpClient httpClient,
            string url,
            CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Get, url, null, null, cancellationToken);

        public static async Task<string> Get(this HttpClient httpClient,
            string url,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Get, url, null, headers, cancellationToken);

        /// <summary>
        /// T is read with JsonConvert.DeserializeObject using default settings, not JsonOptions.
        /// Newtonsoft matches names case-insensitively by default, so camelCase bodies still bind
        /// to PascalCase properties.
        /// </summary>
        public static async Task<T> Get<T>(this HttpClient httpClient,
            string url,
            CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, HttpMethod.Get, url, null, null, cancellationToken);

        public static async Task<T> Get<T>(this HttpClient httpClient,
            string url,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, HttpMethod.Get, url, null, headers, cancellationToken);

        #endregion

        #region Post

        /// <summary>
        /// JsonContent serializes the object. With jsonOptions left null, ToJson uses camelCase and
        /// drops nulls and defaults, so new { Name = "x", Count = 0 } is sent as {"name":"x"}. The
        /// resulting StringContent then selects the HttpContent overload with null headers.
        /// </summary>
        public static async Task<T> Post<T>(this HttpClient httpClient,
            string url, object payload,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            where T : class
            => await Post<T>(httpClient, url, JsonContent(payload, jsonOptions), null, cancellationToken);

        public static async Task<T> Post<T>(this HttpClient httpClient,
            string url,
            object payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            where T : class
            => await Post<T>(httpClient, url, JsonContent(payload, jsonOptions), headers, cancellationToken);
        
        /// <summary>
        /// Takes prepared content as it is, so no JsonOptions apply here. Use this overload for
        /// bodies that are not JSON.
        /// </summary>
        public static async Task<T> Post<T>(this HttpClient httpClient,
            string url, HttpContent payload,
            CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, HttpMethod.Post, url, payload, null, cancellationToken);
        
        public static async Task<T> Post<T>(this HttpClient httpClient,
            string url, 
            HttpContent payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, HttpMethod.Post, url, payload, headers, cancellationToken);

        /// <summary>
        /// Follows the same path as Post&lt;T&gt;, but returns the body text without deserializing
        /// it.
        /// </summary>
        public static async Task<string> Post(this HttpClient httpClient,
            string url, object payload,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            => await Post(httpClient, url, JsonContent(payload, jsonOptions), null, cancellationToken);

        public static async Task<string> Post(this HttpClient httpClient,
            string url,
            object payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            => await Post(httpClient, url, JsonContent(payload, jsonOptions), headers, cancellationToken);
        
        public static async Task<string> Post(this HttpClient httpClient,
            string url, HttpContent payload,
            CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Post, url, payload, null, cancellationToken);
        
        public static async Task<string> Post(this HttpClient httpClient,
            string url, 
            HttpContent payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Post, url, payload, headers, cancellationToken);

        #endregion

        #region Put

        /// <summary>
        /// The Put overloads mirror the Post overloads exactly and differ only in using
        /// HttpMethod.Put.
        /// </summary>
        public static async Task<T> Put<T>(this HttpClient httpClient,
            string url,
            object payload,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            where T : class
            => await Put<T>(httpClient, url, JsonContent(payload, jsonOptions), null, cancellationToken);

        public static async Task<T> Put<T>(this HttpClient httpClient,
            string url,
            object payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            where T : class
            => await Put<T>(httpClient, url, JsonContent(payload, jsonOptions), headers, cancellationToken);
        
        public static async Task<T> Put<T>(this HttpClient httpClient,
            string url,
            HttpContent payload,
            CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, HttpMethod.Put, url, payload, null, cancellationToken);
        
        public static async Task<T> Put<T>(this HttpClient httpClient,
            string url,
            HttpContent payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, HttpMethod.Put, url, payload, headers, cancellationToken);

        public static async Task<string> Put(this HttpClient httpClient,
            string url,
            object payload,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            => await Put(httpClient, url, JsonContent(payload, jsonOptions), null, cancellationToken);

        public static async Task<string> Put(this HttpClient httpClient,
            string url,
            object payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            => await Put(httpClient, url, JsonContent(payload, jsonOptions), headers, cancellationToken);
        
        public static async Task<string> Put(this HttpClient httpClient,
            string url,
            HttpContent payload,
            CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Put, url, payload, null, cancellationToken);
        
        public static async Task<string> Put(this HttpClient httpClient,
            string url,
            HttpContent payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Put, url, payload, headers, cancellationToken);
        #endregion

        #region Patch

        /// <summary>
        /// The Patch overloads mirror the Post overloads, with the method built as new
        /// HttpMethod("PATCH") on every call.
        /// </summary>
        public static async Task<T> Patch<T>(this HttpClient httpClient, string url, object payload, CancellationToken cancellationToken = default(CancellationToken), JsonOptions jsonOptions = null)
            where T : class
            => await Patch<T>(httpClient, url, JsonContent(payload, jsonOptions), null, cancellationToken);
        
        public static async Task<T> Patch<T>(this HttpClient httpClient, string url, object payload, IDictionary<string, string> headers, CancellationToken cancellationToken = default(CancellationToken), JsonOptions jsonOptions = null)
            where T : class
            => await Patch<T>(httpClient, url, JsonContent(payload, jsonOptions), headers, cancellationToken);

        public static async Task<T> Patch<T>(this HttpClient httpClient, string url, HttpContent payload, CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, new HttpMethod("PATCH"), url, payload, null, cancellationToken);
        
        public static async Task<T> Patch<T>(this HttpClient httpClient, string url, HttpContent payload, IDictionary<string, string> headers, CancellationToken cancellationToken = default(CancellationToken))
            where T : class
            => await Send<T>(httpClient, new HttpMethod("PATCH"), url, payload, headers, cancellationToken);

        public static async Task<string> Patch(this HttpClient httpClient, string url, object payload, CancellationToken cancellationToken = default(CancellationToken), JsonOptions jsonOptions = null)
            => await Patch(httpClient, url, JsonContent(payload, jsonOptions), null, cancellationToken);
        
        public static async Task<string> Patch(this HttpClient httpClient, string url, object payload, IDictionary<string, string> headers, CancellationToken cancellationToken = default(CancellationToken), JsonOptions jsonOptions = null)
            => await Patch(httpClient, url, JsonContent(payload, jsonOptions), headers, cancellationToken);

        public static async Task<string> Patch(this HttpClient httpClient, string url, HttpContent payload, CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, new HttpMethod("PATCH"), url, payload, null, cancellationToken);
        
        public static async Task<string> Patch(this HttpClient httpClient, string url, HttpContent payload, IDictionary<string, string> headers, CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, new HttpMethod("PATCH"), url, payload, headers, cancellationToken);

        #endregion

        #region Delete

        /// <summary>
        /// Delete sends no body; only the url and the optional headers vary.
        /// </summary>
        public static async Task<string> Delete(this HttpClient httpClient, string url, CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Delete, url, null, null, cancellationToken);
        
        public static async Task<string> Delete(this HttpClient httpClient, string url, IDictionary<string, string> headers, CancellationToken cancellationToken = default(CancellationToken))
            => await Send(httpClient, HttpMethod.Delete, url, null, headers, cancellationToken);

        #endregion

        /// <summary>
        /// Entry point for any verb with an object payload. A null payload produces a request with
        /// no content.
        /// </summary>
        public static async Task<T> Send<T>(this HttpClient httpClient,
            HttpMethod method, string url, object payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            => await Send<T>(httpClient, method, url, JsonContent(payload, jsonOptions), headers, cancellationToken);

        /// <summary>
        /// If the inner Send throws HttpException, nothing is deserialized.
        /// </summary>
        public static async Task<T> Send<T>(this HttpClient httpClient,
            HttpMethod method, string url, HttpContent payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
            => JsonConvert.DeserializeObject<T>(await Send(httpClient, method, url, payload, headers, cancellationToken));

        public static async Task<string> Send(this HttpClient httpClient,
            HttpMethod method, string url, object payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            => await Send(httpClient, method, url, JsonContent(payload, jsonOptions), headers, cancellationToken);

        /// <summary>
        /// Every overload that returns a body ends here. The 503 test comes first, so both a real
        /// 503 and the one SendAndGetResponse fabricates after a connection failure raise an
        /// HttpException with no Url or body. Other failure codes carry both.
        /// </summary>
        public static async Task<string> Send(this HttpClient httpClient,
            HttpMethod method, string url, HttpContent payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await httpClient.SendAndGetResponse(method, url, payload, headers, cancellationToken);

            // A connection failure arrives here as a 503 and is thrown with the message "Http
            // status: ServiceUnavailable".
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable);
            }
            else if (!response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content?.ReadAsStringAsync();
                // Url is built as text: the client's BaseAddress followed directly by url, with
                // nothing inserted between them. A null BaseAddress leaves just url, and the null
                // message becomes "Http status: <code>".
                throw new HttpException($"{httpClient.BaseAddress}{url}", response.StatusCode, null, responseContent);
            }

            // A success response with no content object returns an empty string rather than null.
            var returnValue = string.Empty;
            if (response.Content != null)
            {
                returnValue = await response.Content?.ReadAsStringAsync();
            }

            return returnValue;
        }

        /// <summary>
        /// Object-payload variant. The payload goes through JsonContent first, so an HttpContent
        /// passed as object is rejected there.
        /// </summary>
        public static async Task<HttpResponseMessage> SendAndGetResponse(this HttpClient httpClient,
            HttpMethod method, string url, object payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken),
            JsonOptions jsonOptions = null)
            => await SendAndGetResponse(httpClient, method, url, JsonContent(payload, jsonOptions), headers, cancellationToken);

        /// <summary>
        /// Returns the response without checking its status, unlike Send. Callers that use this
        /// method directly must inspect StatusCode themselves and may receive the fabricated 503
        /// below.
        /// </summary>
        public static async Task<HttpResponseMessage> SendAndGetResponse(this HttpClient httpClient,
            HttpMethod method, string url, HttpContent payload,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var req = new HttpRequestMessage(method, url);

            // These go on the request headers, not the content headers, so content headers such as
            // Content-Type can't be set this way, because HttpHeaders.Add rejects them. JSON
            // payloads already carry their Content-Type from JsonContent.
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    req.Headers.Add(header.Key, header.Value);
                }
            }

            // A null payload leaves Content unset, as with GET and DELETE.
            if (payload != null)
            {
                req.Content = payload;
            }

            HttpResponseMessage response;
            // Only HttpRequestException is caught. Cancellation through the token and HttpClient
            // timeouts raise exceptions derived from OperationCanceledException, which reach the
            // caller unchanged.
            try
            {
                response = await httpClient.SendAsync(req, cancellationToken);
            }
            catch (HttpRequestException)
            {
                // The failure becomes a 503 with an empty body, so readers of the content still
                // find a body. The original exception is discarded.
                response = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
                response.Content = new StringContent(string.Empty);
            }

            return response;
        }

        /// <summary>
        /// Serializes an object payload for the verb overloads. A null payload stays null, so no
        /// body is sent.
        /// </summary>
        static StringContent JsonContent(object payload, JsonOptions jsonOptions)
        {
            if (payload == null)
            {
                return null;
            }
            // Overload resolution already sends statically typed HttpContent to the HttpContent
            // overloads. This check catches HttpContent whose static type was object, which would
            // otherwise be serialized as JSON.
            if (payload is HttpContent)
            {
                throw new ArgumentException("Developer Error - passing in HttpContent does not support JSON Options.");
            }

            // A null jsonOptions means ToJson's defaults: camelCase names, with nulls and default
            // values omitted.
            var json = JsonExtensions.ToJson(payload, jsonOptions);
            // StringContent sets the Content-Type header to application/json with a utf-8 charset.
            return new StringContent(json, Encoding.UTF8, "application/json");
        }
    }
}
