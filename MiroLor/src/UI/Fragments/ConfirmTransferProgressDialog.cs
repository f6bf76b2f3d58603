/*
 * Sends a stored form to a peer while showing the transfer's status text and a cancel button. The
 * peer and the form id arrive through Arguments. OnActivityCreated rebuilds the peer and starts
 * TaskHelper.DoTransfer a single time, because the retained fragment keeps the helper across
 * recreation. The helper loads the form and sends it with itself as the progress sink. It writes
 * each reported description into the status view on the UI thread and navigates back to the
 * previous screen when the transfer succeeds.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using System;
using System.Threading;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.OfflineTransfer;

namespace MiroLor.UI.Fragments
{
    public class ConfirmTransferProgressDialog : DialogFragment
    {
        TaskHelper _taskHelper;
        /// <summary>
        /// The last status shown, saved in OnSaveInstanceState and restored into the rebuilt
        /// dialog; it survives because the instance is retained.
        /// </summary>
        string _currentStatus;

        public static ConfirmTransferProgressDialog NewInstance(Peer target, string formId)
        {
            var confirmProgressDialog = new ConfirmTransferProgressDialog();
            var bundle = new Bundle();
            bundle.PutString("formId", formId);
            bundle.PutString("targetId", target.Id);
            bundle.PutString("targetName", target.Name);
            bundle.PutString("targetFirstName", target.FirstName);
            bundle.PutString("targetLastName", target.LastName);
            bundle.PutString("targetHost", target.Host);
            bundle.PutInt("targetPort", target.Port);
            confirmProgressDialog.Arguments = bundle;
            confirmProgressDialog.RetainInstance = true;
            return confirmProgressDialog;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.confirmTransferProgress, null);
            view.FindViewById<TextView>(Resource.Id.status).Text = _currentStatus ?? "";

            return new AlertDialog.Builder(Activity)
                .SetView(view)
                .SetNegativeButton(JargonManager.BUTTON_CANCEL, delegate
                    {
                        // Cancels any send still in flight before closing. Once the transfer has
                        // finished the source is null, so only the dismiss happens.
                        _taskHelper.DoCancel();
                        Dialog.Dismiss();
                    })
                .Create();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // OnActivityCreated runs again after each activity recreation. The null check keeps
            // the transfer from being started a second time for the same retained fragment.
            if (_taskHelper == null) {
                _taskHelper = new TaskHelper (new WeakReference<ConfirmTransferProgressDialog> (this));

                var target = new Peer
                {
                    Id = Arguments.GetString("targetId"),
                    Name = Arguments.GetString("targetName"),
                    FirstName = Arguments.GetString("targetFirstName"),
                    LastName = Arguments.GetString("targetLastName"),
                    Host = Arguments.GetString("targetHost"),
                    Port = Arguments.GetInt("targetPort"),
                };
                // DoTransfer is async void and is not awaited, so this call returns at its first
                // await. Any failure is only logged inside it.
                _taskHelper.DoTransfer(Activity, Arguments.GetString("formId"), target);
            }
        }

		public override void OnDestroyView ()
		{
			if (Dialog != null && RetainInstance)
				Dialog.SetDismissMessage (null);
			base.OnDestroyView ();
		}

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (Dialog != null && Dialog.FindViewById<TextView>(Resource.Id.status) != null) {
                _currentStatus = Dialog.FindViewById<TextView>(Resource.Id.status).Text;
            }
        }

        class TaskHelper : IProgress<OfflineTransferState>
        {
            CancellationTokenSource _cancelTokenSource;
            WeakReference<ConfirmTransferProgressDialog> _dialog;

            /// <summary>
            /// The source for the transfer in flight; it is null before the transfer starts and
            /// after it ends.
            /// </summary>
            public CancellationTokenSource CancellationTokenSource {
                get {
                    return _cancelTokenSource;
                }
            }

            public TaskHelper(WeakReference<ConfirmTransferProgressDialog> dialog)
            {
                _dialog = dialog;
            }

            public async void DoTransfer(Context context, string formId, Peer target)
            {
                try {
                    using (var cts = new CancellationTokenSource ()) {
                        // Stored so that DoCancel, and through it the cancel button, can stop this
                        // send.
                        _cancelTokenSource = cts;
                        var dlgMan = GFApp.ServiceManager;
                        var fm = Client.Core.Helpers.Services.Get<Client.Core.BusinessLayer.FormManager>();
                        var fvm = await fm.GetExistingForm(formId, false, false, false, false, true);

                        var isp = Client.Core.Helpers.Services.Get<OfflineTransferManagerBase>();
                        // The sender is this device's user, whose name the receiver is asked to accept the form from.
                        var newState = await isp.SendFormToPeer(Client.Core.Helpers.Services.Get<CredentialStore>().CurrentUser.Id, target, fvm, this, cts.Token);
                        // Only TransferSuccess leaves the screen. Any other state keeps the dialog
                        // open, showing the last reported status.
                        if (newState == OfflineTransferManagerStates.TransferSuccess) {
                            Client.Core.Helpers.Services.Get<NavigationManager>().GoToPreviousScreen(false);
                        }
                    }
                }
                catch (Exception exc) {
                    Logger.LogException(exc);
                }
                finally {
                    // Runs on success, failure and cancellation alike, so a later DoCancel finds
                    // no source to cancel.
                    _cancelTokenSource = null;
                }
            }

            public void DoCancel()
            {
                try {
                    if (_cancelTokenSource != null) {
                        _cancelTokenSource.Cancel ();
                    }
                }
                catch (Exception ex) {
                    Logger.LogException(ex);
                }            
            }

            public void Report(OfflineTransferState value)
            {
                // Progress may be reported from a background thread, so the status text is set
                // through the UI handler. The update happens only if the fragment is still
                // reachable.
                GFApp.Current.UIHandler.Post (() => {
                    try
                    {
                        ConfirmTransferProgressDialog ctp;
                        if (_dialog.TryGetTarget (out ctp)) {
                            ctp.Dialog.FindViewById<TextView>(Resource.Id.status).Text = value.Description;
                        }
                    }
                    catch(Exception exc)
                    {
                        Logger.LogException(exc);
                    }
                });
            }
        }
    }
}
