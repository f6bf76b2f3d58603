/*
 * Carries identity-provider settings for one login. GetIdpConfig fills it, partly from an SSO
 * launch URL and partly from downloaded configuration, and the Scope it requests is fixed.
 */
namespace Client.Core.Authentication
{
    public class IdpConfig
    {
        public string AuthorizeUrl { get; set; }
        public string TokenUrl { get; set; }
        public string AuthClientAppId { get; set; }
        public string AuthClientSecret { get; set; }
        public string Client { get; set; }
        public string RedirectUrl { get; set; }

        public string Scope { get { return "openid profile offline_access basic";} }
    }
}
