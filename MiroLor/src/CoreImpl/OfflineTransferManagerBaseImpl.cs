/*
 * Implements the Android side of offline form transfer: advertising this device and finding peers
 * over multicast DNS, plus the confirm and result hooks handed to the base class. StartDiscovery
 * takes a Wi-Fi multicast lock, which Android requires for receiving multicast packets, and starts
 * the jmDNS helper with a listener that reports peer changes to the base class's AddPeer and
 * RemovePeer. StopDiscovery releases the lock and stops the helper. The lock and helper are fields
 * shared by the two methods, and StopDiscovery tolerates either being null.
 */
using System.Threading;
using System.Threading.Tasks;
using Client.Core.ServiceAccessLayer;
using Android.Content;
using MiroLor;
using Android.OS;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Android.Net;
using Android.Net.Wifi;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.OfflineTransfer;
using Client.Core.ServiceAccessLayer.OfflineTransfer.Messages;
using Client.Core.BusinessLayer;
using System.IO.Compression;
using Com.Draberia.Jmdns;
using Android.Util;
using Android.App;
using System;

namespace MiroLor.CoreImpl
{
    public class OfflineTransferManagerBaseImpl : OfflineTransferManagerBase
    {
        /// <summary>
        /// Tag passed to CreateMulticastLock for the lock taken in StartDiscovery.
        /// </summary>
        public const String ServiceLockName = "DrabeRiaSharing";

        private WifiManager.MulticastLock multicastLock;
        private Helper helper;

        /// <summary>
        /// An incoming form is accepted or refused in OfflineTransferConfirmDialog; how a transfer
        /// ended is shown as a toast.
        /// </summary>
        public OfflineTransferManagerBaseImpl() : base(ConfirmIncomingForm, state => Services.Get<NotificationManager>().ShowToast(null, state))
        {
        }

        /// <summary>
        /// The dialog is created first so OkOrCancel points at its source, and that Task is taken
        /// before the show is posted to the UI thread; the await ends when the user answers, or
        /// throws TaskCanceledException when the token or a newer prompt cancels it.
        /// </summary>
        static async Task<bool> ConfirmIncomingForm(string formName, string senderName, CancellationToken cancelToken)
        {
            var dialog = OfflineTransferConfirmDialog.NewInstance(formName, senderName, cancelToken);
            var answer = OfflineTransferConfirmDialog.OkOrCancel.Task;
            Threads.InvokeToUIThread(() => dialog.Show(GFApp.CurrentActivity.FragmentManager, "OfflineTransferConfirmDialog"));
            return await answer;
        }

        protected async override Task<OfflineTransferManagerStates> StartDiscovery(DiscoveryInfo di, int port)
        {
            string serviceName = di.Id.ToString();
            var returnState = OfflineTransferManagerStates.EnableSuccess;

            WifiManager wifi = (WifiManager)GFApp.Current.ApplicationContext.GetSystemService(Context.WifiService);

            multicastLock = wifi.CreateMulticastLock(ServiceLockName);
            // Reference counted: each Acquire needs a matching Release before the lock is actually
            // let go.
            multicastLock.SetReferenceCounted(true);
            multicastLock.Acquire();

            // launch jmDNS which will run the listening/discovery system
            helper = new Helper();
            // Helper.Start returns null on success; any other return value is logged and reported
            // as EnableFail.
            var r = helper.Start("_draberia._tcp.local.", ServiceName, port, String.Format("'Id={0}", di.Id), new HelperListener() { Manager = this }, true, GFApp.Current.DeviceManager.GetIPAddress(), "DrabeRiaJmDNS");
            if (r == null)
            {
                returnState = OfflineTransferManagerStates.EnableSuccess;
            }
            else
            {
                Logger.Log(LogLevel.Info, "Failed to startDiscovery " + r);
                returnState = OfflineTransferManagerStates.EnableFail;
            }

            // No asynchronous work happens here, so the returned task is already complete.
            return await Task.FromResult(returnState);
        }

        /// <summary>
        /// Only PeerInfoChanged and PeerInfoRemoved update the manager; PeerInfoAdded just logs, so
        /// a peer reaches the base class when its info is reported as changed.
        /// </summary>
        public class HelperListener : Java.Lang.Object, IHelperListener
        {
            /// <summary>
            /// Set when the listener is created in StartDiscovery; the changed and removed handlers
            /// dereference it.
            /// </summary>
            public OfflineTransferManagerBaseImpl Manager { get; set; }
            public void PeerInfoAdded(PeerInfo p0)
            {
                Log.Debug("OTMBI", "PeerInfoAdded " + p0.Name + " " + p0.Host);
            }
            public void PeerInfoChanged(PeerInfo peerInfo)
            {
                Log.Debug("OTMBI", "PeerInfoChanged " + peerInfo.Name + " " + peerInfo.Host);
                Manager.AddPeer(peerInfo.Host, peerInfo.Port, peerInfo.Description);
            }
            public void PeerInfoRemoved(PeerInfo peerInfo)
            {
                Log.Debug("OTMBI", "PeerInfoChanged " + peerInfo.Name + " " + peerInfo.Host);
                Manager.RemovePeer(peerInfo.Host, peerInfo.Port, peerInfo.Description);
            }
        }

        protected async override Task<OfflineTransferManagerStates> StopDiscovery()
        {
            var rState = OfflineTransferManagerStates.DisableSuccess;

            try
            {
                // The field is nulled after release, so a second StopDiscovery does not release
                // the lock again.
                if (multicastLock != null)
                {
                    multicastLock.Release();
                    multicastLock = null;
                }

                if (helper != null)
                {
                    // As with Start, a non-null result from Stop means failure.
                    if (helper.Stop() != null)
                    {
                        rState = OfflineTransferManagerStates.DisableFail;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
                // Any exception, including one from Release, is reported as DisableFail.
                rState = OfflineTransferManagerStates.DisableFail;
            }

            return await Task.FromResult(rState);
        }
    }
}
