/*
 * Keeps locally stored item collections in step with the template service through the item
 * collection repository. Login data replaces every stored record, while later saves and deletes
 * forward only non-empty input. GetItemCollectionsToDownload reads from the repository a list of
 * ids of the kind DownloadItemCollections accepts. DownloadItemCollections passes the ids to the
 * downloader, whose per-batch callback posts each batch of ids to the service, sets the returned
 * dates as UTC, stores the results with DownloadRequired cleared and reports progress through the
 * event broker.
 */
using System.Diagnostics.CodeAnalysis;
using Client.Core.BusinessLayer;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Common.Events;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;
using Mobile.Core.Helpers;

namespace Mobile.Core.Services;

public class ItemCollectionService : IItemCollectionService
{
    private readonly ILogger _logger;
    private readonly IEventBroker _eventBroker;
    private readonly IItemCollectionRepository _itemCollectionRepository;
    private readonly IDownloader _downloader;
    private readonly IApimClient _apimClient;

    public ItemCollectionService(
        ILogger<ItemCollectionService> logger,
        IEventBroker eventBroker,
        IItemCollectionRepository itemCollectionRepository,
        IDownloader downloader,
        IApimClient apimClient)
    {
        _logger = logger;
        _eventBroker = eventBroker;
        _itemCollectionRepository = itemCollectionRepository;
        _downloader = downloader;
        _apimClient = apimClient;
    }

    public void AddAfterLogin(IEnumerable<ItemCollectionDbo> itemCollections)
    {
        if (itemCollections.Any() == false) return;

        // Deleting before inserting makes the login data replace whatever was stored, and the
        // empty check above means empty login data leaves the existing rows untouched.
        _itemCollectionRepository.DeleteAll();
        _itemCollectionRepository.BulkInsert(itemCollections);
    }

    public void SaveMinimal(IEnumerable<ItemCollectionDbo> itemCollections)
    {
        if (itemCollections.Any() == false) return;
        
        _itemCollectionRepository.SaveMinimal(itemCollections);
    }

    public void Save(IEnumerable<ItemCollectionDbo> itemCollections)
    {
        if (itemCollections.Any() == false) return;

        _itemCollectionRepository.Save(itemCollections);
    }

    public void DeleteItemCollections(IEnumerable<Guid> itemCollectionIds)
    {
        if (itemCollectionIds.Any() == false) return;

        _itemCollectionRepository.Delete(itemCollectionIds);
    }

    public IEnumerable<Guid> GetItemCollectionsToDownload()
    {
        return _itemCollectionRepository.GetItemCollectionsToDownload();
    }

    public async Task DownloadItemCollections(
        IEnumerable<Guid> itemCollectionIds,
        CancellationToken cancellationToken = default)
    {
        if (itemCollectionIds.Any() == false) return;

        // Counted once up front so that every progress message has the same total, for example 250
        // ids gives a tally out of 250 across all batches.
        var total = itemCollectionIds.Count();

        // The lambda receives one batch of ids and a state object from the downloader, and the
        // string labels the work.
        await _downloader.DownloadBatches(
            "Item Collections",
            itemCollectionIds,
            async (ids, state) =>
            {
                try
                {
                    var batchRequest = new ItemCollectionBatchRequestDto
                    {
                        Ids = ids
                    };

                    var dtos = await _apimClient.Post<IEnumerable<ItemCollectionDto>>(
                       "TemplateService", "itemcollections/getbatch", batchRequest, cancellationToken);
                    
                    // Dates are set as UTC before the DTOs are converted and stored.
                    dtos.SetDatesAsUtc();
                    
                    // Saving happens before progress is reported, so the tally counts only
                    // collections that were stored.
                    SaveItemCollections(dtos);

                    // The count comes from the DTOs returned, not the ids requested, so ids
                    // missing from a response leave the tally below total.
                    state.UpdateStatus(dtos.Count(), tally =>
                    {
                        _eventBroker.UpdateSyncText(JargonManager.SYNC_DOWNLOADINGITEMCOLLECTIONS, tally, total);
                    });

                    // Checked only after the batch is saved and reported, so stopping keeps the
                    // finished batch.
                    cancellationToken.ThrowIfStopping();
                }
                catch (HttpException e)
                {
                    // Only HttpException is caught here: the failed batch is logged with its ids
                    // as JSON and the lambda completes normally, while any other exception
                    // propagates.
                    _logger.LogWrappedError("Error downloading item collections batch.", $"IDS = {ids.ToJson()}", e);
                }
            },
            cancellationToken);
    }

    [SuppressMessage("ReSharper", "ParameterTypeCanBeEnumerable.Local")]
    private void SaveItemCollections(IEnumerable<ItemCollectionDto> dtos)
    {
        var dbos = new List<ItemCollectionDbo>();

        foreach (var dto in dtos)
        {
            var dbo = dto.ToDbo();

            // Each DTO here came back from the download request, and the flag is set to false on
            // every record before the single repository save below.
            dbo.DownloadRequired = false;

            dbos.Add(dbo);
        }

        _itemCollectionRepository.Save(dbos);
    }
}
