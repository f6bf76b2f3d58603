/*
 * Shows a platform alert dialog for the shared Alert base class, running every dialog operation on
 * the UI thread and waiting up to a fixed time for it. ShowOnDevice builds a fresh dialog from the
 * current Title, Message and button texts, then subscribes to application pause events;
 * HideOnDevice dismisses the dialog and unsubscribes. While subscribed, a pause dismisses the
 * dialog and a resume rebuilds it, against the then-current activity, if the alert still counts as
 * showing. Exceptions in each step are logged and not passed on to the caller.
 */
using System;
using Android.Content;
using Java.Lang;
using Android.Views;
using MiroLor;
using Client.Core.ServiceAccessLayer;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Constants = Client.Core.Constants;
using Android.Support.V7.App;
using Android.Widget;

namespace MiroLor
{
    public class AndroidAlert : Alert
    {
        /// <summary>
        /// The one live dialog, or null when nothing is on screen; RemoveAlertDialog nulls it and
        /// CreateAlertDialog replaces it, so each alert holds at most one dialog.
        /// </summary>
        AlertDialog alertDialog;

        protected override void UpdateMessageOnDevice()
        {
            Threads.WaitOnUIThread(() =>
            {
                try
                {
                    // When no dialog exists the new message is not applied here; a later
                    // CreateAlertDialog reads the current Message anyway.
                    alertDialog?.SetMessage(this.Message);
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex);
                }
            }, Constants.MAX_UI_WAIT_TIME);
        }

        /// <summary>
        /// Looks up the message view only once the dialog is shown, after its layout is in place,
        /// and attaches the long-press handler to it.
        /// </summary>
        class OnShowListener : Java.Lang.Object, IDialogInterfaceOnShowListener
        {
            System.Action OnLongPress;

            public OnShowListener(System.Action onLongPress)
            {
                this.OnLongPress = onLongPress;
            }

            public void OnShow(IDialogInterface dialog)
            {
                // Despite the variable name this is the message view
                // (Android.Resource.Id.Message), so it is a long press on the message text that
                // runs the action.
                var titleField = ((AlertDialog)dialog).FindViewById<TextView>(Android.Resource.Id.Message);
                titleField.LongClick += (s, e) => { this.OnLongPress(); };
            }
        }

        protected override void HideOnDevice()
        {
            try
            {
                Threads.WaitOnUIThread(() =>
                {
                    RemoveAlertDialog();
                }, Constants.MAX_UI_WAIT_TIME);

                DeviceManager deviceManager = Services.Get<DeviceManager>();
                // Pairs with the subscription in ShowOnDevice, so a hidden alert is no longer
                // rebuilt when the app resumes.
                deviceManager.OnApplicationPaused -= this.OnPause;
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        protected override void ShowOnDevice()
        {
            try
            {
                Threads.WaitOnUIThread(() =>
                {
                    CreateAlertDialog();
                }, Constants.MAX_UI_WAIT_TIME);

                DeviceManager deviceManager = Services.Get<DeviceManager>();
                // From here on, pausing the app removes the dialog and resuming may recreate it
                // (see OnPause).
                deviceManager.OnApplicationPaused += this.OnPause;
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        protected override bool IsShowingOnDevice
        {
            get
            {
                // Captured by the UI-thread lambda; it stays false if the wait or the lambda
                // fails.
                bool isShowing = false;
                try
                {
                    Threads.WaitOnUIThread(() =>
                    {
                        isShowing = this.alertDialog != null && this.alertDialog.IsShowing;
                    }, Constants.MAX_UI_WAIT_TIME);
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex);
                }

                return isShowing;
            }
        }

        void RemoveAlertDialog()
        {
            try
            {
                alertDialog?.Dismiss();
                // Cleared after Dismiss so IsShowingOnDevice and UpdateMessageOnDevice treat the
                // alert as gone.
                alertDialog = null;
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        void CreateAlertDialog()
        {
            try
            {
                // Drops any earlier dialog first, so rebuilding on resume never leaves two dialogs
                // stacked.
                RemoveAlertDialog();

                var builder = new AlertDialog.Builder(GFApp.CurrentActivity, Resource.Style.AlertDialogTheme);

                builder.SetTitle(this.Title)
                       .SetMessage(this.Message)
                       .SetCancelable(false)
                       .SetPositiveButton(this.PrimaryButtonText, (s, ev) => { this.OnPrimaryButtonClick(); });

                // With null or empty secondary text the dialog gets only the positive button.
                if (!string.IsNullOrEmpty(this.SecondaryButtonText))
                    builder.SetNegativeButton(this.SecondaryButtonText, (s, ev) => { this.OnSecondaryButtonClick(); });

                alertDialog = builder.Create();

                // The show listener is attached only when a long-press action was set; it calls
                // the base class OnLongPress.
                if (this.LongPressAction != null)
                    alertDialog.SetOnShowListener(new OnShowListener(this.OnLongPress));

                alertDialog.Show();
            }
            catch (System.Exception ex)
            {
                Logger.LogException("Alert creation failed: " + this.Title + " - " + this.Message, ex);
            }
        }

        /// <summary>
        /// On pause the dialog is dismissed but IsShowing is left as it is; on resume the dialog is
        /// rebuilt only if IsShowing is still true.
        /// </summary>
        private void OnPause(bool isPaused)
        {
            if (isPaused)
                RemoveAlertDialog();
            else
            {
                if (this.IsShowing)
                    CreateAlertDialog();
            }
        }
    }
}
