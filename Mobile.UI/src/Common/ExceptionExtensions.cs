/*
 * Extension that logs an exception and then shows the generic error toast, so callers report a
 * failure with one call.
 */
using Client.Core.ServiceAccessLayer;
using Client.Core.Helpers;
using Client.Core.BusinessLayer;

namespace Mobile.UI.Common
{
    internal static class ExceptionExtensions
    {
        public static void Notify(this Exception ex)
        {
            Logger.LogException(ex);
            Services.Get<NotificationManager>().ShowToast(JargonManager.ERROR_GENERIC_TITLE, JargonManager.ERROR_GENERIC);
        }
    }
}
