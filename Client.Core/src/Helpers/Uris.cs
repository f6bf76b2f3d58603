/*
 * Holds three base addresses, for the API, gateway and API management; the string constructor
 * builds each through UriBuilder, which adds an http scheme when one is missing.
 */
using System;

namespace Client.Core.Helpers
{
    public class Uris
    {
        public Uri ApiUrl { get; set; }
        public Uri GatewayUrl { get; set; }
        public Uri APIMUrl { get; set; }

        public Uri GetAPIMUrl(string serviceName)
        {
            return APIMUrl;
        }


        public Uris()
        {

        }

        public Uris(string apiUrl, string gatewayUrl, string webServerUrl, string apimUrl)
        {
            ApiUrl = new UriBuilder(apiUrl).Uri;
            GatewayUrl = new UriBuilder(gatewayUrl).Uri;
            APIMUrl = new UriBuilder(apimUrl).Uri;
        }
    }
}
