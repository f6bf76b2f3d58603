/*
 * Shows the screen for when offline transfer is off, with a button that turns local network
 * transfer on. A click shows the progress bar, disables the button and starts the enable call on a
 * private helper, which reports the resulting state through a weakly held callback. On success the
 * parent OfflineTransferFragment swaps in the other screen. Any other state, including a thrown
 * exception, hides the progress bar, re-enables the button and shows a failure alert. OnDestroy
 * clears the callback so that a result arriving later is dropped.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.OfflineTransfer;

namespace MiroLor.UI.Fragments
{
    public class OfflineTransferDisabledFragment: Fragment
    {
        private AsyncHelper _asyncHelper;
        /// <summary>
        /// Keeps the delegate alive for the fragment's lifetime. The helper holds it only weakly,
        /// so without this field the delegate could be collected before the result arrives and the
        /// callback would be skipped.
        /// </summary>
        private Action<OfflineTransferManagerStates> _afterEnableOfflineTransfer;
        private View _view;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.fragment_transfer_disabled, null);

            ConfigureView();

            return _view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The helper is created once per instance; if this method runs again, the existing
            // helper and callback are kept.
            if (_asyncHelper == null)
            {
                _afterEnableOfflineTransfer = HandleEnableOfflineTransfer;
                _asyncHelper = new AsyncHelper() { AfterEnableOfflineTransfer = new WeakReference<Action<OfflineTransferManagerStates>>(_afterEnableOfflineTransfer) };
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Clearing the callback makes a still-running enable call skip its result, because the
            // helper checks for null after the await.
            _asyncHelper.AfterEnableOfflineTransfer = null;
            _asyncHelper = null;
        }

        private void ConfigureView()
        {
            _view.FindViewById<Button>(Resource.Id.enableOTbutton).Text = JargonManager.TRANSFER_ENABLELOCALNETWORKTRANSFER;

            _view.FindViewById<TextView>(Resource.Id.offlineTransferTitle).Text = JargonManager.TRANSFER_LOCALNETWORKTITLE;
            _view.FindViewById<TextView>(Resource.Id.offlineTransferDescription).Text = JargonManager.TRANSFER_LOCALNETWORKDESCRIPTION;

            _view.FindViewById<Button>(Resource.Id.enableOTbutton).Click += enableOTButton_Click;
        }

        private void HandleEnableOfflineTransfer(OfflineTransferManagerStates state)
        {
            if (state == OfflineTransferManagerStates.EnableSuccess)
            {
                // replace this fragment with the OfflineTransferEnabledFragment
                var parentFragment = (OfflineTransferFragment)ParentFragment;
                parentFragment?.ReplaceFragment();
            }
            else
            {
                _view.FindViewById<ProgressBar>(Resource.Id.offlineTransferProgress).Visibility = ViewStates.Gone;
                _view.FindViewById<Button>(Resource.Id.enableOTbutton).Enabled = true;
                               
                new Android.App.AlertDialog.Builder(Activity)
                    .SetTitle(JargonManager.TRANSFER_STATE_ENABLEFAIL)
                    .SetMessage(JargonManager.TRANSFER_STATE_ENABLEFAIL_MESSAGE)
                    .SetPositiveButton(JargonManager.BUTTON_OK, (s, e) => {})
                    .Create()
                    .Show();
            }
        }

        private void enableOTButton_Click(object sender, EventArgs e)
        {
            try
            {
                _view.FindViewById<ProgressBar>(Resource.Id.offlineTransferProgress).Visibility = ViewStates.Visible;
                // Disabling the button blocks a second enable call until the result either
                // re-enables it or replaces the fragment.
                _view.FindViewById<Button>(Resource.Id.enableOTbutton).Enabled = false;
                _asyncHelper.EnableOfflineTransfer();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private class AsyncHelper
        {
            public WeakReference<Action<OfflineTransferManagerStates>> AfterEnableOfflineTransfer { get; set; }

            public async void EnableOfflineTransfer()
            {
                try
                {
                    // Started from the click handler, this await resumes on the UI thread's
                    // synchronization context, so the callback can touch views.
                    var newState = await Services.Get<OfflineTransferManagerBase>().EnableOfflineTransfer();

                    if (AfterEnableOfflineTransfer != null && AfterEnableOfflineTransfer.TryGetTarget(out var target))
                    {
                        target(newState); 
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    if (AfterEnableOfflineTransfer != null && AfterEnableOfflineTransfer.TryGetTarget(out var failTarget))
                    {
                        // Reporting EnableFail on an exception makes the fragment restore the
                        // button and show the failure alert instead of staying busy.
                        failTarget(OfflineTransferManagerStates.EnableFail);
                    }
                }
            }
        }
    }
}
