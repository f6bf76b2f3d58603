using System.Net;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Utilities;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Models;
using Mobile.Common.Services;
using Mobile.Common.Sync;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Clients;
using Mobile.Core.Exceptions;
using Mobile.Core.Services;
using Newtonsoft.Json;

namespace Mobile.Core.Sync;

public class IncrementalSync : IIncrementalSync
{
    private readonly ILogger<IncrementalSync> _logger;
    private readonly IEventBroker _eventBroker;
    private readonly IApimClient _apimClient;
    private readonly ISessionManager _sessionManager;

    private readonly IDeviceService _deviceService;
    private readonly IAccountService _accountService;
    private readonly IFormService _formService;
    private readonly ITemplateService _templateService;
    private readonly ITagService _tagService;
    private readonly IFolderService _folderService;
    private readonly IUserService _userService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IGroupService _groupService;
    private readonly IItemCollectionService _itemCollectionService;
    private readonly IDataSourceService _dataSourceService;

    private readonly ISyncService _syncService;
    private readonly ISignalRClient _signalRClient;
    
    public IncrementalSync(ILogger<IncrementalSync> logger
        , IEventBroker eventBroker
        , IApimClient apimClient
        , ISessionManager sessionManager
        , IDeviceService deviceService
        , IAccountService accountService
        , IFormService formService
        , ITemplateService templateService
        , ITagService tagService
        , IFolderService folderService
        , IUserService userService
        , IUserSettingsService userSettingsService
        , IGroupService groupService
        , IItemCollectionService itemCollectionService
        , IDataSourceService dataSourceService
        , ISyncService syncService
        , ISignalRClient signalRClient)
    {
        _logger = logger;
        _apimClient = apimClient;
        _eventBroker = eventBroker;
        _sessionManager = sessionManager;

        _deviceService = deviceService;
        _accountService = accountService;
        _formService = formService;
        _templateService = templateService;
        _tagService = tagService;
        _folderService = folderService;
        _userService = userService;
        _userSettingsService = userSettingsService;
        _groupService = groupService;
        _itemCollectionService = itemCollectionService;
        _dataSourceService = dataSourceService;
        
        _syncService = syncService;
        _signalRClient = signalRClient;
    }

    private bool _isProcessingResourceChanges;

    private bool _newChanges; // if process resource changes gets something after acknowledging, set this to true so it'll fire off the downloads again when it's done
    
    private bool _isDownloading;
    private readonly object _isDownloadingLock = new();
    
    public bool IsRunning
    {
        get
        {
            lock (_isDownloadingLock)
            {
                // Reading _isProcessingResourceChanges under this lock does not order it, because
                // it is written outside the lock.
                return _isProcessingResourceChanges || _isDownloading;
            }
        }
    }

    /// <summary>
    /// This clears the flags without taking the lock, so calling it while a loop is running lets a
    /// second download loop start.
    /// </summary>
    public void Reset()
    {
        _isProcessingResourceChanges = false;
        _isDownloading = false;
        _newChanges = false;
    }

    public async Task<SyncResult> Run(IEnumerable<ResourceChangeDto>? changes = null, CancellationToken cancellationToken = default)
    {
        // We can't just quit halfway through, so this is the 'safe' way to do it.
        cancellationToken.ThrowIfStopping();
        
        var result = new SyncResult();
        
        // When the new sync is off, an empty result with Success false is returned and nothing is
        // processed.
        if (!_syncService.UseNewSync())
            return result;

        if (_syncService.IsReloggingIn())
        {
            _syncService.SetReloggingIn(false);
            _syncService.SetOkToShowUi(true);
        }
        
        _eventBroker.UpdateSyncText(Client.Core.BusinessLayer.JargonManager.SYNC_GETTINGRESOURCECHANGES, 0, 0);

        result = await RunProcessResourceChanges(changes, cancellationToken);
        // Downloads run only after changes were processed and acknowledged without error.
        if (result.Success)
        {
            // This must be set before RunDownloadResources, because a concurrent download loop
            // checks it to decide whether to repeat.
            _newChanges = true;
            result = await RunDownloadResources(cancellationToken);
        }
        
        return result;
    }

