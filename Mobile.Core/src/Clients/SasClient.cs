/*
 * Keeps the files and data-sources shared access signatures in memory. Each is fetched from its
 * service through the APIM client only when it is missing, has no expiration, or has expired.
 * InitCache fetches both up front, and the Get methods refresh when needed and then return copies
 * of four fields. ClearCache forces the next Get to fetch again.
 */
using System.Net;
using DrabeRia.Common.Utilities;
using Mobile.Common.Models;
using Mobile.Common.Services;
using Mobile.Core.Data.Dtos;

namespace Mobile.Core.Clients;

/// <summary>
/// Client for retrieving SAS
/// </summary>
public class SasClient : ISasClient
{
    private readonly IApimClient _apimClient;

    public SasClient(IApimClient apimClient)
    {
        _apimClient = apimClient;
    }

    // Cached access credentials.
    private SharedAccessSignature _filesSas;
    /// <summary>
    /// Null until first fetched, and again after ClearCache.
    /// </summary>
    private SharedAccessSignature _dataSourcesSas;

    public async Task InitCache(CancellationToken cancellationToken = default)
    {
        // Files are fetched first, then data sources; if the first fetch throws, the second is
        // never attempted.
        await RefreshFilesSas(cancellationToken);
        await RefreshDataSourcesSas(cancellationToken);
    }

    /// <summary>
    /// Return new instance of SharedAccessSignature with non-sensitive data copied from cache data.
    /// </summary>
    public async Task<SharedAccessSignature> GetFilesSas(CancellationToken cancellationToken = default)
    {
        await RefreshFilesSas(cancellationToken);
        // Builds a new object on each call, so callers that change it do not affect the cached
        // signature.
        var response = new SharedAccessSignature
        {
            Account = _filesSas.Account,
            Container = _filesSas.Container,
            Signature = _filesSas.Signature,
            Expiration = _filesSas.Expiration
        };
        return response;
    }

    /// <summary>
    /// Return new instance of SharedAccessSignature with non-sensitive data copied from cache data.
    /// </summary>
    public async Task<SharedAccessSignature> GetDataSourcesSas(CancellationToken cancellationToken = default)
    {
        await RefreshDataSourcesSas(cancellationToken);
        var response = new SharedAccessSignature
        {
            Account = _dataSourcesSas.Account,
            Container = _dataSourcesSas.Container,
            Signature = _dataSourcesSas.Signature,
            Expiration = _dataSourcesSas.Expiration
        };
        return response;
    }

    public void ClearCache()
    {
        _filesSas = null;
        _dataSourcesSas = null;
    }

    private async Task RefreshFilesSas(CancellationToken cancellationToken)
    {
        // A signature with no expiration is fetched again on every call. Otherwise it is reused
        // until the current UTC time passes Expiration.
        if (_filesSas == null || _filesSas.Expiration == null || DateTimeOffset.UtcNow > _filesSas.Expiration)
        {
            var result = await _apimClient.Get<SharedAccessSignatureWrapper>("FileService", "files/sas", cancellationToken);
            // Any status other than 200 throws, with the whole response serialized as JSON in the
            // inner exception, and the cache keeps its previous value.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw new HttpException(result.StatusCode, "Error getting files SAS",
                    new Exception("result = " + result.ToJson()));
            }
            _filesSas = result.Data;
        }
    }

    private async Task RefreshDataSourcesSas(CancellationToken cancellationToken)
    {
        if (_dataSourcesSas == null || _dataSourcesSas.Expiration == null || DateTimeOffset.UtcNow > _dataSourcesSas.Expiration)
        {
            // The response object itself is stored as the signature, not unwrapped from a Data
            // property as the files signature is.
            _dataSourcesSas = await _apimClient.Get<SharedAccessSignature>("DataSourceService", "datasources/sync/datasources/sas", cancellationToken);
        }
    }
}
