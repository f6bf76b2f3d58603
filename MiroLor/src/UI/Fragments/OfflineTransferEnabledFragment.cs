/*
 * Shows the screen for when offline transfer is on: a list of peers found on the local network,
 * network diagnostics, and buttons to turn transfer off or add a user by IP. On first creation a
 * private helper hands back the offline transfer manager's Peers collection through a weakly held
 * callback. The fragment builds the list adapter from that collection and rebuilds it on every
 * collection change while resumed. Turning transfer off first shows a busy state and makes an
 * async call. Then either the parent swaps screens or the UI is restored with an alert. Tapping a
 * peer opens a transfer confirmation for the form of the current FormTransfer page.
 */
using System;
using System.Collections.Specialized;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Adapters;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer.OfflineTransfer;

namespace MiroLor.UI.Fragments
{
    public class OfflineTransferEnabledFragment : Android.Support.V4.App.ListFragment
    {
        /// <summary>
        /// Holds the manager's collection that was handed over on load. The fragment listens to its
        /// changes only between OnResume and OnPause.
        /// </summary>
        private ObservableRangeCollection<ITransferTargetViewModel> _peers;
        private AsyncHelper _asyncHelper;
        private View _view;
        /// <summary>
        /// Both delegates are held in fields because the helper keeps only weak references to them.
        /// Without these fields the delegates could be collected and the callbacks silently
        /// skipped.
        /// </summary>
        private Action<ObservableRangeCollection<ITransferTargetViewModel>> _afterServiceManagerLoad;
        private Action<OfflineTransferManagerStates> _afterDisableOfflineTransfer;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.fragment_transfer_enabled, null);

            ConfigureView();

