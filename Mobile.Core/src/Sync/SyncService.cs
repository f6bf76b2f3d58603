using DrabeRia.Common.Contracts.Template.Dtos;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Common.Sync;
using Mobile.Core.Adapters;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;
using Mobile.Core.Services;

namespace Mobile.Core.Sync;

/// <summary>
/// The steps the syncs are made of: the sync switches and flags kept on the device, the minimal,
/// recent and full downloads, and the uploads.
/// </summary>
public class SyncService : ISyncService
{
    private readonly ILogger _logger;
    private readonly IEventBroker _eventBroker;
    private readonly ISettingsRepository _settingsRepository;
    private readonly ISyncRepository _syncRepository;
    private readonly IFileRepository _fileRepository;
    private readonly ILocalStorageClient _localStorageClient;
    private readonly IFileSystemClient _fileSystemClient;
    private readonly IFileClient _fileClient;
    private readonly IApimClient _apimClient;
    private readonly IDatabaseService _databaseService;
    private readonly IAccountAdapter _accountAdapter;
    private readonly IAlertAdapter _alertAdapter;
    private readonly ITemplateService _templateService;
    private readonly IFormService _formService;
    private readonly IFolderService _folderService;
    private readonly ITagService _tagService;
    private readonly IGroupService _groupService;
    private readonly IUserService _userService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IItemCollectionService _itemCollectionService;
    private readonly IDataSourceService _dataSourceService;
    private readonly int _maxRecentItems;

    public SyncService(ILogger<SyncService> logger,
        IOptions<AppSettings> appSettings,
        IEventBroker eventBroker,
        ISettingsRepository settingsRepository,
        ISyncRepository syncRepository,
        IFileRepository fileRepository,
        ILocalStorageClient localStorageClient,
        IFileSystemClient fileSystemClient,
        IFileClient fileClient,
        IApimClient apimClient,
        IDatabaseService databaseService,
        IAccountAdapter accountAdapter,
        IAlertAdapter alertAdapter,
        ITemplateService templateService,
        IFormService formService,
        IFolderService folderService,
        ITagService tagService,
        IGroupService groupService,
        IUserService userService,
        IUserSettingsService userSettingsService,
        IItemCollectionService itemCollectionService,
        IDataSourceService dataSourceService)
    {
        _logger = logger;
        _eventBroker = eventBroker;
        _settingsRepository = settingsRepository;
        _syncRepository = syncRepository;
        _fileRepository = fileRepository;
        _localStorageClient = localStorageClient;
        _fileSystemClient = fileSystemClient;
        _fileClient = fileClient;
        _apimClient = apimClient;
        _databaseService = databaseService;
        _accountAdapter = accountAdapter;
        _alertAdapter = alertAdapter;
        _templateService = templateService;
        _formService = formService;
        _folderService = folderService;
        _tagService = tagService;
        _groupService = groupService;
        _userService = userService;
        _userSettingsService = userSettingsService;
        _itemCollectionService = itemCollectionService;
        _dataSourceService = dataSourceService;
        _maxRecentItems = appSettings.Value.MaxRecentItems;
    }

    /// <summary>
    /// A missing or unparsable setting counts as off, here and for the other switches below.
    /// </summary>
    public bool UseNewSync() => _settingsRepository.GetBoolSetting("NewSync") ?? false;

    public bool UseSignalR() => _settingsRepository.GetBoolSetting("SyncSignalR") ?? false;

    public void SetUseNewSync() => _settingsRepository.SaveBoolSetting("NewSync", true);

    public void SetFullSyncPending(bool fullSyncPending) => _syncRepository.SetFullSyncPending(fullSyncPending);

    /// <summary>
    /// Kept in local storage rather than the database, so only a logout resets it.
    /// </summary>
    public void SetFullSyncCompleted(bool isCompleted) => _localStorageClient.SetValue(LocalStorageKey.FullSyncCompleted, isCompleted.ToString());

    /// <summary>
    /// Anything but a stored true, including no value, reads as not completed.
    /// </summary>
    public bool IsFullSyncCompleted() => bool.TryParse(_localStorageClient.GetValue(LocalStorageKey.FullSyncCompleted), out var completed) && completed;

    public bool RanEnoughToDisplayUi() => _settingsRepository.GetBoolSetting(StartupSettings.RanEnoughToDisplayUi) ?? false;

    public void SetCurrentUser(UserDbo user) => _accountAdapter.SetUserInCredentialStore(user);

