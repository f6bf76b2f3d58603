/*
 * Answers connectivity questions through MAUI's Connectivity API. HasConnection counts Unknown as
 * connected, so it returns false only for None, Local and ConstrainedInternet.
 */
using System;
using System.Linq;
using Microsoft.Maui.Networking;
using Mobile.UI;
using Client.Core.ServiceAccessLayer;

namespace Mobile.UI.Common.Managers
{
    public class UIConnectionManager : ConnectionManagerBase
    {
        public override bool HasConnection()
        {
            return Connectivity.Current.NetworkAccess == NetworkAccess.Internet || Connectivity.Current.NetworkAccess == NetworkAccess.Unknown;
        }

        public override bool IsConnectedToWifi()
        {
            // True whenever any active profile is Wi-Fi, even if other profiles are active too.
            return Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
        }
    }
}
