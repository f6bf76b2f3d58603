/*
 * Declares synchronous checks for any network connection and for a Wi-Fi connection.
 */
namespace Mobile.Core.Adapters;

public interface IConnectionAdapter
{
    bool IsConnected();
    bool IsWifiConnected();
}