    public void SetReloggingIn(bool relogin) => _settingsRepository.SaveBoolSetting(StartupSettings.ReloggingIn, relogin);

    public bool IsReloggingIn() => _settingsRepository.GetBoolSetting(StartupSettings.ReloggingIn) ?? false;

    public void ClearDatabase() => _databaseService.ClearDatabase();

    public async Task DeleteAllLocalFiles()
    {
        // Local files go first; if that throws, the data source databases are not deleted.
        await _fileSystemClient.DeleteAllLocalFiles();
        await _dataSourceService.DeleteAllDataSourceDatabases();
    }

    /// <summary>
    /// Forms changed on the device are not on the server yet, so they and their templates are kept
    /// from the full-sync delete.
    /// </summary>
    public void HandleNewFormsPendingFullSync()
    {
        // Run before DeletePending, which would otherwise remove these forms and their templates
        // with the rest.
        _syncRepository.ClearFullSyncForModifiedForms();
        _syncRepository.ClearFullSyncForTemplatesOfModifiedForms();
        _syncRepository.ClearFullSyncForTemplateVersionsOfModifiedForms();
    }

    public void DeletePending() => _syncRepository.DeletePending();

    /// <summary>
    /// The newest forms still to download, at most MaxRecentItems, and the templates they use.
    /// </summary>
    public async Task DownloadRecentResources(CancellationToken cancellationToken = default)
    {
        // A MaxRecentItems of zero or less means no limit. For example, 50 fetches at most the 50
        // newest flagged forms.
        var formIds = _formService.GetFormIdsToDownload(_maxRecentItems > 0 ? _maxRecentItems : null).ToList();
        // Materialised once; the same ids feed the event and the template lookup.
        var downloadedIds = (await _formService.DownloadFullForms(formIds, true, cancellationToken)).ToList();
        // Emitted before templates download, so listeners see the forms first.
        _eventBroker.Emit(new FormsDownloadedEvent { RecentForms = true, UpdatedIds = downloadedIds });

        // A stop request ends the sync here, before the next download starts.
        cancellationToken.ThrowIfStopping();
        // Only templates of the forms just downloaded.
        await _templateService.DownloadFullTemplates(_templateService.GetTemplatesToDownload(downloadedIds), true, cancellationToken);
        _eventBroker.Emit(new TemplatesDownloadedEvent { RecentTemplates = true });
    }

    /// <summary>
    /// Everything flagged for download: forms, templates, item collections, the user's
    /// signatures, data sources and their rows, then the files of templates and forms.
    /// </summary>
    public async Task DownloadAllResources(CancellationToken cancellationToken = default)
    {
        // No limit is passed, so every form still flagged is fetched, including ones the recent
        // pass did not reach.
        var formIds = await _formService.DownloadFullForms(_formService.GetFormIdsToDownload(), false, cancellationToken);
        _eventBroker.Emit(new FormsDownloadedEvent { UpdatedIds = formIds });

        cancellationToken.ThrowIfStopping();
        // Adds versions for forms whose version is not stored yet, before the list of templates to
        // download is taken.
        _templateService.AddMinimalVersionsForFormsMissingVersions();
        await _templateService.DownloadFullTemplates(_templateService.GetTemplatesToDownload(), false, cancellationToken);
        _eventBroker.Emit(new TemplatesDownloadedEvent());

        cancellationToken.ThrowIfStopping();
        await _itemCollectionService.DownloadItemCollections(_itemCollectionService.GetItemCollectionsToDownload(), cancellationToken);

        cancellationToken.ThrowIfStopping();
        await _userSettingsService.DownloadUserSettings(cancellationToken);

        cancellationToken.ThrowIfStopping();
        await _dataSourceService.DownloadDataSources(cancellationToken);
        // Rows are fetched after the data sources are saved.
        await _dataSourceService.DownloadDataSourceRows(cancellationToken);

        cancellationToken.ThrowIfStopping();
        // Files come last, once forms and templates are stored.
        await _templateService.DownloadTemplateDependencies(true, cancellationToken);
        await _formService.DownloadFormDependencies(cancellationToken);
    }

