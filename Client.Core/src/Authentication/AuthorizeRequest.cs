/*
 * Builds the browser URL for an OAuth 2.0 authorization-code request that uses PKCE, and keeps the
 * matching code verifier. GetInstance creates a random verifier and gets its S256 challenge from
 * Crypto. It then assembles the query parameters and hands them to CreateAuthServiceLoginUrl. The
 * constructor is private, so instances only come from GetInstance. The caller must keep
 * CodeVerifier and later send it, together with the returned code, to the token endpoint, which is
 * what TokenClient.RequestTokenFromAuthorizationCodeAsync expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace Client.Core.Authentication
{
    public class AuthorizeRequest
    {
        public string AuthServiceLoginUrl { get; private set; }
        public string CodeVerifier { get; private set; }

        private AuthorizeRequest(string authServiceLoginUrl, string codeVerifier)
        {
            AuthServiceLoginUrl = authServiceLoginUrl;
            CodeVerifier = codeVerifier;
        }

        public static AuthorizeRequest GetInstance(Uri authorizeEndpoint, string clientAppId, string scope, string redirectUri, string acrValues = null, string responseType = "code", string responseMode = "query")
        {
            var codeVerifier = Crypto.CreateCodeVerifier();
            var codeChallenge = Crypto.CreateCodeChallenge(codeVerifier);

            // build query string

            var args = new Dictionary<string, string>
            {
                { "client_id", clientAppId },
                { "scope", scope },
                { "redirect_uri", redirectUri },
                { "response_type", responseType },
                { "response_mode", responseMode },
                { "prompt", "login" }
            };

            // Each request gets a fresh nonce of 32 hex digits. The prompt=login entry above asks
            // the provider to show its login page even when a session already exists.
            args.Add("nonce", Guid.NewGuid().ToString("N"));
            args.Add("code_challenge", codeChallenge);
            args.Add("code_challenge_method", "S256");

            // Blank or whitespace acrValues are left out rather than sent as an empty parameter.
            if (!string.IsNullOrWhiteSpace(acrValues))
            {
                args.Add("acr_values", acrValues);
            }

            return new AuthorizeRequest(CreateAuthServiceLoginUrl(authorizeEndpoint, args), codeVerifier);
        }

        private static string CreateAuthServiceLoginUrl(Uri authorizeEndpoint, IDictionary<string, string> values)
        {
            // Keys and values are URL-encoded separately, so the spaces in the scope become '+'
            // and the '=' and '&' separators stay unencoded.
            var queryParams = string.Join("&", values.Select(kvp => string.Format("{0}={1}", WebUtility.UrlEncode(kvp.Key), WebUtility.UrlEncode(kvp.Value))).ToArray());

            return string.Format("{0}?{1}", authorizeEndpoint.AbsoluteUri, queryParams);
        }
    }
}
