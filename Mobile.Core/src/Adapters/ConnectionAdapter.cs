/*
 * Reports network and Wi-Fi status by forwarding to the connection manager, resolved from the
 * service locator on each call.
 */
using Client.Core;
using Client.Core.ServiceAccessLayer;

namespace Mobile.Core.Adapters;

public class ConnectionAdapter : IConnectionAdapter
{
    private ConnectionManagerBase _connectionManager => Client.Core.Helpers.Services.Get<ConnectionManagerBase>();

    public bool IsConnected() => _connectionManager.HasConnection();

    public bool IsWifiConnected() => _connectionManager.IsConnectedToWifi();
}
