using Mobile.Core.Adapters;

namespace Mobile.Core.Clients;

/// <summary>
/// Asks the platform's connection manager through the adapter.
/// </summary>
public class ConnectionClient : IConnectionClient
{
    private readonly IConnectionAdapter _adapter;

    public ConnectionClient(IConnectionAdapter adapter)
    {
        _adapter = adapter;
    }

    public bool IsConnected() => _adapter.IsConnected();

    public bool IsWifiConnected() => _adapter.IsWifiConnected();
}
