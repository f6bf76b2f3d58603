using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.SSO;
using Client.Core.ServiceAccessLayer.WebServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Client.Core.Authentication
{
    public class IdpHelper
    {
        public const string WindowsRedirectUri = "https://forms.example/forWindowsSsoReturn/NotRealWebSite";
        public const string RedirectUri = "formsapp://idp";

        public static bool IsIdpResponseUrl(string launchUrl)
        {
            try
            {
                if (IsSSOLaunchUrl(launchUrl))
                {
                    return false;
                }
                var uri = new Uri(launchUrl);
                return uri != null && uri.Host != null && uri.Scheme == "formsapp" && uri.Host == "idp";
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Info, "IsIdpResponseUrl generated exception: " + JargonManager.ExceptionToString(e));
                return false;
            }
        }

        public static bool IsSSOLaunchUrl(string launchUrl)
        {
            try
            {
                var uri = new Uri(launchUrl);
                // Only a path and query that begin exactly with "/?client=" count, so a client
                // value placed after other parameters is not treated as an SSO launch.
                return uri != null && uri.Host != null && uri.Scheme == "formsapp" && uri.Host == "idp" && uri.PathAndQuery.StartsWith("/?client=");
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Info, "IsSSOLaunchUrl generated exception: " + JargonManager.ExceptionToString(e));
                return false;
            }
        }

        public static IdpResponse ParseIdpResponseUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var test))
            {
                var idp = JsonConvert.DeserializeObject<IdpResponse>(GetUrlValues(test));
                // Success is set here rather than read from the URL. A URL that is not absolute
                // returns an otherwise empty response with Success false.
                idp.Success = true;
                return idp;
            }

            return new IdpResponse
            {
                Success = false
            };
        }

        public static IdpResult GetIdpConfig(string ssoLaunchUrl = null)
        {
            var manager = Services.Get<ConfigurationManager>();
            // Blocks until the configuration download finishes. On failure, its result and error
            // details are passed on with no IdpConfig.
            var results = manager.WaitForConfiguration();

            if (!results.Success)
            {
                return new IdpResult(results.Result, null, results.ErrorDetails);
            }
            var config = results.Configuration;

            IdpConfig idp;
            if (string.IsNullOrEmpty(ssoLaunchUrl))
            {
                idp = new IdpConfig();
            }
            else
            {
                // An SSO launch supplies values such as Client from its query, and the assignments
                // below overwrite any URL values with the same names.
                idp = JsonConvert.DeserializeObject<IdpConfig>(GetUrlValues(new Uri(ssoLaunchUrl)));
            }

            idp.AuthorizeUrl = GetAccountUrl(results, "/connect/authorize");
            idp.TokenUrl = GetAccountUrl(results, "/connect/token");
            idp.AuthClientAppId = config.AuthClientAppId;
            idp.AuthClientSecret = config.AuthClientSecret;
            idp.RedirectUrl = GetAccountUrl(results, "/login", "mobileredirect=true");

            // The Windows XAML WebView flow outside MAUI returns to WindowsRedirectUri instead of
            // the account login page.
            if (Services.IsSet<DeviceManager>() && Services.Get<DeviceManager>().Platform == Platform.Windows && !Services.Get<DeviceManager>().IsMAUI && Browser.WindowsBrowserLaunchType == WindowsBrowserLaunchType.XamlWebView)
            {
                idp.RedirectUrl = WindowsRedirectUri;
            }

            return new IdpResult(WSResult.Success, idp, "");
        }

        private static string GetAccountUrl(ConfigurationDownloadResult result, string path, string query = null)
        {
            var urlBuilder = new UriBuilder(result.Configuration.AccountsUrl);
            urlBuilder.Path = path;
            if (!string.IsNullOrWhiteSpace(query))
            {
                urlBuilder.Query = query;
            }

            return urlBuilder.Uri.ToString();
        }

        public static AuthorizeRequest GenerateAuthorizeRequest(IdpConfig idpConfig, bool defaultToSignup = false)
        {
            // The hint is sent as acr_values. With Client "acme", defaultToSignup true and the
            // Windows platform, it is "idp:acme signup signupsource:windows". Without a client,
            // the leading space is trimmed away to leave "signupsource:windows". Because
            // signupsource is always appended, the hint is never blank.
            var ssoHint = !string.IsNullOrWhiteSpace(idpConfig.Client) ? "idp:" + idpConfig.Client : "";
            if (defaultToSignup)
            {
                ssoHint += " signup";
            }
            ssoHint += " signupsource:" + Services.Get<DeviceManager>().Platform.ToString().ToLower();

            return AuthorizeRequest.GetInstance(
                new Uri(idpConfig.AuthorizeUrl),
                idpConfig.AuthClientAppId,
                idpConfig.Scope,
                idpConfig.RedirectUrl,
                ssoHint.Trim());
        }

        private static string GetUrlValues(Uri uri)
        {
            var paramsDictionary = new Dictionary<string, string>();
            paramsDictionary = AppLaunchUrlProcessor.GetLaunchUriValues(uri, paramsDictionary);
            return JsonConvert.SerializeObject(paramsDictionary);
        }
    }
}
