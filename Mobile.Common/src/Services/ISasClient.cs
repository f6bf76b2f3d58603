using Mobile.Common.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Common.Services
{
    /// <summary>
    /// Gets and caches shared access signatures; ClearCache forces fresh ones.
    /// </summary>
    public interface ISasClient
    {
        Task InitCache(CancellationToken cancellationToken = default);
        Task<SharedAccessSignature> GetFilesSas(CancellationToken cancellationToken = default);
        Task<SharedAccessSignature> GetDataSourcesSas(CancellationToken cancellationToken = default);

        void ClearCache();
    }
}
