using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Client.Core.Authentication
{
    /// <summary>
    /// Answer of the token endpoint. Built either from the JSON body (success, or an OAuth error
    /// such as invalid_grant) or, when the request itself failed, from the HTTP status.
    /// </summary>
    public class TokenResponse
    {
        public TokenResponse(string raw)
        {
            Raw = raw;
            // IssuedAt is taken before parsing, so even an unreadable body has one; the status
            // constructor leaves it null.
            IssuedAt = DateTime.UtcNow;
            try
            {
                Json = JObject.Parse(raw);
            }
            catch (Exception ex)
            {
                // An unreadable body leaves Json, the token fields and TokenType null and
                // ExpiresIn 0; only Error says why, and IsHttpError stays false.
                IsError = true;
                Error = "Invalid token response: " + ex.Message;
                return;
            }

            AccessToken = (string)Json["access_token"];
            RefreshToken = (string)Json["refresh_token"];
            TokenType = (string)Json["token_type"];
            // A missing or null expires_in gives 0.
            ExpiresIn = (int?)Json["expires_in"] ?? 0;
            Error = (string)Json["error"];
            // A body carrying both a token and an error still counts as an error.
            IsError = Error != null;
        }

        public TokenResponse(HttpStatusCode statusCode, string reason)
        {
            HttpStatusCode = statusCode;
            IsHttpError = true;
            IsError = true;
            // For example 401 with "Unauthorized" gives "401 Unauthorized". Raw and Json stay
            // null.
            Error = $"{(int)statusCode} {reason}";
        }

        public string Raw { get; }
        public JObject Json { get; }
        public HttpStatusCode HttpStatusCode { get; } = HttpStatusCode.OK;
        public bool IsHttpError { get; }
        public bool IsError { get; }
        public string Error { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }
        public string TokenType { get; }
        public int ExpiresIn { get; }
        public DateTime? IssuedAt { get; }
    }
}