            return _view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // A null adapter means the peers have not been loaded for this instance yet; once the
            // adapter is set, later calls skip the reload.
            if (ListAdapter == null)
            {
                _afterServiceManagerLoad = HandleServiceManagerLoad;
                _afterDisableOfflineTransfer = HandleDisableOfflineTransfer;
                _asyncHelper = new AsyncHelper() { AfterServiceManagerLoad = new WeakReference<Action<ObservableRangeCollection<ITransferTargetViewModel>>>(_afterServiceManagerLoad), AfterDisableOfflineTransfer = new WeakReference<Action<OfflineTransferManagerStates>>(_afterDisableOfflineTransfer) };
                // DoServiceManagerLoad contains no await, so it runs to completion here, and the
                // adapter and subscription exist before OnResume.
                _asyncHelper.DoServiceManagerLoad();
            }             
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Clearing the callbacks makes a disable call still in flight drop its result after
            // the fragment is gone.
            _asyncHelper.AfterServiceManagerLoad = null;
            _asyncHelper.AfterDisableOfflineTransfer = null;
            _asyncHelper = null;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (_peers != null)
            {
                // Removing before adding keeps exactly one subscription. The first load already
                // subscribed, so on the first OnResume the -= removes that subscription and the +=
                // puts it back once.
                _peers.CollectionChanged -= peers_CollectionChanged;
                _peers.CollectionChanged += peers_CollectionChanged;
            }
        }

        public override void OnPause()
        {
            base.OnPause();           

            if (_peers != null)
            {
                // No rebuilds happen while the fragment is paused; the next OnResume subscribes
                // again.
                _peers.CollectionChanged -= peers_CollectionChanged;
            }
        }

        private void HandleServiceManagerLoad(ObservableRangeCollection<ITransferTargetViewModel> targets)
        {
            try
            {
                // refresh the ListView with OfflineTransferManager's peers
                ListAdapter = new TransferSeperatedListAdapter_Obsolete(Activity, targets);
                // The field is set before subscribing because peers_CollectionChanged reads
                // _peers, not the event sender.
                _peers = targets;
                _peers.CollectionChanged += peers_CollectionChanged;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void HandleDisableOfflineTransfer(OfflineTransferManagerStates state)
        {
            if (state == OfflineTransferManagerStates.DisableSuccess)
            {
                // replace this fragment with the OfflineTransferDisabledFragment
                var parentFragment = (OfflineTransferFragment)ParentFragment;
                parentFragment?.ReplaceFragment();
            }
            else
            {
                _view.FindViewById<ProgressBar>(Resource.Id.offlineTransferProgress).Visibility = ViewStates.Gone;
                _view.FindViewById<Button>(Resource.Id.disableOTbutton).Enabled = true;

                new AlertDialog.Builder(Activity)
                    .SetTitle(JargonManager.TRANSFER_STATE_DISABLEFAIL)
                    .SetMessage(JargonManager.TRANSFER_STATE_DISABLEFAIL_MESSAGE)
                    .SetPositiveButton(JargonManager.BUTTON_OK, (s, e) => {})
                    .Create()
                    .Show();
            }
        }

        private void ConfigureView()
        {
            _view.FindViewById<Button>(Resource.Id.disableOTbutton).Text = JargonManager.TRANSFER_DISABLELOCALNETWORKTRANSFER;
            _view.FindViewById<Button>(Resource.Id.add_by_ip_button).Text = JargonManager.TRANSFER_ADDUSERBYIP;
            
            _view.FindViewById<TextView>(Resource.Id.no_users_found).Text = JargonManager.TRANSFER_NOUSERSFOUNDONNETWORK;

            _view.FindViewById<TextView>(Resource.Id.diagnostic_steps).Text = JargonManager.TRANSFER_DIAGNOSTICSTEPS;
            _view.FindViewById<TextView>(Resource.Id.diagnostic_step1).Text = JargonManager.TRANSFER_DIAGNOSTICSTEP1;
            _view.FindViewById<TextView>(Resource.Id.device_name).Text = GFApp.Current.DeviceManager.GetWiFiName();
            // Shows the step-two text, then a space, then the device's IP address.
            _view.FindViewById<TextView>(Resource.Id.diagnostic_step2).Text = $"{JargonManager.TRANSFER_DIAGNOSTICSTEP2} {GFApp.Current.DeviceManager.GetIPAddress()}";

            _view.FindViewById<Button>(Resource.Id.disableOTbutton).Click += disableOTButton_Click;
            _view.FindViewById<Button>(Resource.Id.add_by_ip_button).Click += addByIPButton_Click;
        }

        private void peers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Collection changes may be raised off the UI thread, so the rebuild is posted to it.
            // By the time it runs the fragment may have lost its activity, hence the null check.
            Threads.InvokeToUIThread(() =>
            {
                if (Activity != null && _peers != null)
                {
                    // The whole adapter is replaced on each change rather than updated in place.
                    ListAdapter = new TransferSeperatedListAdapter_Obsolete(Activity, _peers);
                }
            });
        }

        private void disableOTButton_Click(object sender, EventArgs e)
        {
            try
            {
                _view.FindViewById<ProgressBar>(Resource.Id.offlineTransferProgress).Visibility = ViewStates.Visible;
                // Disabling the button blocks a second disable call until the result re-enables it
                // or replaces the fragment.
                _view.FindViewById<Button>(Resource.Id.disableOTbutton).Enabled = false;
                _asyncHelper.DisableOfflineTransfer();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void addByIPButton_Click(object sender, EventArgs e)
        {
            var dialog = AddUserByIPDialog.NewInstance();
            dialog.Show(Activity.FragmentManager, "dialog");
        }

        public override void OnListItemClick(ListView l, View v, int position, long id)
        {
            try
            {
                var selectedItem = ListAdapter.GetItem(position);
                // Rows that are not a PeerWrapper are ignored.
                var selectedPeerWrapper = selectedItem as TransferAdapter_Obsolete.PeerWrapper;
                if (selectedPeerWrapper != null)
                {
                    ITransferTargetViewModel selectedPeer = selectedPeerWrapper.Peer;
                    var navigationService = Services.Get<NavigationManager>();
                    var parameters = navigationService.GetPageParameters(NavigationManager.Page.FormTransfer) as FormTransferParams;
                    // The form id comes from the parameters of the FormTransfer page, so the
                    // transfer screen must have been opened with FormTransferParams.
                    var dialog = ConfirmTransferDialog.NewInstance(selectedPeer as Peer, parameters.Form.Id.ToString());
                    dialog.Show(Activity.FragmentManager, "confirmTransferDialog");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private class AsyncHelper
        {
            public WeakReference<Action<ObservableRangeCollection<ITransferTargetViewModel>>> AfterServiceManagerLoad { get; set; }
            public WeakReference<Action<OfflineTransferManagerStates>> AfterDisableOfflineTransfer { get; set; }

            public async void DoServiceManagerLoad()
            {
                try
                {
                    // The value is discarded; only the read of the ServiceManager property happens
                    // before the transfer manager is used.
                    var _ = GFApp.ServiceManager;                    

                    if (AfterServiceManagerLoad != null && AfterServiceManagerLoad.TryGetTarget(out var target))
                    {
                        // Hands over the manager's Peers collection itself; the fragment keeps it
                        // and listens to its changes.
                        target(Services.Get<OfflineTransferManagerBase>().Peers);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            public async void DisableOfflineTransfer()
            {
                try
                {
                    var _ = GFApp.ServiceManager;

                    // Started from the click handler, this await resumes on the UI thread, so the
                    // callback can update views.
                    var newState = await Services.Get<OfflineTransferManagerBase>().DisableOfflineTransfer();

                    if (AfterDisableOfflineTransfer != null && AfterDisableOfflineTransfer.TryGetTarget(out var target))
                    {
                        target(newState); 
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    if (AfterDisableOfflineTransfer != null && AfterDisableOfflineTransfer.TryGetTarget(out var failTarget))
                    {
                        // Reporting DisableFail on an exception makes the fragment hide the
                        // progress bar, re-enable the button and show the failure alert.
                        failTarget(OfflineTransferManagerStates.DisableFail);
                    }
                }
            }
        }
    }
}
