/*
 * Synchronises data source definitions and their rows from a remote API or blob storage into local
 * storage, with an older repository pair or a newer per-data-source database chosen by two boolean
 * settings. DownloadDataSources fetches definitions and flags which sources need rows, then
 * DownloadDataSourceRows pages rows in for those flags. UseNewDataSourceSync is re-read on each
 * call rather than cached, so a settings change between calls switches the path. The download
 * callbacks rethrow StoppingException and NetworkLostException and log other errors. After
 * changes, UI cache entries are removed by data source name and DataSourcesDownloadedEvent is
 * emitted.
 */
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Core.Adapters;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;
using Mobile.Core.Exceptions;
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Client.Core.BusinessLayer;

namespace Mobile.Core.Services;

/// <summary>
/// Public methods are mostly thin routing to the old or new repository; the private section holds
/// the download and save logic.
/// </summary>
public class DataSourceService : IDataSourceService
{
    #region Constructor and Private Variables

    private readonly ILogger _logger;
    private readonly IEventBroker _eventBroker;
    private readonly IDataSourceRepository _dataSourceRepository;
    private readonly INewDataSourceRepository _newDataSourceRepository;
    private readonly IDataSourceRowRepository _dataSourceRowRepository;
    private readonly IDownloader _downloader;
    private readonly IApimClient _apimClient;
    private readonly ISettingsRepository _settingsRepository;
    private readonly IDataSourceBlobClient _dataSourceBlobClient;
    private readonly IDataSourceAdapter _adapter;

    public DataSourceService(ILogger<DataSourceService> logger, IEventBroker eventBroker, IDataSourceRepository dataSourceRepository,
        IDataSourceRowRepository dataSourceRowRepository, IDownloader downloader, IApimClient apimClient, ISettingsRepository settingsRepository,
        INewDataSourceRepository newDataSourceRepository, IDataSourceBlobClient dataSourceBlobClient, IDataSourceAdapter adapter)
    {
        _logger = logger;
        _eventBroker = eventBroker;
        _dataSourceRepository = dataSourceRepository;
        _dataSourceRowRepository = dataSourceRowRepository;
        _apimClient = apimClient;
        _settingsRepository = settingsRepository;
        _newDataSourceRepository = newDataSourceRepository;
        _dataSourceBlobClient = dataSourceBlobClient;
        _adapter = adapter;
        _downloader = downloader;
        // Set once at construction, before any download call uses the downloader.
        _downloader.BatchSize = 20;
    }

    #endregion

    #region Public

    /// <summary>
    /// Both settings must be true; a missing setting counts as false, so NewSync true with
    /// NewDataSourceSync unset gives false.
    /// </summary>
    public bool UseNewDataSourceSync()
    {
        var newSync = _settingsRepository.GetBoolSetting("NewSync") ?? false;

        var newDataSourceSync = _settingsRepository.GetBoolSetting("NewDataSourceSync") ?? false;

        var result = newDataSourceSync && newSync;

        return result;
    }

    public DataSourceDbo? GetMainDbDataSource(Guid id)
    {
        return _newDataSourceRepository.GetMainDbDataSource(id);
    }

    public string? GetName(Guid id)
    {
        return _newDataSourceRepository.GetMainDbDataSource(id)?.Name;
    }

    public DataSourceRowDbo? GetRow(string dataSourceName, Guid rowId)
    {
        return _newDataSourceRepository.GetRow(dataSourceName, rowId);
    }

    public DataSourceRowDbo? GetRowByKeyValue(string dataSourceName, string keyValue)
    {
        return _newDataSourceRepository.GetRowByKeyValue(dataSourceName, keyValue);
    }

    public IEnumerable<string> GetRowKeys(string dataSourceName, string? indexName = null, string? searchText = null, string? filterSql = null,
        int limit = 500)
    {
        return _newDataSourceRepository.GetRowKeys(dataSourceName, indexName, searchText, filterSql, limit);
    }

    /// <summary>
    /// Mutates the passed DBOs in place before they are saved, and only when the new sync is off.
    /// </summary>
    public void SaveMinimalForFullSync(IEnumerable<DataSourceDbo> dataSources)
    {
        if (!dataSources.Any()) return;

        var usingNewSync = UseNewDataSourceSync();

        if (!usingNewSync)
        {
            // If NOT already using new sync/no new database and has copy local make sure row download is required
            foreach (var dbo in dataSources.Where(x => x.CopyLocal))
            {
                dbo.DownloadRowsRequired = true;
            }
        }

        _newDataSourceRepository.SaveMinimalForFullSync(dataSources);
    }

