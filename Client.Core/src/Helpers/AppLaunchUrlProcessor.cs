using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.Core.Authentication;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.SSO;
using Client.Core.ServiceAccessLayer.Sync;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Handles the app-scheme addresses the platform hands back: the identity provider's answer
    /// to a sign-in, an SSO launch link naming the client's identity provider, and deep links to a
    /// form or a template (scheme://form?id=..., scheme://template?id=...).
    /// </summary>
    public class AppLaunchUrlProcessor
    {
        /// <summary>
        /// The app's own scheme, the one the sign-in redirect uses.
        /// </summary>
        static readonly string AppScheme = new Uri(IdpHelper.RedirectUri).Scheme;

        public static bool IsDrabeRiaUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == AppScheme;
        }

        /// <summary>
        /// Adds the query values of the address to the dictionary, unescaped; a repeated key keeps
        /// its last value.
        /// </summary>
        public static Dictionary<string, string> GetLaunchUriValues(Uri uri, Dictionary<string, string> paramsDictionary)
        {
            var query = uri.Query.TrimStart('?');
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                var key = Uri.UnescapeDataString(parts[0]);
                paramsDictionary[key] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return paramsDictionary;
        }

        public async Task ProcessIncomingUrl(string url)
        {
            try
            {
                Logger.Log(LogLevel.Info, "Processing launch url");
                if (IdpHelper.IsSSOLaunchUrl(url))
                {
                    SSOManager.SaveSSOUrl(url);
                    Services.Get<LoginManager>().LoginFromButton(false);
                }
                else if (IdpHelper.IsIdpResponseUrl(url))
                {
                    await Services.Get<LoginManager>().HandleIdpResponse(url);
                }
                else if (IsDrabeRiaUrl(url))
                {
                    await OpenDeepLink(new Uri(url));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("AppLaunchUrlProcessor.ProcessIncomingUrl", ex);
            }
        }

        private async Task OpenDeepLink(Uri uri)
        {
            var navigationManager = Services.Get<NavigationManager>();
            if (!Services.Get<CredentialStore>().IsLoggedIn)
            {
                navigationManager.GoToLoginScreen();
                return;
            }

            Enum.TryParse(uri.Host, true, out LaunchUrlScreen screen);
            GetLaunchUriValues(uri, new Dictionary<string, string>()).TryGetValue("id", out var id);
            var syncManager = Services.Get<SyncManager>();
            switch (screen)
            {
                case LaunchUrlScreen.Form when !string.IsNullOrWhiteSpace(id):
                    // A form that is not on the device yet is fetched first.
                    if (Services.Get<DataLayer.Database>().GetFormById(id) != null || await syncManager.DownloadForm(id))
                    {
                        navigationManager.NavigateToForm(id);
                        return;
                    }
                    break;
                case LaunchUrlScreen.Template when !string.IsNullOrWhiteSpace(id):
                    if (Services.Get<DataLayer.Database>().GetTemplateById(id) != null || await syncManager.DownloadTemplate(id, null) != null)
                    {
                        navigationManager.NavigateToNewForm(id);
                        return;
                    }
                    break;
            }
            navigationManager.OpenTourOrLandingPage();
        }
    }
}
