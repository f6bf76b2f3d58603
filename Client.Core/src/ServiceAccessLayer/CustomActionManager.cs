/*
 * Runs a form action's deep link. The URL is chosen by the current platform and checked by
 * ValidateUrl. If the URL starts with "=" it is evaluated with the form's calculator and the
 * result is checked again. The final URL is escaped and handed to the NavigationManager. Every
 * failure ends in an alert rather than an exception.
 */
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using System;
using Client.Core.BusinessLayer;
using System.Text.RegularExpressions;
using Client.Core.Helpers;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.ViewModels;


namespace Client.Core.ServiceAccessLayer
{
    /// <summary>
    /// This is the common CS file that runs custom action actions
    /// It first gets the appropriate string per the platform and then runs it
    /// Then it passes it to the appropriate functions
    /// </summary>
    // Registered as a service rather than used as a static.
    public class CustomActionManager
    {
        public async Task HandleDeepLinkRequest(ActionDef action, FormViewModel form)
        {
            try
            {
                String url = "";
                // Any platform not listed leaves url empty, which then shows the deep-link error.
                switch (Services.Get<DeviceManager>().Platform)
                {
                    case Platform.Windows:
                        url = action.WindowsUrl;
                        break;
                    case Platform.Android:
                        url = action.AndroidUrl;
                        break;
                    case Platform.iOS:
                        url = action.iOSUrl;
                        break;
                }

                Boolean isValidUrl = ValidateUrl(url, true);

                // ValidateUrl accepts an empty string, so the emptiness test here is what rejects
                // a missing URL.
                if (string.IsNullOrEmpty(url) || !isValidUrl)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.ERROR_DEEPLINK_TITLE, JargonManager.ERROR_DEEPLINK, JargonManager.BUTTON_OK);
                    return;
                }
                // Safe to index because url is known to be non-empty at this point; a leading "="
                // marks a calculation.
                if (url.Substring(0, 1).Equals("="))
                {
                    url = await Executor.Exec(url, form.Calculator.CreateContext(new MobileFunctionDialect(form.Template), null));
                    if (!ValidateUrl(url, true))
                    {
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.ERROR_DEEPLINK_TITLE, JargonManager.ERROR_DEEPLINK, JargonManager.BUTTON_OK);
                        return;
                    }
                }
                url = Uri.EscapeUriString(url);
                await Services.Get<NavigationManager>().LaunchDeepLink(url);
            }
            catch (Exception ex)
            {
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_DEEPLINK_TITLE, JargonManager.ERROR_DEEPLINK, ex);
            }
        }

        public Boolean ValidateUrl(string url, bool allowCalculations = true)
        {
            //https
            string httpsPattern = "^(https://)";

            //validate null, empty
            if (string.IsNullOrEmpty(url))
            {
                return true;
            }

            if (allowCalculations == true)
            {
                //Validate calculations
                if (Regex.IsMatch(url, "^(=)"))
                {
                    return true;
                }
                //validate other possibilities
                if (Regex.IsMatch(url, httpsPattern))
                {
                    return true;
                }
            }
            else
            {
                if (Regex.IsMatch(url, httpsPattern))
                {
                    return true;
                }

            }

            return false;
        }
    }
}
