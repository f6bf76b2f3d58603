/*
 * Opens a web view for a form action's URL once the URL passes validation. A URL beginning with
 * '=' is first evaluated as a calculator expression against the form, and the result is validated
 * again. The page runs until it navigates to the return address. That address's query is split
 * into name/value pairs, and each mapped value is sent to the matching form field's calculation.
 * Exceptions raised while preparing the view are logged, not thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Calculator;

namespace Client.Core.FormActions
{
    public class WebViewAction
    {
        public static async Task Execute(ActionContext context, WebViewFormActionViewModel action, FormViewModel form)
        {
            try
            {
                var url = action.Url;

                if (!Services.Get<CustomActionManager>().ValidateUrl(url, true))
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.ERROR_GENERIC_TITLE, JargonManager.ERROR_CUSTOMACTION, JargonManager.BUTTON_OK, null, null, null, null, true, false);
                    return;
                }

                // A leading '=' marks the URL as an expression whose result is the real address,
                // so the computed address needs its own validation.
                if (url.Substring(0, 1) == "=")
                {
                    url = await Executor.Exec(action.Url, form.Calculator.CreateContext(new MobileFunctionDialect(form.Template), null, null, 0, 0));

                    if (!Services.Get<CustomActionManager>().ValidateUrl(url, true))
                    {
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.ERROR_GENERIC_TITLE, JargonManager.ERROR_CUSTOMACTION, JargonManager.BUTTON_OK, null, null, null, null, true, false);
                        return;
                    }
                }

                // Escaping follows evaluation, so the computed address is escaped, not the
                // expression.
                url = Uri.EscapeUriString(url);

                var webView = EncapsulatedFactory<WebView>.CreateInstance(null);
                // The navigation callback returns false only for the return address, after copying
                // its values and hiding the view; every other address returns true.
                Threads.InvokeToUIThread(() =>
                {
                    webView.Show(url, context,
                        uri =>
                        {
                            if (uri.AbsoluteUri.Contains("postback.formservice.example/webviewreturn"))
                            {
                                // DoWebViewUpdates contains no await, so it runs to the end before
                                // the view is hidden.
                                DoWebViewUpdates(uri, action, form);
                                webView.Hide();
                                return false;
                            }
                            return true;
                        },
                        () => { },
                        () => { webView.Dispose(); });
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Example: a query '?a%20b=1&amp;c=x%3Dy' yields {"a b": "1", "c": "x=y"}; a mapping
        /// copies a value only when the form has its template property and the query has its web
        /// view property.
        /// </summary>
        private static async Task DoWebViewUpdates(Uri resultUrl, WebViewFormActionViewModel action, FormViewModel form)
        {
            // The query is split first, then each key and value is decoded on its own.
            // A pair without '=' or a repeated key throws.
            var parameters = resultUrl.Query.Substring(1)
                .Split('&')
                .ToDictionary(x => WebUtility.UrlDecode(x.Substring(0, x.IndexOf("=", StringComparison.Ordinal))),
                    x => WebUtility.UrlDecode(x.Substring(x.IndexOf("=", StringComparison.Ordinal) + 1)));

            foreach (var map in action.Mapping)
            {
                if (form.ValuesMap.ContainsKey(map.TemplateProperty))
                {
                    if (parameters.ContainsKey(map.WebViewProperty))
                    {
                        form.ValuesMap[map.TemplateProperty].SendToCalc(new CalculationFieldValue(parameters[map.WebViewProperty]));
                    }
                }
            }
        }
    }
}