    /// <summary>
    /// At login the lists replace what is stored; on a logged-in full sync they are merged, and
    /// what the server no longer sends is removed later by DeletePending.
    /// </summary>
    public async Task DownloadMinimalResources(MinimalResource source, bool runWhileLoggedIn, CancellationToken cancellationToken = default)
    {
        // Any other source value does nothing.
        switch (source)
        {
            case MinimalResource.TemplateService:
                // Every list is fetched before anything is saved, so a failed or stopped request
                // leaves the stored data unchanged.
                var templates = (await _apimClient.Get<IEnumerable<TemplateDto>>("TemplateService", "templates/sync/templates", cancellationToken)).ToDbos(false);
                var forms = (await _apimClient.Get<IEnumerable<FormDto>>("TemplateService", "templates/sync/forms", cancellationToken)).ToDbos(false);
                var folders = (await _apimClient.Get<IEnumerable<BasicMinimalResourceDto>>("TemplateService", "templates/sync/folders", cancellationToken)).ToFolderDbos();
                var tags = (await _apimClient.Get<IEnumerable<BasicMinimalResourceDto>>("TemplateService", "templates/sync/tags", cancellationToken)).ToTagDbos();
                var itemCollections = (await _apimClient.Get<IEnumerable<BasicMinimalResourceDto>>("TemplateService", "templates/sync/itemcollections", cancellationToken))
                    .Select(x => new ItemCollectionDbo { Id = x.Id, LastUpdatedDate = x.LastUpdatedDate.ToDbDate() }).ToList();
                // Last stop check before anything is written.
                cancellationToken.ThrowIfStopping();

                if (runWhileLoggedIn)
                {
                    _folderService.SaveFolders(folders);
                    _tagService.Save(tags);
                    _itemCollectionService.SaveMinimal(itemCollections);
                    _templateService.SaveMinimalTemplates(templates);
                    _formService.SaveMinimalForms(forms);
                }
                else
                {
                    _folderService.AddAfterLogin(folders);
                    _tagService.AddAfterLogin(tags);
                    _itemCollectionService.AddAfterLogin(itemCollections);
                    _templateService.AddAfterLogin(templates);
                    _formService.AddAfterLogin(forms);
                }

                // Runs after either branch so template folder names follow the folders just saved.
                _templateService.SetFolderNames();
                _templateService.AddMinimalVersionsForFormsMissingVersions();
                // Emitted once, after all saves.
                _eventBroker.Emit<TemplatesChangedEvent>();
                break;
            case MinimalResource.AccountService:
                // Users and groups are both fetched before either is saved.
                var users = await _apimClient.Get<IEnumerable<UserDto>>("AccountService", "users", cancellationToken);
                var groups = await _apimClient.Get<IEnumerable<BasicMinimalResourceDto>>("AccountService", "groups", cancellationToken);
                cancellationToken.ThrowIfStopping();
                _userService.Save(users.ToDbos());
                _groupService.Save(groups.ToGroupDbos());
                break;
            case MinimalResource.DataSourceService:
                var dataSources = await _apimClient.Get<IEnumerable<DataSourceSyncDto>>("DataSourceService", "datasources/sync/datasources", cancellationToken);
                cancellationToken.ThrowIfStopping();
                // Data sources always take the full-sync save; runWhileLoggedIn is not read here.
                _dataSourceService.SaveMinimalForFullSync(dataSources.ToDataSourceDbos());
                break;
        }
    }

    /// <summary>
    /// Returns the number of forms uploaded; the server may have changed them (auto-numbers), so
    /// a positive count asks for a download.
    /// </summary>
    public async Task<int> UploadAllResources(CancellationToken cancellationToken = default)
    {
        // The count covers forms only; deletes, queued actions and user data are not in it.
        var uploaded = await _formService.UploadForms(cancellationToken);

        cancellationToken.ThrowIfStopping();
        await _formService.ProcessDeletedForms(cancellationToken);

        cancellationToken.ThrowIfStopping();
        await _formService.ExecuteFormActions(cancellationToken);

        cancellationToken.ThrowIfStopping();
        await _userService.UploadCurrentUser(cancellationToken);
        await _userSettingsService.UploadUserSettings(cancellationToken);

        return uploaded;
    }

