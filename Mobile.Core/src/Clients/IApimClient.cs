/*
 * Declares calls to named APIM services: GET returning a T, and POST and PUT with a payload either
 * returning a T or nothing, all accepting an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Clients;

public interface IApimClient
{
    Task<T> Get<T>(string serviceName, string url, CancellationToken cancellationToken = default) where T : class;
    Task<T> Post<T>(string serviceName, string url, object payload, CancellationToken cancellationToken = default) where T : class;
    Task Post(string serviceName, string url, object payload, CancellationToken cancellationToken = default);
    Task Put(string serviceName, string url, object payload, CancellationToken cancellationToken = default);
    Task<T> Put<T>(string serviceName, string url, object payload, CancellationToken cancellationToken = default) where T : class;
}
