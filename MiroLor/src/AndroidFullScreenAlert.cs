/*
 * Shows a full-screen alert by launching FullScreenAlertActivity through a PersistentActivity
 * wrapper that carries the alert parameters. If the alert is already in front, new parameters are
 * pushed into the live activity; otherwise any old wrapper is disposed and a new one is shown.
 * Hiding returns to the navigation manager's current page when the alert is in front, then
 * disposes the wrapper. Failures while showing or updating are logged, not thrown.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Activities;
using Android.Runtime;
using Java.Interop;

namespace MiroLor
{
    public class AndroidFullScreenAlert : FullScreenAlert
    {
        PersistentActivity<FullScreenAlertActivity, FullScreenAlertParameters> persistentActivity;

        /// <summary>
        /// True only when the wrapper has an activity instance and it is the app's current
        /// activity; an alert that was created but sits behind another activity counts as not
        /// showing.
        /// </summary>
        bool isCurrentActivity => persistentActivity?.ActivityInstance != null && GFApp.CurrentActivity == persistentActivity.ActivityInstance;
        public override bool IsShowing => isCurrentActivity;

        protected override void ShowOnDevice()
        {
            try
            {
                if (IsShowing)
                {
                    persistentActivity.SetParameters(parameters);
                }
                else
                {
                    // A wrapper whose activity is not in front is thrown away and rebuilt rather
                    // than reused.
                    if (persistentActivity != null)
                    {
                        persistentActivity?.Dispose();
                        persistentActivity = null;
                    }

                    persistentActivity = new PersistentActivity<FullScreenAlertActivity, FullScreenAlertParameters>(parameters);
                    persistentActivity.Show();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        protected override void HideOnDevice()
        {
            if (isCurrentActivity)
            {
                var navigationManager = Services.Get<NavigationManager>();
                // Opening the current page again brings it over the alert activity.
                navigationManager.GoToPage(navigationManager.CurrentPage, false);
            }

            persistentActivity?.Dispose();
            persistentActivity = null;
        }

        protected override void UpdateValuesOnDevice()
        {
            try
            {
                persistentActivity?.SetParameters(parameters);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Gives an empty string when there is no wrapper, no activity instance or no password.
        /// </summary>
        public override string Password => persistentActivity?.ActivityInstance?.Password ?? "";
    }
}
