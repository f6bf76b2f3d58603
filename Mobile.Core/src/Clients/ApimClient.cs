using System.Net.Http.Headers;
using DrabeRia.Common.Utilities;
using Mobile.Core.Exceptions;

namespace Mobile.Core.Clients;

/// <summary>
/// Calls the services behind APIM with the current access token. A failed call throws
/// HttpException, or NetworkLostException when the device is offline.
/// </summary>
public class ApimClient : IApimClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ISessionManager _sessionManager;
    private readonly IConnectionClient _connectionClient;

    public ApimClient(IHttpClientFactory httpClientFactory, ISessionManager sessionManager, IConnectionClient connectionClient)
    {
        _httpClientFactory = httpClientFactory;
        _sessionManager = sessionManager;
        _connectionClient = connectionClient;
    }

    public async Task<T> Get<T>(string serviceName, string url, CancellationToken cancellationToken = default) where T : class =>
        await Send(serviceName, client => client.Get<T>(url, cancellationToken));

    public async Task<T> Post<T>(string serviceName, string url, object payload, CancellationToken cancellationToken = default) where T : class =>
        await Send(serviceName, client => client.Post<T>(url, payload, cancellationToken));

    public async Task Post(string serviceName, string url, object payload, CancellationToken cancellationToken = default) =>
        await Send(serviceName, client => client.Post(url, payload, cancellationToken));

    public async Task Put(string serviceName, string url, object payload, CancellationToken cancellationToken = default) =>
        await Send(serviceName, client => client.Put(url, payload, cancellationToken));

    public async Task<T> Put<T>(string serviceName, string url, object payload, CancellationToken cancellationToken = default) where T : class =>
        await Send(serviceName, client => client.Put<T>(url, payload, cancellationToken));

    private async Task<T> Send<T>(string serviceName, Func<HttpClient, Task<T>> call)
    {
        var client = _httpClientFactory.CreateClient(nameof(IApimClient));
        // Relative urls are resolved under the service's base path, so it has to end with a slash.
        client.BaseAddress = new Uri(_sessionManager.GetApimBaseAddress(serviceName).ToString().TrimEnd('/') + "/");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _sessionManager.GetAccessToken());
        try
        {
            return await call(client);
        }
        catch (Exception e) when (e is not OperationCanceledException && !_connectionClient.IsConnected())
        {
            // Same offline mapping as FileClient, so syncs see a lost network rather than a
            // service error.
            throw new NetworkLostException(e.Message, e);
        }
    }
}