    /// <summary>
    /// Uploads every form file still marked for upload and reports them to the file service. A
    /// file that fails stays marked and is tried again on the next file sync.
    /// </summary>
    public async Task UploadFiles(CancellationToken cancellationToken = default)
    {
        // Read once, so the empty check and the loop see the same files.
        var files = _fileRepository.GetFilesToUpload().ToList();
        if (!files.Any())
        {
            // With nothing to upload, nothing is posted to the file service.
            return;
        }

        var dtos = new List<FileUploadDto>();
        var uploadedFiles = new List<FileDbo>();
        foreach (var file in files)
        {
            // Taken outside the try so the error log can name the file.
            var filename = ConverterAdapter.GetFilename(file);
            try
            {
                var bytes = await _fileSystemClient.GetBytes(filename, FileSystemFolder.Files);
                var url = await _fileClient.UploadFileToBlob(file, filename, bytes, cancellationToken, file.IsFileAttachment);
                cancellationToken.ThrowIfStopping();

                // A null URL counts as not uploaded: the file is left out of the post and stays
                // marked.
                if (url != null)
                {
                    dtos.Add(file.ToDto(url));
                    uploadedFiles.Add(file);
                }
            }
            catch (Exceptions.StoppingException) { throw; }
            catch (Exceptions.NetworkLostException) { throw; }
            catch (Exception e)
            {
                // Other errors are logged and the loop moves on. Stop requests and network loss
                // still end the whole upload.
                _logger.LogWrappedError("Error uploading file", $"Filename = {filename}", e);
            }
        }

        // Posted even when no file got a URL, with an empty list.
        await _apimClient.Post("FileService", "files/sync", dtos, cancellationToken);
        // Only files that got a URL are marked, and only after the post returns; if it throws, all
        // of them stay marked.
        _fileRepository.SetAsUploaded(uploadedFiles);
    }

    public bool IsAutoSyncOnWifiOnly() => _settingsRepository.GetBoolSetting("AutoSyncOnlyOnWifi") ?? false;

    /// <summary>
    /// Saying yes also tells the UI, which then leaves the login sync screen.
    /// </summary>
    public void SetOkToShowUi(bool ok)
    {
        // Saving false emits nothing.
        _settingsRepository.SaveBoolSetting(StartupSettings.RanEnoughToDisplayUi, ok);
        if (ok)
        {
            _eventBroker.Emit<OkToShowUiAfterLoginEvent>();
        }
    }

    /// <summary>
    /// A required update whose date has passed is shown every time. Otherwise the notice is shown
    /// once, then again each time the next step of NotificationCadence (in days) has passed; the
    /// last step repeats. The steps taken are kept in local storage until no update is offered.
    /// </summary>
    public void ShowUpdateAlert(UpdateInfoDto updateInfo)
    {
        // With no update offered and no required date, the stored history is cleared, so a later
        // update starts again from the first notice.
        if (updateInfo == null || (!updateInfo.UpdateAvailable && updateInfo.UpdateRequiredDate == null))
        {
            _localStorageClient.SetValue(MobileConstants.UpdateNotifyStorageKey, null);
            return;
        }

        // Once the required date has passed, the blocking alert shows on every call and the
        // history is left untouched.
        if (updateInfo.UpdateRequiredDate != null && updateInfo.UpdateRequiredDate <= DateTime.UtcNow)
        {
            _alertAdapter.ShowUpdateRequiredAlert(updateInfo.NextVersionOsUpgrade);
            return;
        }

        var notified = _localStorageClient.GetJsonValue<UpdateNotification>(MobileConstants.UpdateNotifyStorageKey);
        // A null cadence counts as empty.
        var cadence = updateInfo.NotificationCadence?.ToList() ?? new List<int>();
        // TimesShown is at least 1 once stored, so the index is never negative. With cadence [1,
        // 3, 7], the wait is 1 day after the first notice, 3 after the second, and 7 after the
        // third and every later one. If the cadence is empty, a notice already shown is not shown
        // again.
        if (notified != null &&
            (!cadence.Any() || DateTime.UtcNow < notified.LastShown.AddDays(cadence[Math.Min(notified.TimesShown, cadence.Count) - 1])))
        {
            return;
        }

        // A future required date gets the required-soon alert; otherwise the plain update alert is
        // shown.
        if (updateInfo.UpdateRequiredDate != null)
        {
            _alertAdapter.ShowUpdateRequiredSoonAlert(updateInfo.UpdateRequiredDate.Value, updateInfo.NextVersionOsUpgrade);
        }
        else
        {
            _alertAdapter.ShowUpdateAvailableAlert(updateInfo.NextVersionOsUpgrade);
        }

        // Stored after every alert shown here. For example, the third notice stores TimesShown 3.
        _localStorageClient.SetJsonValue(MobileConstants.UpdateNotifyStorageKey, new UpdateNotification
        {
            LastShown = DateTime.UtcNow,
            TimesShown = (notified?.TimesShown ?? 0) + 1
        });
    }

    /// <summary>
    /// Kept as JSON in local storage; LastShown is UTC.
    /// </summary>
    private class UpdateNotification
    {
        public DateTime LastShown { get; set; }
        public int TimesShown { get; set; }
    }
}
