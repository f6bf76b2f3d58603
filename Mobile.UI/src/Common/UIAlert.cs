/*
 * Shows the shared Alert as a native AndroidX AlertDialog. Showing, hiding, updating and the
 * showing check each run their dialog work on the UI thread, waiting at most MAX_UI_WAIT_TIME, and
 * log exceptions instead of throwing. While shown, the alert listens to the device manager's pause
 * event. Pausing dismisses the dialog, and resuming rebuilds it when IsShowing is true, so the
 * dialog field can be null while the alert is still logically shown.
 */
using System;
using Android.Content;
using AndroidX.AppCompat.App;
using Client.Core;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Mobile.UI.Common
{
    public class UIAlert : Alert
    {
        /// <summary>
        /// Null whenever no dialog exists. CreateAlertDialog sets it and RemoveAlertDialog clears
        /// it.
        /// </summary>
        private AlertDialog alertDialog;

        protected override void UpdateMessageOnDevice()
        {
            Threads.WaitOnUIThread(()=>
            {
                try
                {
                    // With no dialog present nothing changes now. The new Message is used the next
                    // time CreateAlertDialog builds the dialog.
                    alertDialog?.SetMessage(Message);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }, Constants.MAX_UI_WAIT_TIME);
        }

        protected override void HideOnDevice()
        {
            try
            {                
                Threads.WaitOnUIThread(() => RemoveAlertDialog(), Constants.MAX_UI_WAIT_TIME);
                DeviceManager deviceManager = Services.Get<DeviceManager>();
                // Unsubscribing stops a hidden alert from being rebuilt on resume.
                deviceManager.OnApplicationPaused -= OnPause;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        protected override void ShowOnDevice()
        {
            try
            {
                Threads.WaitOnUIThread(() => CreateAlertDialog(), Constants.MAX_UI_WAIT_TIME);

                DeviceManager deviceManager = Services.Get<DeviceManager>();
                // Paired with the removal in HideOnDevice; each show adds the handler once.
                deviceManager.OnApplicationPaused += OnPause;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        protected override bool IsShowingOnDevice
        {
            get
            {
                bool isShowing = false;
                try
                {
                    // Stays false when the dialog is absent or when the wait throws.
                    Threads.WaitOnUIThread(() => isShowing = this.alertDialog != null && this.alertDialog.IsShowing, Constants.MAX_UI_WAIT_TIME);
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex);
                }
                return isShowing;
            }
        }

        private void RemoveAlertDialog()
        {
            try
            {
                alertDialog?.Dismiss();
                alertDialog = null;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void CreateAlertDialog()
        {
            try
            {
                // Dismisses any current dialog first, so each alert has at most one dialog.
                RemoveAlertDialog();

                var builder = new AlertDialog.Builder(MainApplication.CurrentActivity)
                                            .SetTitle(Title)
                                            .SetMessage(Message)                                        
                                            .SetCancelable(false)
                                            .SetPositiveButton(PrimaryButtonText, (s, ev) => { base.OnPrimaryButtonClick();});

                // The negative button is added only when secondary text is set.
                if (!string.IsNullOrEmpty(SecondaryButtonText))
                    builder.SetNegativeButton(SecondaryButtonText, (s, ev) => { base.OnSecondaryButtonClick(); });

                this.alertDialog = builder.Create();
                // A show listener is attached only when LongPressAction is set.
                if (LongPressAction != null)
                {
                    alertDialog.SetOnShowListener(new OnShowListener(OnLongPress));
                }
                alertDialog.Show();
            }
            catch (Exception ex)
            {
                Logger.LogException($"Alert creation failed: {Title} - {Message}", ex);
                //nothing we can do here if this doesn't show
            }
        }

        /// <summary>
        /// Pausing dismisses the dialog. Resuming rebuilds it only while IsShowing is true.
        /// </summary>
        private void OnPause(bool isPaused)
        {
            if (isPaused)
                RemoveAlertDialog();
            else if (IsShowing)
                CreateAlertDialog();
        }

        private class OnShowListener: Java.Lang.Object, IDialogInterfaceOnShowListener
        {
            System.Action OnLongPress;
            public OnShowListener(System.Action onLongPress)
            {
                OnLongPress = onLongPress;
            }

            public void OnShow(IDialogInterface dialog)
            {

            }
        }
    }
}