    private async Task<SyncResult> RunProcessResourceChanges(IEnumerable<ResourceChangeDto>? changes = null,
        CancellationToken cancellationToken = default)
    {
        // We can't just quit halfway through, so this is the 'safe' way to do it.
        cancellationToken.ThrowIfStopping();
        
        var result = new SyncResult();
        
        _isProcessingResourceChanges = true;

        try
        {
            var sessionInfo = await _sessionManager.GetSessionInfo();
            // Without a device id there is nothing to fetch against, so a full sync from the
            // beginning is requested and Success stays false.
            if (sessionInfo.DeviceId == null)
            {
                _eventBroker.Emit(new ExecuteSyncEvent
                {
                    SyncType = ExecuteSyncType.Full
                });
                return result;
            }

            await ProcessResourceChanges(changes, sessionInfo.DeviceId.Value, cancellationToken);
            result.Success = true;
        }
        catch (StoppingException)
        {
            // This is fine
        }
        catch (NetworkLostException)
        {
            result.NetworkError = true;
        }
        catch (DeviceRevokedException)
        {
            _eventBroker.Emit<DeviceRevokedEvent>();
        }
        catch (CurrentUserRemovedException)
        {
            _eventBroker.Emit<DeviceRevokedEvent>();
        }
        catch (DeviceNotFoundException)
        {
            _eventBroker.Emit(new ExecuteSyncEvent
            {
                SyncType = ExecuteSyncType.Full
            });
        }
        catch (FullSyncRequiredException)
        {
            _eventBroker.Emit(new ExecuteSyncEvent
            {
                SyncType = ExecuteSyncType.Full,
                TriggeredBy = SyncTrigger.IncrementalSync
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Incremental sync (process resource changes) unhandled exception");
            _eventBroker.Emit(new SyncEndedEvent(SyncStatusStates.SyncFail));
            result.UnhandledException = true;
        }
        finally
        {
            // This flag is cleared even on failure so IsRunning cannot stay true.
            _isProcessingResourceChanges = false;
        }

        return result;
    }
    
    private async Task<SyncResult> RunDownloadResources(CancellationToken cancellationToken = default)
    {
        var result = new SyncResult();
        
        // Only one download loop may run at a time. A caller that finds one already running
        // returns a result with Success false and relies on the running loop to pick up its
        // changes.
        lock (_isDownloadingLock)
        {
            if (_isDownloading)
                return result;            
            _isDownloading = true;
        }

        try
        {
            // _newChanges is set to true by Run before every download pass, so a Run that comes in
            // while another is downloading makes the running loop go round again instead of
            // starting a second download.
            do
            {
                _newChanges = false;
                await _syncService.DownloadAllResources(cancellationToken);
            } while (_newChanges);
         
            _eventBroker.Emit(new SyncEndedEvent(SyncStatusStates.SyncSuccess));
            result.Success = true;
        }
        catch (StoppingException)
        {
            // This is fine
        }
        catch (NetworkLostException)
        {
            result.NetworkError = true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Incremental sync (download resources) - unhandled exception");
            _eventBroker.Emit(new SyncEndedEvent(SyncStatusStates.SyncFail));
            result.UnhandledException = true;
        }
        finally
        {
            _isDownloading = false;
        }
        
        return result;
    }

    private async Task ProcessResourceChanges(IEnumerable<ResourceChangeDto>? changes, Guid deviceId, CancellationToken cancellationToken)
    {
        // Only fetch if there are no changes passed in
        changes ??= await GetResourceChanges(deviceId, cancellationToken);
        
        if (!changes.Any())
            return;
        
        // All the changes from the server are utc, so we need to flag it 
        changes.SetDatesAsUtc();
        
        // Stopping is checked only between resource types, so each type is either fully applied or
        // not started.
        cancellationToken.ThrowIfStopping();
        ProcessAccountSettingChanges(changes);
        
        cancellationToken.ThrowIfStopping();       
        await ProcessAccountFeatureChanges(changes);

        cancellationToken.ThrowIfStopping();
        await ProcessFormChanges(changes);

        cancellationToken.ThrowIfStopping();
        ProcessFolderChanges(changes);

        cancellationToken.ThrowIfStopping();
        ProcessTemplateChanges(changes);

        cancellationToken.ThrowIfStopping();
        ProcessTagChanges(changes);

        cancellationToken.ThrowIfStopping();
        await ProcessUserChanges(changes);

        cancellationToken.ThrowIfStopping();
        ProcessUserSettingChanges(changes);

        cancellationToken.ThrowIfStopping();
        ProcessGroupChanges(changes);

        cancellationToken.ThrowIfStopping();
        ProcessItemCollectionChanges(changes);

        cancellationToken.ThrowIfStopping();
        await ProcessDataSourceChanges(changes);

        cancellationToken.ThrowIfStopping();
        ProcessDataSourceRowChanges(changes);

        cancellationToken.ThrowIfStopping();
        _eventBroker.UpdateSyncText(Client.Core.BusinessLayer.JargonManager.SYNC_INPROGRESS, 0, 0);

        await Acknowledge(changes, cancellationToken);
    }

    private async Task<IEnumerable<ResourceChangeDto>> GetResourceChanges(Guid deviceId, CancellationToken cancellationToken)
    {
        IncrementalSyncResponseDto result;
        try
        {
            var device = _deviceService.GetDevice();
            result = await _apimClient.Post<IncrementalSyncResponseDto>("SyncService", "sync/incremental", device, cancellationToken);
        }
        catch (HttpException httpEx)
        {
            // check if it's a device_not_found specifically.
            string? errorCode = null;
            try
            {
                // A response body that is not valid JSON leaves errorCode null, so the original
                // HttpException is rethrown unchanged.
                errorCode = httpEx.ResponseContent?.FromJson<ErrorContentDto>()?.ErrorCode;
            }
            catch (JsonException)
            {
            }

            if (httpEx.StatusCode == HttpStatusCode.NotFound && errorCode == "device_not_found")
                throw new DeviceNotFoundException(deviceId);
            
            if (httpEx.StatusCode == HttpStatusCode.BadRequest && errorCode == "full_sync_required")
                throw new FullSyncRequiredException(deviceId);
            
            throw;
        }

        // A null Revoked is treated as not revoked.
        if (result.Revoked ?? false)
            throw new DeviceRevokedException(deviceId);

        _syncService.ShowUpdateAlert(result.Update);
        _deviceService.SaveMaxDeviceData(result.MaxDevices);
        // Features in the fetch response are saved before the changes are processed, so a sync
        // switch found in them takes effect during this run.
        await SaveAccountFeatures(result.Client?.Features);

        return result.ResourceChanges;
    }
    
    private async Task Acknowledge(IEnumerable<ResourceChangeDto> changes, CancellationToken cancellationToken)
    {
        // Only acknowledge acknowledgable properties
        var acks = changes.Select(x => new AcknowledgeResourceDto
        {
            ResourceId = x.ResourceId,
            ResourceType = x.ResourceType,
            Operation = x.Operation,
            TimeStamp = x.TimeStamp
        });
        
        var callApi = true;
        // if the signalRclient is connected, we can acknowledge via signalR
        if (_signalRClient.State == HubConnectionState.Connected)
        {
            try
            {
                await _signalRClient.AcknowledgeResourceChanges(acks, cancellationToken);
                callApi = false; // we don't need to call the api anymore
            }
            catch (Exception e)
            {
                _logger.LogWrappedError("Error acknowledging resource changes via SignalR - falling back to using API", e);
            }
        }
        
        if(callApi)
        {
            try
            {
                await _apimClient.Post("SyncService", "sync/acknowledge", acks, cancellationToken);
            }
            catch (HttpException e)
            {
                // it's ok if it fails. it'll just reprocess
                _logger.LogWarning(e, "Error acknowledging resource changes via API - changes will be reprocessed on next sync.");
            }
        }
    }

    /// <summary>
    /// ProcessResourceChanges awaits this, so any exception it throws reaches the handlers in
    /// RunProcessResourceChanges. It selects only the
    /// newest AccountFeatures change by TimeStamp.
    /// </summary>
    private async Task ProcessAccountFeatureChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var latest = allChanges.Where(x => x.ResourceType == "AccountFeatures").OrderByDescending(x => x.TimeStamp).FirstOrDefault();
        if (latest != null)
        {
            var features = latest.ToAccountFeatures(_logger);
            await SaveAccountFeatures(features);
        }
    }

    // This is only used to receive setting changes
    private void ProcessAccountSettingChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var settingChanges = GetChangeType(allChanges, "AccountSettings");
        if (!settingChanges.Any())
            return;
        
        var settingsDic = settingChanges.ToAccountSettings(_logger);
        _accountService.SaveSettings(settingsDic);
    }