    public void SaveMinimalDataSources(IEnumerable<DataSourceDbo> dataSources)
    {
        if (!dataSources.Any()) return;

        _dataSourceRepository.SaveMinimal(dataSources);
    }

    /// <summary>
    /// The old repositories are cleared for every id whatever the mode; an empty input returns
    /// before any event is emitted.
    /// </summary>
    public async Task DeleteDataSources(IEnumerable<Guid> dataSourceIds)
    {
        if (!dataSourceIds.Any()) return;
        _dataSourceRepository.Delete(dataSourceIds);
        _dataSourceRowRepository.DeleteAllRowsForDataSources(dataSourceIds);

        if (UseNewDataSourceSync())
        {
            // Each database is deleted on its own so one failing id is logged and the rest are
            // still removed.
            foreach (var dataSourceId in dataSourceIds)
            {
                try
                {
                    await _newDataSourceRepository.DeleteDataSourceDataBase(dataSourceId);
                }
                catch (Exception e)
                {
                    _logger.LogWrappedError("Error deleting DataSource from disk.", e);
                }
            }
        }

        // Emitted after deletion so listeners refresh even though nothing was downloaded.
        _eventBroker.Emit<DataSourcesDownloadedEvent>();
    }

    /// <summary>
    /// The new-sync branch is awaited while the old repository call is synchronous; the flag set
    /// here is what GetDataSourcesToDownloadRowsFor later reads.
    /// </summary>
    public async Task SetRowsToNeedDownloading(IEnumerable<DataSourceDbo> dataSources)
    {
        if (!dataSources.Any()) return;
        if (UseNewDataSourceSync())
        {
            await _newDataSourceRepository.SetToRowsNeedDownloading(dataSources);
        }
        else
        {
            _dataSourceRepository.SetToRowsNeedDownloading(dataSources);
        }
    }

    /// <summary>
    /// Returns data sources whose definitions need fetching, from whichever repository the current
    /// mode uses.
    /// </summary>
    public IEnumerable<DataSourceDbo> GetDataSourcesToDownload()
    {
        if (!UseNewDataSourceSync())
        {
            return _dataSourceRepository.GetDataSourcesToDownload();
        }

        return _newDataSourceRepository.GetDataSourcesToDownload();
    }

    public async Task<IEnumerable<DataSourceRowsSyncDate>> GetDataSourcesToDownloadRowsFor()
    {
        if (UseNewDataSourceSync())
        {
            return await _newDataSourceRepository.GetDataSourcesToDownloadRowsFor();
        }
        else
        {
            return _dataSourceRepository.GetDataSourcesToDownloadRowsFor();
        }
    }

    /// <summary>
    /// On new sync, sources with a newer blob are handled first, then the list is re-read so
    /// sources the blob pass marked as not needing download are skipped before the remaining ones
    /// go to APIM.
    /// </summary>
    public async Task DownloadDataSources(CancellationToken cancellationToken = default)
    {
        var dataSourcesToDownload = GetDataSourcesToDownload();

        if (UseNewDataSourceSync())
        {
            await DownloadDataSourcesFromBlob(dataSourcesToDownload.Where(x => x.NewBlobAvailable), cancellationToken);

            dataSourcesToDownload = GetDataSourcesToDownload();

            await DownloadDataSourcesFromApim(dataSourcesToDownload.Where(x => !x.NewBlobAvailable), cancellationToken);
        }
        else
        {
            await DownloadDataSourcesFromApim(dataSourcesToDownload, cancellationToken);
        }
    }

    /// <summary>
    /// Returns the ids whose rows were fetched without error; a failed source contributes
    /// Guid.Empty, which is filtered out at the end.
    /// </summary>
    public async Task<IEnumerable<Guid>> DownloadDataSourceRows(CancellationToken cancellationToken = default)
    {
        // Look for datasources with row download flags set
        var toDownload = await GetDataSourcesToDownloadRowsFor();
        if (!toDownload.Any()) return [];

        // Counted once up front so every progress update reports against the same total.
        var total = toDownload.Count();

        // Download row data for datasources
        var completed = await _downloader.Download("Data Source Rows", toDownload,
            async (item, state) =>
            {
                // Guid.Empty marks a failure so the downloader's result list stays one entry per
                // item.
                var result = Guid.Empty;
                try
                {
                    // The private overload logs its own errors before rethrowing, which is why the
                    // general catch below stays empty.
                    await DownloadDataSourceRows(item, cancellationToken);
                    result = item.DataSourceId;
                }
                catch (StoppingException)
                {
                    throw;
                }
                catch (NetworkLostException)
                {
                    throw;
                }
                // We ignore this error
                catch (Exception)
                {
                    // Continue, we already logged it.
                }

                // Runs for failed items too, so progress always reaches the total even when some
                // sources fail.
                state.UpdateStatus(1, tally => _eventBroker.UpdateSyncText(JargonManager.SYNC_SYNCINGDATASOURCES, tally, total));
                return result;
            },
            cancellationToken);

        _eventBroker.Emit<DataSourcesDownloadedEvent>();
        // Only successful ids are returned, after the event has been emitted.
        return completed.Where(x => x != Guid.Empty);
    }

