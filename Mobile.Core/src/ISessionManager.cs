/*
 * Declares session access: session info and access token asynchronously, and synchronous URIs for
 * an APIM service by name and for the sync service.
 */
using System.Threading.Tasks;

namespace Mobile.Core;

public interface ISessionManager
{
    Task<SessionInfo> GetSessionInfo();
    Task<string> GetAccessToken();
    System.Uri GetApimBaseAddress(string serviceName);
    System.Uri GetSyncServiceUrl();
}
