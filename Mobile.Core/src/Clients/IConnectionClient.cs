/*
 * Declares synchronous checks for general and Wi-Fi connectivity, the same shape as
 * IConnectionAdapter.
 */
namespace Mobile.Core.Clients;

public interface IConnectionClient
{
    bool IsConnected();
    bool IsWifiConnected();
}