    public void DeleteRows(IEnumerable<Guid> ids)
    {
        if (!ids.Any()) return;
        _dataSourceRowRepository.DeleteDataSourceRows(ids);
    }

    public void DeleteAllRowsForDataSources(IEnumerable<Guid> dataSourceIds)
    {
        _dataSourceRowRepository.DeleteAllRowsForDataSources(dataSourceIds);
    }

    /// <summary>
    /// The UI cache is keyed by name, so the id is turned into a name after the database is
    /// deleted.
    /// </summary>
    public async Task DeleteDataSourceDataBase(Guid id)
    {
        await _newDataSourceRepository.DeleteDataSourceDataBase(id);
        var name = GetName(id);
        _adapter.RemoveFromUiCache(name);
    }

    public async Task DeleteDataSourceDataBases(IEnumerable<Guid> ids)
    {
        if (!ids.Any()) return;

        foreach (var id in ids)
        {
            await DeleteDataSourceDataBase(id);
        }
    }

    /// <summary>
    /// Goes straight to the repository; no UI cache entries are removed here.
    /// </summary>
    public async Task DeleteAllDataSourceDatabases()
    {
        await _newDataSourceRepository.DeleteAllDataSources();
    }

    public void RemoveFromUiCache(Guid id)
    {
        var name = GetName(id);
        _adapter.RemoveFromUiCache(name);
    }

