/*
 * Exchanges an authorization code or a refresh token for tokens at the provider's token endpoint.
 * Both request methods build a form-encoded body containing the client id and secret and pass it
 * to SendPostRequestAsync. That method posts through the shared HttpClientManager and wraps the
 * reply in a TokenResponse.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.Core.Authentication
{
    public class TokenClient
    {
        private readonly Uri _tokenEndpoint;
        private readonly string _clientAppId;
        private readonly string _clientSecret;

        public TokenClient(Uri tokenEndpoint, string clientAppId, string clientSecret)
        {
            _tokenEndpoint = tokenEndpoint;
            _clientAppId = clientAppId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// codeVerifier must be the CodeVerifier of the AuthorizeRequest that produced code, and
        /// redirectUri must be the redirect sent in that request; otherwise the provider can reject
        /// the exchange.
        /// </summary>
        public virtual async Task<TokenResponse> RequestTokenFromAuthorizationCodeAsync(string code, string redirectUri, string codeVerifier)
        {
            var formUrlEncodedContent = new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("code", code),
                new KeyValuePair<string, string>("client_id", _clientAppId),
                new KeyValuePair<string, string>("client_secret", _clientSecret),
                new KeyValuePair<string, string>("code_verifier", codeVerifier),
                new KeyValuePair<string, string>("redirect_uri", redirectUri)
                });

            return await SendPostRequestAsync(formUrlEncodedContent);
        }
        /// <summary>
        /// This grant sends only the refresh token and the client credentials, with no redirect URI
        /// or verifier.
        /// </summary>
        public virtual async Task<TokenResponse> RequestTokenFromRefreshTokenAsync(string refreshToken)
        {
            var formUrlEncodedContent = new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("refresh_token", refreshToken),
                new KeyValuePair<string, string>("client_id", _clientAppId),
                new KeyValuePair<string, string>("client_secret", _clientSecret)
                });

            return await SendPostRequestAsync(formUrlEncodedContent);
        }

        private async Task<TokenResponse> SendPostRequestAsync(FormUrlEncodedContent data)
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, _tokenEndpoint);
            requestMessage.Content = data;

            var response = await Services.Get<HttpClientManager>().SendRequestExpectingStringContent(requestMessage, HttpCompletionOption.ResponseContentRead);

            // A 400 reply is parsed as content too, because OAuth token endpoints report errors
            // such as invalid_grant in a JSON body with that status. Any other status yields a
            // TokenResponse built from the status code and reason phrase.
            if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                return new TokenResponse(response.Content);
            }
            return new TokenResponse(response.StatusCode, response.ReasonPhrase);
        }
    }
}