    private async Task ProcessFormChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "Form");

        if (!changes.Any())
            return;

        // Save Adds & Mods
        var forms = changes.Where(x => x.Operation is "add" or "modify").ToFormDbos(_logger);
        _formService.SaveMinimalForms(forms);

        var transferredFormIds = new List<Guid>();
        var deleteIds = new List<Guid>();
        
        // The form change. If the change only has a form id, then it's a normal delete. if there's
        // data and transferred away == true, then it's a transferred away delete.
        // We need to split these two groups up
        foreach (var change in changes.Where(x => x.Operation == "delete"))
        {
            if (!change.TryGetId(_logger, out var id))
                continue;
            
            // A delete counts as a transfer only when its Data parses as FormChangeDto with
            // TransferredAway true. Missing or unparseable data falls back to a soft delete
            // instead of being skipped.
            if (change.Data is null || 
                !change.TryGetData<FormChangeDto>(_logger, out var formData) ||
                !formData.TransferredAway)
            {
                // soft delete in the next method 
                deleteIds.Add(id);
                continue;
            }

            // hard delete in the next method 
            transferredFormIds.Add(id);
        }

        // Do the Deletes
        await _formService.HardDeleteForms(transferredFormIds);
        _formService.SoftDeleteForms(deleteIds);

        // One event carries every deleted id, both hard and soft, so listeners refresh once per
        // batch.
        if (transferredFormIds.Any() || deleteIds.Any())
        {
            // only tell it to update one time, and tell it all the form ids that should be updated
            var ids = new List<Guid>();
            ids.AddRange(transferredFormIds);
            ids.AddRange(deleteIds);
            _eventBroker.Emit(new FormsDownloadedEvent
            {
                UpdatedIds = ids
            });
        }
    }

    private void ProcessTemplateChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "Template");
        if (!changes.Any())
            return;
       
        var addTemplates = changes.Where(x => x.Operation == "add").ToTemplateDbos(_logger);
        var updateTemplates = changes.Where(x => x.Operation == "modify").ToTemplateDbos(_logger);
        var deleteChanges = changes.Where(x => x.Operation == "delete");
        var deleteIds = new List<Guid>();
        foreach (var delete in deleteChanges)
        {
            if (Guid.TryParse(delete.ResourceId, out var id))
                deleteIds.Add(id);
        }

        // Adds and modifies are saved together, but the event below still reports them separately.
        _templateService.SaveMinimalTemplates(addTemplates.Concat(updateTemplates));
        _templateService.DeleteTemplates(deleteIds);

        _eventBroker.Emit(new TemplatesChangedEvent
        {
            Adds = addTemplates,
            Updates = updateTemplates,
            Deletes = deleteIds
        });
    }

    private void ProcessTagChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "Tag");
        if (!changes.Any())
            return;

        var changesToSave = changes.Where(x => x.Operation is "add" or "modify");
        var tagsDbos = changesToSave.ToTagDbos(_logger);
        _tagService.Save(tagsDbos);

        var changesToDelete = changes.Where(x => x.Operation is "delete");
        // Guid.Parse throws on a ResourceId that is not a GUID. That exception goes to the general
        // handler and fails the sync, whereas templates use TryParse and skip such ids.
        _tagService.DeleteTags(changesToDelete.Select(x => Guid.Parse(x.ResourceId)));
    }

    private void ProcessFolderChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "Folder");
        if (!changes.Any())
            return;

        var changesToSave = changes.Where(x => x.Operation is "add" or "modify");
        var folderDbos = changesToSave.ToFolderDbos(_logger);
        _folderService.SaveFolders(folderDbos);

        var changesToDelete = changes.Where(x => x.Operation is "delete");
        _folderService.DeleteFolders(changesToDelete.Select(x => Guid.Parse(x.ResourceId)));
        // Templates in deleted folders are moved to the root using the same set of ids as the
        // folder delete.
        _templateService.MoveTemplatesToRoot(changesToDelete.Select(x => Guid.Parse(x.ResourceId)));
    }

    private async Task ProcessUserChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "User");
        if (!changes.Any())
            return;
        
        var changesToSave = changes.Where(x => x.Operation is "add" or "modify");
        var dbos = changesToSave.ToUserDbos(_logger);
        _userService.Save(dbos);

        var changesToDelete = changes.Where(x => x.Operation is "delete");
        var deletes = changesToDelete.ToList();
        
        var info = await _sessionManager.GetSessionInfo();

        if (deletes.Any())
        {
            // if an admin deletes the currently logged-in user, we can't let it keep going.
            if (deletes.Any(x => x.ResourceId == info.UserId.ToString()))
            {
                throw new CurrentUserRemovedException(info.UserId);
            }
            
            _userService.Delete(deletes.Select(x => Guid.Parse(x.ResourceId)));    
        }

        // update the sync service user in case this wasn't the normal update
        // to the current user (scim update, firstname/lastname change)
        var user = dbos.FirstOrDefault(x => x.Id == info.UserId);
        if (user != null)
        {
            _syncService.SetCurrentUser(user);
        }
    }

    private void ProcessUserSettingChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        // The incremental sync service only returns 1 user setting change.
        var userSetting = GetChangeType(allChanges, "UserSettings").FirstOrDefault();
        if (userSetting == null)
            return;
        
        // if what is local is newer than what's coming from the server, we'll assume it
        // doesn't yet know about what's local and return. there was an issue where the sync
        // was overwriting a recent upload from the app.
        var local = _userSettingsService.GetUserSettings();
        // If either local signature date or initials date is later than the server change, the
        // server change is ignored so a recent local upload is not overwritten. A null local date
        // never compares greater, so it does not block the update.
        if (local.SignatureUpdatedDate > userSetting.TimeStamp ||
            local.InitialsUpdatedDate > userSetting.TimeStamp)
            return;
        
        // This is the old way of handling signature/initials change.
        // We already have the immageId with the SignatureUpdatedDate change event, but we don't know what user the image
        // is for, so we force a full user settings download.
        local.SignatureUpdatedDate = null;
        local.InitialsUpdatedDate = null;
        local.DownloadRequired = true;
        _userSettingsService.OverwriteUserSettings(local);
    }

    private void ProcessGroupChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "Group");
        if (!changes.Any())
            return;

        // Save Adds & Modifies
        var changesToSave = changes.Where(x => x.Operation is "add" or "modify");
        _groupService.Save(changesToSave.ToGroupDbos(_logger));
    
        // Save Deletes
        var changesToDelete = changes.Where(x => x.Operation is "delete");
        _groupService.Delete(changesToDelete.Select(x => Guid.Parse(x.ResourceId)));
    }
    
    private void ProcessItemCollectionChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "ItemCollection");
        if (!changes.Any())
            return;
        
        // Save Adds & Modifies
        var changesToSave = changes.Where(x => x.Operation is "add" or "modify");
        _itemCollectionService.SaveMinimal(changesToSave.ToItemCollectionDbos(_logger));

        var changesToDelete = changes.Where(x => x.Operation is "delete");
        _itemCollectionService.DeleteItemCollections(changesToDelete.Select(x => Guid.Parse(x.ResourceId)));
    }

    private async Task ProcessDataSourceChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "DataSource");
        if (!changes.Any())
            return;

        var changesToSave = changes.Where(x => x.Operation is "add" or "modify").ToList();
        var changesToDelete = changes.Where(x => x.Operation is "delete").ToList();
        
        var dataSourceDbos = changesToSave.ToDataSourceDbos(_logger);
        _dataSourceService.SaveMinimalDataSources(dataSourceDbos);
        var deleteIds = changesToDelete.Select(x => Guid.Parse(x.ResourceId));
        await _dataSourceService.DeleteDataSources(deleteIds);
    }

    private void ProcessDataSourceRowChanges(IEnumerable<ResourceChangeDto> allChanges)
    {
        var changes = GetChangeType(allChanges, "DataSourceRow");
        if (!changes.Any())
            return;
        
        var dataSources = new List<DataSourceDbo>();
        foreach (var change in changes)
        {
            if (!change.TryGetId(_logger, out var id))
                continue;

            // Data sources that are not copied locally don't need their rows downloaded
            var local = _dataSourceService.GetMainDbDataSource(id);
            // A data source with no local record (null) is still queued. Only one that is known
            // and has CopyLocal false is skipped.
            if (local?.CopyLocal == false)
                continue;

            var dataSource = dataSources.FirstOrDefault(x => x.Id.ToString() == change.ResourceId);
            if (dataSource == null)
            {
                // Set the sync date 0.1 seconds before the update, so it gets all rows
                dataSources.Add(new DataSourceDbo
                {
                    Id = Guid.Parse(change.ResourceId),
                    RowsSyncDate = change.TimeStamp.AddMilliseconds(-100).ToDbDate()
                });
                continue;
            }

            // Rows are marked from the earliest change time seen per data source, so a later
            // change never moves the date forward. Example: changes at 10:00:05 then 10:00:02
            // (arriving out of order) end at 10:00:02, while the first one alone gives 10:00:04.9.
            if (DateTime.Parse(dataSource.RowsSyncDate) <= change.TimeStamp) continue;
            
            // Othwerwise the sync date needs to go back to exactly the change date so it gets all rows
            dataSource.RowsSyncDate = change.TimeStamp.ToDbDate();
        }
        
        _dataSourceService.SetRowsToNeedDownloading(dataSources);
    }

    // This is saved as features, but it's really exactly the same thing we were getting in account settings
    private async Task SaveAccountFeatures(IDictionary<string, object>? features)
    {
        if (features == null)
            return;
        
        // We're not actually using this as a feature, but it's the way we turn it on/off
        // So we need to make sure we're not saving to the feature table,
        // and also clean up anything that might have gotten in there
        // previously
        var newSync = features.FirstOrDefault(x => x.Key?.ToLower() == "newsync");
        // FirstOrDefault on a dictionary returns a default pair with a null Key when nothing
        // matches, so a blank key means the entry was not found.
        if (!string.IsNullOrWhiteSpace(newSync.Key))
            features.Remove(newSync);

        var newDataSourceSync = features.FirstOrDefault(x => x.Key?.ToLower() == "newdatasourcesync");
        if (!string.IsNullOrWhiteSpace(newDataSourceSync.Key))
            features.Remove(newDataSourceSync);

        // Unlike the checks above, this does not guard against a null Key. A true or false value
        // starts or stops the SignalR client, and the key is left in the dictionary so it is still
        // saved as a feature.
        var syncSignalR = features.FirstOrDefault(x => x.Key.ToLower() == "syncsignalr");
        if (syncSignalR.Value is bool syncSignalREnabled)
        {
            if (syncSignalREnabled)
            {
                await _signalRClient.Start();
            }
            else
            {
                await _signalRClient.Stop();
            }
        }

        // Only save features if changed (maybe account overwriting settings weren't actually included at all)
        if (features.Any())
        {
            _accountService.SaveFeatures(features);
            _eventBroker.Emit<FeaturesChangedEvent>();
        }
    }

    private IEnumerable<ResourceChangeDto> GetChangeType(IEnumerable<ResourceChangeDto> allChanges, string changeType)
    {
        // every resource gets checked to see if there's a more recent change to it later in the dataset.
        // If there is, we don't process that first change, so the final result only contains the latest change of each individual object.
        var result = new List<ResourceChangeDto>();

        // Changes are sorted by TimeStamp before deduplicating, so when two changes share a
        // ResourceId the later one replaces the earlier wherever it sat in the input. The result
        // is one change per resource in ascending time order.
        IOrderedEnumerable<ResourceChangeDto> changes = allChanges.Where(x => x.ResourceType == changeType).OrderBy(x => x.TimeStamp);
        foreach (var change in changes)
        {
            // The lookup is linear over the result, so deduplicating n changes of one type costs
            // O(n²) comparisons.
            var existing = result.FirstOrDefault(x => x.ResourceId == change.ResourceId && x.ResourceType == change.ResourceType);
            if (existing != null)
            {
                result.Remove(existing);
            }
             
            result.Add(change);
        }

        return result;
    }
}