    public void RemoveFromUiCache(IEnumerable<Guid> ids)
    {
        if (!ids.Any()) return;
        foreach (var id in ids)
        {
            RemoveFromUiCache(id);
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// Converts downloaded DTOs, saves them, clears rows or databases for sources that are not
    /// copy-local, and flags which sources need their rows fetched.
    /// </summary>
    private async Task SaveDatasources(IEnumerable<DataSourceDto> dtos)
    {
        var rowsNeedDownloadingIds = new List<DataSourceDbo>();
        var dbos = new List<DataSourceDbo>();

        foreach (var dto in dtos)
        {
            var dbo = dto.ToDbo();
            // The definition has just been fetched, so it no longer needs downloading.
            dbo.DownloadRequired = false;
            dbos.Add(dbo);

            // The stored record decides whether rows must be fetched: no record means a new source
            // and it is always flagged.
            var currentDbDataSource = _newDataSourceRepository.GetMainDbDataSource(dto.Id);

            // If already exists (and not newly flagged as copy local) and is copy local then do not flag as downloadRequired
            if (currentDbDataSource is not null)
            {
                // Existing copy-local source: rows are already kept, so no flag. Existing
                // non-copy-local source switching to copy-local: flagged. Existing and still not
                // copy-local: no flag.
                if (currentDbDataSource.CopyLocal)
                {
                    continue;
                }

                // If the incoming data is not flagged as copy local then there are no rows to download
                if (dto.CopyLocal != true)
                {
                    continue;
                }
            }

            rowsNeedDownloadingIds.Add(dbo);
        }

        // Evaluated lazily when DeleteDataSourceDataBases enumerates it; every incoming source
        // with CopyLocal false is included, existing or not.
        var idsNoLongerNeeded = dbos.Where(x => !x.CopyLocal).Select(x => x.Id);

        if (UseNewDataSourceSync())
        {
            // Delete any no longer needed databases
            await DeleteDataSourceDataBases(idsNoLongerNeeded);
        }
        else
        {
            // Delete any no longer needed rows
            DeleteAllRowsForDataSources(dbos.Where(x => !x.CopyLocal).Select(x => x.Id));
        }

        // Save datasources
        _dataSourceRepository.Save(dbos);
        // Runs after the save so the flags apply to records that now exist.
        if (UseNewDataSourceSync())
        {
            // Flag any that need rows updated
            await _newDataSourceRepository.SetToRowsNeedDownloading(rowsNeedDownloadingIds);
        }
        else
        {
            // Flag any that need rows updated
            _dataSourceRepository.SetToRowsNeedDownloading(rowsNeedDownloadingIds);
        }

        // Remove from any caches, just to be safe
        RemoveFromUiCache(dbos.Select(x => x.Id));
    }

    /// <summary>
    /// Picks which sources actually need their blob fetched, marks the rest as not needing
    /// download, then fetches the chosen ones in one blob client call.
    /// </summary>
    private async Task DownloadDataSourcesFromBlob(IEnumerable<DataSourceDbo> dataSources, CancellationToken cancellationToken = default)
    {
        if (!dataSources.Any()) return;

        var ids = new List<Guid>();

        // First, check that we actually need to download it.
        foreach (var dataSource in dataSources)
        {
            try
            {
                var current = await _newDataSourceRepository.GetById(dataSource.Id);

                // If doesn't exist or no date provided then download it.
                if (current == null || !DateTime.TryParse(dataSource.LastUpdatedDate, out var utcIncomingDate))
                {
                    ids.Add(dataSource.Id);
                    continue;
                }

                // If the date from the coming data is newer than we already have then we should download it.
                if (!DateTime.TryParse(current.LastUpdatedDate, out var utcExistingDate) || utcIncomingDate > utcExistingDate)
                {
                    ids.Add(dataSource.Id);
                    continue;
                }

                // Assuming all the other checks above pass we also need to check if the rows differ. This is to avoid fetching a large
                // file again that has the same set of rows in it but has the UpdatedDate set to something new. It's okay really if this
                // happens and a placeholder datasource is overwritten with a whole source, but it would be fetching a big file using
                // unnecessary bandwidth.

                if (!DateTime.TryParse(dataSource.RowsSyncDate, out var incomingRowsSyncDate))
                {
                    ids.Add(dataSource.Id);
                    continue;
                }

                // Compared with the incoming rows date: only a later incoming rows date triggers a
                // download, otherwise the source is marked as not needing one.
                var existingRowsSyncDate = _newDataSourceRepository.GetLatestRowsDate(dataSource.Id);

                if (incomingRowsSyncDate > existingRowsSyncDate)
                {
                    ids.Add(dataSource.Id);
                    continue;
                }

                // Reached only when every check finds the local copy current, so the flag is
                // cleared without fetching.
                _newDataSourceRepository.SetToNotNeedDownloading(dataSource.Id);
            }
            catch (Exception e)
            {
                // Always ensure we process all incoming data sources and just log errors if necessary, so we don't leave some in a bad state
                // where they continually get skipped on syncs.
                _logger.LogWrappedError("SQL error - setup for downloading datasource from blob.", $"DataSource ID = {dataSource.Id}", e);
            }
        }

        // Now, call our normal download routine
        if (!ids.Any()) return;

        // Progress starts at zero of the selected count before the blob fetch begins.
        _eventBroker.UpdateSyncText(JargonManager.SYNC_DOWNLOADINGDATASOURCES, 0, ids.Count);

        await _dataSourceBlobClient.DownloadBlobs(ids, cancellationToken);
    }

    /// <summary>
    /// Requests definitions from the API in batches, saves each batch through SaveDatasources and
    /// reports progress by how many definitions came back.
    /// </summary>
    private async Task DownloadDataSourcesFromApim(IEnumerable<DataSourceDbo> dataSources, CancellationToken cancellationToken = default)
    {
        if (!dataSources.Any()) return;

        // Lazy projection; it is enumerated again by Count and by the downloader.
        var ids = dataSources.Select(x => x.Id);

        var total = ids.Count();

        // Batch downloads to keep from  failing serialization asynchronously (on the sending side)
        await _downloader.DownloadBatches("Data Sources", ids,
            async (batch, state) =>
            {
                try
                {
                    var datasources = await _apimClient.Post<IEnumerable<DataSourceDto>>(
                        "DataSourceService",
                        "datasources/batch",
                        new DataSourceBatchRequestDto { DataSourceIds = batch }, cancellationToken);

                    // Dates are converted to UTC before saving so stored and compared dates share
                    // one kind.
                    datasources.SetDatesAsUtc();

                    await SaveDatasources(datasources);
                    // Checked only after the batch is saved, so a stop request takes effect
                    // between batches rather than mid-save.
                    cancellationToken.ThrowIfStopping();
                    state.UpdateStatus(datasources.Count(), tally => _eventBroker.UpdateSyncText(JargonManager.SYNC_DOWNLOADINGDATASOURCES, tally, total));
                }
                catch (StoppingException)
                {
                    throw;
                }
                catch (NetworkLostException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // A failed batch is logged with its ids and skipped; later batches still run.
                    _logger.LogWrappedError("Error downloading data sources batch.", $"Data Source IDS = {batch.ToJson()}", e);
                }
            },
            cancellationToken);
    }

    /// <summary>
    /// Pages rows for one source until a short or empty page, saving live rows and deleting rows
    /// marked deleted, then marks the source's rows as downloaded.
    /// </summary>
    private async Task DownloadDataSourceRows(DataSourceRowsSyncDate data, CancellationToken cancellationToken = default)
    {
        // Set up row download parameters
        var page = 1;
        // Also the full-page threshold: with 1200 rows, pages of 500, 500 and 200 are fetched and
        // the loop stops after the 200; with exactly 1000, a third empty page ends it through the
        // break.
        var numRows = 500; // One of the OData params
        var newDatasourceSync = UseNewDataSourceSync();
        var dataSourceId = data.DataSourceId;

        DateTime? afterDate = null;

        // If the stored rows date cannot be parsed, afterDate stays null and the first request
        // passes an empty afterDate.
        if (DateTime.TryParse(data.RowsSyncDate, out var dt))
        {
            afterDate = dt.ToUniversalTime();
        }

        IEnumerable<DataSourceRowDto> dtos;

        do
        {
            try
            {
                string path;

                // Paging or unlimited fetch? That is the question.
                if (newDatasourceSync)
                {
                    // New sync uses a date cursor instead of page numbers; the round-trip "o"
                    // format keeps the full UTC timestamp in the query.
                    path = $"datasources/sync/datasources/{dataSourceId}/rows?numRows={numRows}&afterDate={afterDate?.ToString("o")}";
                    dtos = await _apimClient.Get<IEnumerable<DataSourceRowDto>>("DataSourceService", path, cancellationToken);
                }
                else
                {
                    // Old sync uses page numbers; page increments only here, so it is unused on
                    // the new path.
                    path = $"datasourcerows?dataSourceId={dataSourceId}&pageNumber={page++}&pageSize={numRows}";
                    var results = await _apimClient.Get<PagingResultDto<DataSourceRowDto>>("DataSourceService", path, cancellationToken);
                    dtos = results.Items;
                }

                // Save/Delete rows.
                if (!dtos.Any())
                {
                    break;
                }

                // Rows without a DeletedDate are stored; rows with one are removed below, so one
                // response can both add and delete.
                var rows = dtos.Where(x => x.DeletedDate == null).SetDatesAsUtc().ToDbos();

                if (rows.Any())
                {
                    if (newDatasourceSync)
                    {
                        _newDataSourceRepository.SaveDataSourceRows(dataSourceId, rows);
                    }
                    else
                    {
                        _dataSourceRowRepository.SaveDataSourceRows(rows);
                    }
                }

                var idsToDelete = dtos.Where(x => x.DeletedDate != null).Select(x => x.Id);

                if (idsToDelete.Any())
                {
                    if (newDatasourceSync)
                    {
                        _newDataSourceRepository.DeleteDataSourceRows(dataSourceId, idsToDelete);
                    }
                    else
                    {
                        _dataSourceRowRepository.DeleteDataSourceRows(idsToDelete);
                    }
                }

                cancellationToken.ThrowIfStopping();

                // Update the date to fetch from
                afterDate = dtos.LastOrDefault()?.LastUpdatedDate;
            }
            catch (StoppingException)
            {
                throw;
            }
            catch (NetworkLostException)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.LogWrappedError("Error downloading data source rows", $"Data Source ID = {dataSourceId}", e);
                // Rethrown after logging so the caller counts this source as failed; the
                // rows-downloaded flag below is then not set and the source is picked up again on
                // a later sync.
                throw;
            }
        }
        while (dtos.Count() >= numRows);

        // A final stop check before the source is marked complete, so a stopped download is not
        // recorded as finished.
        cancellationToken.ThrowIfStopping();

        if (newDatasourceSync)
        {
            _newDataSourceRepository.SetAsRowsDownloaded(dataSourceId);
        }
        else
        {
            _dataSourceRepository.SetAsRowsDownloaded(dataSourceId);
        }

        // The cached UI data for this source is dropped by name so the next read uses the newly
        // stored rows.
        var name = GetName(dataSourceId);
        _adapter.RemoveFromUiCache(name);
    }

    #endregion
}
