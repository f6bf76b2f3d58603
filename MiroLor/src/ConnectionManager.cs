/*
 * Answers connectivity questions for the shared connection logic using Android system services
 * reached through the stored context: whether any active network is connected, and whether Wi-Fi
 * is enabled and associated with a network.
 */
using Android.Content;
using Android.Net;
using Client.Core.BusinessLayer;
using System.Net.NetworkInformation;
using Android.Net.Wifi;
using Client.Core.ServiceAccessLayer;

namespace MiroLor
{
    public class ConnectionManager : ConnectionManagerBase
    {
        Context context;

        public ConnectionManager(Context context)
        {
            this.context = context;
        }

        public override bool HasConnection()
        {
            var manager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            NetworkInfo activeConnection = manager.ActiveNetworkInfo;
            // No active network gives false rather than an error.
            return (activeConnection != null) && activeConnection.IsConnected;
        }

        public override bool IsConnectedToWifi()
        {
            var manager = (WifiManager)context.GetSystemService(Context.WifiService);
            if (manager.IsWifiEnabled)
            {
                var connectionInformation = manager.ConnectionInfo;
                // Android reports NetworkId -1 when Wi-Fi is on but not associated with a network,
                // so that case counts as not connected.
                if (connectionInformation.NetworkId == -1)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }

}
