/*
 * Turns app-update states into user alerts: a full-screen alert when an update is required, and an
 * OK-only popup when one is available or soon required. The "soon" path formats its deadline in
 * the app's locale, then both popup paths share one helper that may append an OS-upgrade note
 * before showing the shared Alert instance.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace Mobile.Core.Adapters
{
    public class AlertAdapter : IAlertAdapter
    {
        private readonly ILogger _logger;

        public AlertAdapter(ILogger<AlertAdapter> logger)
        {
            _logger = logger;
        }

        public void ShowUpdateRequiredAlert(string nextVersionOsUpgrade = null)
        {
            FullScreenAlert.ShowUpdateRequiredAlert(nextVersionOsUpgrade);
        }

        public void ShowUpdateRequiredSoonAlert(DateTime updatedRequiredDate, string nextVersionOsUpgrade)
        {
            CultureInfo culture;
            try
            {
                // No JargonManager instance or locale means en-US; an unknown culture name is
                // caught below and also falls back to en-US.
                culture = new CultureInfo(JargonManager.Instance?.Locale ?? "en-US");
            }
            catch (CultureNotFoundException e)
            {
                _logger.LogWrappedError("Culture not found.", $"{nameof(culture)} = {JargonManager.Instance?.Locale}", e);
                culture = new CultureInfo("en-US");
            }
            // Shows the day before the required date in the culture's short date pattern, so a
            // deadline on the 10th displays as the 9th.
            string shortDisplayDate = updatedRequiredDate.Date.AddDays(-1).ToString("d", culture);
            var updateMessage = string.Format(JargonManager.APP_UPDATE_REQUIRED_SOON_MESSAGE, shortDisplayDate);
            ShowPopupAlert(updateMessage, nextVersionOsUpgrade);
        }

        public void ShowUpdateAvailableAlert(string nextVersionOsUpgrade)
        {
            ShowPopupAlert(JargonManager.APP_UPDATE_AVAILABLE_MESSAGE, nextVersionOsUpgrade);
        }

        private void ShowPopupAlert(string message, string nextVersionOsUpgrade)
        {
            // A null, empty or whitespace version adds no OS note.
            if (!string.IsNullOrWhiteSpace(nextVersionOsUpgrade))
            {
                message += $"\r\n\r\n{string.Format(JargonManager.APP_UPDATE_AVAILALBE_OLD_OS, nextVersionOsUpgrade)}";
            }

            EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.APP_UPDATE_AVAILABLE_TITLE, message, JargonManager.BUTTON_OK, () => { }, null, null, null, true, false);
        }
    }
}
