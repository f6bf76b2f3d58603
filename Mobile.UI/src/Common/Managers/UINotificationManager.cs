/*
 * Shows toasts as top-centered MudBlazor snackbars built from an HTML-encoded title and body.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net;

namespace Mobile.UI.Common.Managers
{
    internal class UINotificationManager : NotificationManager
    {
        public override void ShowToast(string title, string text)
        {
            var msg = "";
            if (!string.IsNullOrEmpty(title))
            {
                // Both parts are encoded before they are wrapped in markup, so their text is not
                // read as HTML. An empty part is left out.
                msg += "<div style=\"font-weight:600;\">" + WebUtility.HtmlEncode(title) + "</div>";
            }
            if (!string.IsNullOrEmpty(text))
            {
                msg += "<div>" + WebUtility.HtmlEncode(text) + "</div>";
            }

            ISnackbar snackbar = Main.Snackbar;
            // Set on the shared configuration, so later snackbars also appear top-center.
            snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
            snackbar.Add(new MarkupString(msg), Severity.Normal, config => { config.HideIcon = true; }, "");
        }
    }
}
