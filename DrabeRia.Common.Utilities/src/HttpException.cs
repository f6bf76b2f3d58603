/*
 * An ApplicationException that carries an HTTP status code and, when known, the request URL and
 * response body. Each shorter constructor forwards to the next longer one, and the chain ends at
 * the constructor that also takes url, where all three properties are set.
 */
using System;
using System.Net;

namespace DrabeRia.Common.Utilities
{
    public class HttpException : ApplicationException
    {
        public HttpException(HttpStatusCode statusCode, Exception innerException = null)
            : this(statusCode, message: GetMessage(null, statusCode), innerException: innerException)
        {
        }
        
        public HttpException(HttpStatusCode statusCode, string message, Exception innerException = null)
            : this(statusCode, message: GetMessage(message, statusCode), responseContent: null, innerException: innerException)
        {
        }

        public HttpException(HttpStatusCode statusCode, string message, string responseContent, Exception innerException = null)
            : this(null, statusCode, message: GetMessage(message, statusCode), responseContent: responseContent, innerException: innerException)
        {
        }

        /// <summary>
        /// Url stays null unless this constructor is called directly.
        /// </summary>
        public HttpException(string url, HttpStatusCode statusCode, string message, string responseContent, Exception innerException = null)
            : base(message: GetMessage(message, statusCode), innerException: innerException)
        {
            Url = url;
            StatusCode = statusCode;
            ResponseContent = responseContent;
        }
        
        public string Url { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string ResponseContent { get; set; }

        /// <summary>
        /// Supplies a default when no message is given: new HttpException(HttpStatusCode.NotFound)
        /// gets "Http status: NotFound". It runs at every step of the constructor chain, but only
        /// the first call can replace a null.
        /// </summary>
        private static string GetMessage(string message, HttpStatusCode statusCode)
        {
            return message ?? $"Http status: {statusCode}";
        }
    }
}
