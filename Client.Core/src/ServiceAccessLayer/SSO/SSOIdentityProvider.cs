/*
 * Holds the settings and tokens of one SSO identity provider as settable strings, plus fixed
 * redirect URIs, one for Windows and one for other platforms.
 */
using System;

namespace Client.Core.ServiceAccessLayer.SSO
{
    public class SSOIdentityProvider
    {
        public SSOIdentityProvider()
        {
        }

        public const string WindowsRedirectUri = "https://sso-return.example/forWindowsSsoReturn/NotRealWebSite";

        public const string RedirectUri = "mobileapp://idp";

        public string AccountsUrl { get; set; }
        public string Client { get; set; }
        public string ClientIdProvider { get; set; }
        public string ClientAppId { get; set; }
        public string Token_type { get; set; }
        public string Access_token { get; set; }
        public string Code { get; set; }
        public string AuthServiceLoginUrl { get; set; }

        /// <summary>
        /// A null, empty or whitespace-only access token counts as absent.
        /// </summary>
        public bool HasAccessToken => !String.IsNullOrWhiteSpace(Access_token);
    }
}
