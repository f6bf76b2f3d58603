/*
 * Keeps the device's local database in step with the server and pushes local changes back to it.
 * DoLoginSync bulk-loads the full account snapshot after login. SyncAllData applies incremental
 * changes and sets the HasNew flags and UpdateRequired markers, and the BatchDownload methods then
 * fetch the marked forms, templates, data source rows, thumbnails and template files through the
 * shared BatchDownload service and clear their flags. SaveAllUserData uploads in a fixed order and
 * stops at the first failure. Most entry points run inside Task.Run, check SyncManager's stop
 * flags, and return WSResult codes or null instead of throwing. File deletions refused with access
 * errors are deferred to app start through a semicolon-separated local storage value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.DataSources;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.DataAccessLayer;
using Client.Core.ServiceAccessLayer.Files;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Common.Utilities;
using Mobile.Common;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Common.Sync;
using ISyncService = Mobile.Common.ISyncService;

namespace Client.Core.ServiceAccessLayer.Sync
{
    /// <summary>
    /// Keeps no database state of its own beyond the public flags and the cached upload URL. The
    /// credential store is captured once in the constructor; every other collaborator is looked up
    /// from Services when it is used.
    /// </summary>
    public class SyncProvider
    {
        /// <summary>
        /// Local storage key for paths that could not be deleted. The paths are joined by ';' and
        /// kept there until DeleteResourcesFromDisk runs.
        /// </summary>
        private const string FilesToDeleteOnStartup = "FilesToDeleteOnStartup";

        /// <summary>
        /// Resolved from Services on every access rather than captured, so whichever instance is
        /// registered at call time is used.
        /// </summary>
        private WebService webService => Services.Get<WebService>();
        private SyncManager syncManager => Services.Get<SyncManager>();
        private CredentialStore credentialStore;

        /// <summary>
        /// Upload location shared by every UploadFile call. It is replaced when missing or within
        /// an hour of expiry, and dropped after an Unauthorized upload.
        /// </summary>
        private FileUploadUrlDef _fileUploadUrl;

        /// <summary>
        /// Only ever set to true, by SyncAllData when the server's device record says access is
        /// revoked; nothing in this class resets it.
        /// </summary>
        public bool RevokeAccess { get; internal set; }
        /// <summary>
        /// Set when a login sync receives recent form or template lists, and cleared by
        /// BatchDownloadRecentFormsAsync and BatchDownloadRecentTemplatesAsync. TagsNeedDownloading
        /// is likewise set at login and cleared only after DownloadTagsAsync has stored tags.
        /// </summary>
        public bool HasNewRecentForm;
        public bool HasNewRecentTemplates;
        public bool TagsNeedDownloading;
        /// <summary>
        /// These four flags start true, so until their batch downloads first complete, SyncAllData
        /// reports SuccessWithUpdateRequired even when the server sent nothing new. SyncAllData
        /// checks HasNewDataSource, HasNewForm and HasNewTemplate but not HasNewThumbnail.
        /// </summary>
        public bool HasNewTemplate = true;
        public bool HasNewThumbnail = true;
        public bool HasNewForm = true;
        public bool HasNewDataSource = true;
        /// <summary>
        /// Passed to BatchDownload.BatchDownloadAsync as its two numeric arguments by the form,
        /// template and thumbnail downloads. The data source download passes ITEMS_PER_BATCH and 1
        /// in those same positions.
        /// </summary>
        private const int NUMBER_CONCURRENT_REQUESTS = 5;
        private const int ITEMS_PER_BATCH = 10;

        public SyncProvider()
        {
            credentialStore = Services.Get<CredentialStore>();
        }

        /// <summary>
        /// Performs the first sync after login by taking the whole account snapshot from the server
        /// and bulk-inserting it, rather than merging row by row as SyncAllData does. Returns
        /// Cancelled when all syncing is stopped, the web status when LoginSync fails, a UseNewSync
        /// result when the account enables NewSync, FailedWritingLocal with the exception text if a
        /// local write throws, and Success otherwise. Every inserted entity is also added to the
        /// result's Created list.
        /// </summary>
        public async Task<DoSyncResult> DoLoginSync(Credential credentials)
        {
            return await Task.Run(async () =>
            {
                // Returned unchanged when syncing is stopped before the server is contacted.
                DoSyncResult returnValue = new DoSyncResult() { WSResult = WSResult.Cancelled };
                Database database = Services.Get<Database>();
                IUserSettingsService userSettingsService = Services.Get<IUserSettingsService>();

                if (syncManager.IsAllSyncingStopped)
                {
                    return returnValue;
                }

                var syncResult = await webService.LoginSync(credentials);
                if (syncResult.ReturnStatus != WSResult.Success)
                {
                    return new DoSyncResult() { WSResult = syncResult.ReturnStatus, ErrorInfo = "WebService.LoginSync failed" };
                }

                var syncObj = syncResult.ExtraInformation;

                bool useNewSync = false;
                // The NewSync feature is read before syncObj is null-checked, hence the
                // null-conditional access. Only a stored bool counts, so a value of any other type
                // leaves useNewSync false.
                if (syncObj?.Client?.Features != null && (syncObj.Client.Features.TryGetValue("NewSync", out var val) && val is bool newSync))
                {
                        useNewSync = newSync;
                }
                if (useNewSync)
                {
                    // Returns before any local write, leaving the caller to act on UseNewSync.
                    return new DoSyncResult() {UseNewSync = true};
                }

                if (syncObj == null)
                {
                    return new DoSyncResult() { WSResult = WSResult.FailedOther, ErrorInfo = "null syncObject" };
                }

                // Recorded before the try block, so it is kept even if the writes below fail.
                RecordDeviceRegistration(syncObj.DeviceRegistration);

                var retval = new DoSyncResult();

                try
                {
                    if (syncObj.Client != null)
                    {
                        // The client is stored first, then the culture, branding image and sync
                        // timer are refreshed from the account.
                        credentialStore.Client = syncObj.Client;
                        Services.Get<DeviceManager>().SetCultureFromAccount();
                        await Services.Get<FileManager>().SaveBrandingImage(syncObj.Client.BrandingImageUrl);

                        Services.Get<SyncManager>().RefreshSyncTimer();
                    }

                    var currentUserId = await credentialStore.GetUserIdFromCredentials(credentials);

                    // The current user is matched in the downloaded employee list by the id taken
                    // from the login credentials. The forms below use this user's id as their
                    // EmployeeId.
                    credentialStore.CurrentUser = syncObj.Employees.FirstOrDefault(x => x.Id == currentUserId);


                    // At login the update information is only stored as JSON in the UpdateInfo
                    // setting; SyncAllData is where an update alert is shown.
                    database.SetSetting("UpdateInfo", syncObj.Update.ToJson());

                    Services.Get<LoginManager>().Device = syncObj.Device;

                    // Keyed by template id, so a duplicate id in the server list makes Add throw
                    // and the whole login sync ends as FailedWritingLocal. A SyncLevel above 1
                    // marks the template for a later full download. AllFilesExist starts false
                    // until BatchDownloadTemplatePDFsAsync checks the files.
                    Dictionary<Guid, Template> templatesToInsert = new Dictionary<Guid, Template>();
                    List<Guid> linkedTemplateIds = new List<Guid>();
                    foreach (var template in syncObj.Templates)
                    {
                        var t = new Template(template);
                        t.UpdateRequired = template.SyncLevel > 1;
                        t.AllFilesExist = false;
                        templatesToInsert.Add(template.Id, t);
                        retval.Created.Add(t);
                        linkedTemplateIds.Add(template.Id);
                    }

                    if (templatesToInsert.Count > 0)
                    {
                        HasNewTemplate = true;
                        HasNewThumbnail = true;
                        database.BulkInsertTemplates(templatesToInsert.Values);
                    }

                    // Assigned even when zero, replacing any earlier count; SyncAllData increments
                    // this counter instead.
                    syncManager.NewTemplateCount = templatesToInsert.Count;

                    List<ItemCollection> itemCollectionToInsert = new List<ItemCollection>();
                    if (syncObj.ItemCollections != null)
                    {
                        foreach (var itemCollection in syncObj.ItemCollections)
                        {
                            itemCollectionToInsert.Add(new ItemCollection(itemCollection));
                        }
                    }

                    if (itemCollectionToInsert.Count > 0)
                    {
                        database.BulkInsertItemCollections(itemCollectionToInsert);
                    }

                    List<Form> formsToInsert = new List<Form>();
                    foreach (var form in syncObj.Forms)
                    {
                        // The constructor's second argument is true here and in SyncAllData's
                        // new-form path, but false for the fully downloaded forms stored by
                        // DownloadFormsAsync.
                        var f = new Form(form, true);
                        f.EmployeeId = credentialStore.CurrentUser.Id.ToString();
                        formsToInsert.Add(f);
                        retval.Created.Add(f);
                    }

                    if (formsToInsert.Count > 0)
                    {
                        HasNewForm = true;
                        database.BulkInsertForms(formsToInsert);
                    }

                    syncManager.NewFormCount = formsToInsert.Count;

                    List<DataSource> dataSourcesToInsert = new List<DataSource>();
                    if (syncObj.DataSources != null)
                    {
                        foreach (var ds in syncObj.DataSources)
                        {
                            var newDataSource = new DataSource(ds);
                            dataSourcesToInsert.Add(newDataSource);
                            retval.Created.Add(newDataSource);
                        }
                    }

                    if (dataSourcesToInsert.Count > 0)
                    {
                        HasNewDataSource = true;
                        database.BulkInsertDataSources(dataSourcesToInsert);
                    }

                    List<JargonException> jargonExceptionsToInsert = new List<JargonException>();
                    if (syncObj.JargonExceptions != null)
                    {
                        foreach (var je in syncObj.JargonExceptions)
                        {
                            var newJe = new JargonException(je);
                            jargonExceptionsToInsert.Add(newJe);
                            retval.Created.Add(newJe);
                        }
                    }

                    if (jargonExceptionsToInsert.Count > 0)
                    {
                        database.BulkInsertJargonExceptions(jargonExceptionsToInsert);
                    }



                    //Employees
                    List<Employee> employeesToInsert = new List<Employee>();
                    if (syncObj.Employees != null)
                    {
                        foreach (var e in syncObj.Employees)
                        {
                            var newEmployee = new Employee(e);
                            employeesToInsert.Add(newEmployee);
                            retval.Created.Add(newEmployee);
                        }
                    }

                    if (employeesToInsert.Count > 0)
                    {
                        database.BulkInsertEmployees(employeesToInsert);
                    }

                    //Groups
                    List<Group> groupsToInsert = new List<Group>();
                    if (syncObj.Groups != null)
                    {
                        foreach (var g in syncObj.Groups)
                        {
                            var newGroup = new Group(g);
                            groupsToInsert.Add(newGroup);
                            retval.Created.Add(newGroup);
                        }
                    }

                    if (groupsToInsert.Count > 0)
                    {
                        database.BulkInsertGroups(groupsToInsert);
                    }

                    //Settings
                    List<Setting> settingsToInsert = new List<Setting>();
                    if (syncObj.Permissions != null)
                    {
                        foreach (var p in syncObj.Permissions)
                        {
                            // Each permission becomes a key/value setting, with its value stored
                            // as text.
                            var setting = new Setting()
                            {
                                Key = p.Name,
                                Value = p.Value.ToString()
                            };
                            settingsToInsert.Add(setting);
                            retval.Created.Add(setting);
                        }
                    }

                    if (settingsToInsert.Count > 0)
                    {
                        database.BulkInsertSettings(settingsToInsert);
                    }

                    // Group ids and user settings are replaced wholesale rather than merged.
                    credentialStore.CurrentUserGroupIds = syncObj.CurrentUserGroupIds;
                    userSettingsService.OverwriteUserSettings(syncObj.UserSettings);

                    if (syncObj.RecentForms != null)
                    {
                        HasNewRecentForm = true;
                        // Walks the list from its last entry to its first, so the entry at index 0
                        // is passed to the recent item manager last. The templates loop below does
                        // the same.
                        for (int i = syncObj.RecentForms.Count; i > 0; i--)
                        {
                            await Services.Get<RecentItemManager>().SetFormOpened(syncObj.RecentForms[i - 1].Id.ToString(), syncObj.RecentForms[i - 1].LastUpdatedDate, false);
                        }
                    }

                    if (syncObj.RecentTemplates != null)
                    {
                        HasNewRecentTemplates = true;
                        for (int i = syncObj.RecentTemplates.Count; i > 0; i--)
                        {
                            await Services.Get<RecentItemManager>().SetTemplateUsed(syncObj.RecentTemplates[i - 1].Id.ToString(), syncObj.RecentTemplates[i - 1].LastUpdatedDate, false);
                        }
                    }


                    // The login snapshot's tags are not read here. This flag tells callers that
                    // DownloadTagsAsync still has to run.
                    TagsNeedDownloading = true;
                }
                catch (Exception e)
                {
                    // Writes made before the exception stay in the database; only the returned
                    // result reports the failure.
                    var msg = "unable to perform login sync";
                    Logger.LogException(msg, e);
                    retval.WSResult = WSResult.FailedWritingLocal;
                    retval.ErrorInfo = msg + "-" + JargonManager.ExceptionToString(e);
                    return retval;
                }

                retval.WSResult = WSResult.Success;
                return retval;
            });
        }

        /// <summary>
        /// Hands the server's registration result on only when a DeviceRegistrationManager is
        /// registered; otherwise it is dropped without error.
        /// </summary>
        private void RecordDeviceRegistration(DeviceRegistrationResult deviceRegistration)
        {
            if (Services.TryGet(out DeviceRegistrationManager drm))
            {
                drm.DeviceRegistrationResult = deviceRegistration;
            }
        }

        /// <summary>
        /// Selects data sources that are copied locally and either never downloaded or marked
        /// UpdateRequired, then downloads each one's rows. Failures for single sources appear in
        /// the returned results. Only an exception from the selection or the batching returns null
        /// and leaves HasNewDataSource set.
        /// </summary>
        public async Task<IEnumerable<DataSource>> BatchDownloadDataSourcesAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    var dataSources = Services.Get<Database>().GetDataSourceListByQuery("CopyLocal = 1 AND ((Downloaded IS NULL OR Downloaded = 0) OR UpdateRequired = 1)");
                    var returnValue = await Services.Get<BatchDownload>().BatchDownloadAsync(dataSources, ITEMS_PER_BATCH, 1, DownloadDataSourcesAsync,
                        JargonManager.SYNC_DOWNLOADINGDATASOURCES);
                    // Cleared once the batch returns, even if some sources failed. Those sources
                    // stay undownloaded or UpdateRequired in the database, so the query selects
                    // them again next time.
                    HasNewDataSource = false;
                    return returnValue;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Handles one batch sequentially, turning each DownloadDataSourceAsync boolean into a
        /// Success or Failure result, so one failing source does not stop the rest.
        /// </summary>
        private async Task<List<OperationResult<DataSource>>> DownloadDataSourcesAsync(DataSource[] dataSourcesToDownload)
        {
            List<OperationResult<DataSource>> returnValue = new List<OperationResult<DataSource>>();
            foreach (var dataSource in dataSourcesToDownload)
            {
                bool success = await DownloadDataSourceAsync(dataSource);
                returnValue.Add(new OperationResult<DataSource>(success ? OperationResultStatus.Success : OperationResultStatus.Failure, dataSource));
            }
            return returnValue;
        }

        /// <summary>
        /// Requests pages from 1 upwards until pageSize times the page number reaches TotalCount.
        /// With pageSize 500 and TotalCount 1200, pages 1, 2 and 3 are fetched: 500 and 1000 fall
        /// short, 1500 does not. At least one page is always requested, so a TotalCount of 0 still
        /// costs one call. An exception from the query propagates to the caller.
        /// </summary>
        public async Task<IEnumerable<T>> GetPagedResults<T>(int pageSize, Func<int, Task<WebServices.Models.PagingResult<IEnumerable<T>>>> query)
        {
            var rows = new List<T>();
            int currentPage = 1;
            bool downloadComplete = false;
            while (!downloadComplete)
            {
                var result = await query(currentPage);
                rows.AddRange(result.Items);

                if (pageSize * currentPage >= result.TotalCount)
                {
                    downloadComplete = true;
                }
                currentPage += 1;
            }

            return rows;
        }

        /// <summary>
        /// Fetches every row page for one data source and stores the rows, logging and returning
        /// false instead of throwing on any error inside the try. A source not yet downloaded has
        /// its local rows cleared and replaced. A downloaded source has its rows upserted, or
        /// permanently deleted when the server marks them Deleted. On success the source is marked
        /// Downloaded, its UpdateRequired is cleared and LastSyncTime is reset.
        /// </summary>
        private async Task<bool> DownloadDataSourceAsync(DataSource dataSourceToDownload)
        {
            int pageSize = 500;
            DateTime? lastSyncDate = null;
            // LastSyncTime holds a tick count as text. When present it becomes the date sent to
            // the server; otherwise null is sent. long.Parse runs outside the try block, so
            // non-numeric text throws to DownloadDataSourcesAsync rather than returning false.
            if (!string.IsNullOrEmpty(dataSourceToDownload.LastSyncTime))
                lastSyncDate = new DateTime(long.Parse(dataSourceToDownload.LastSyncTime));

            // A failed page request throws, which ends GetPagedResults and lands in the catch
            // below, so no rows are written for a partly fetched source.
            Func<int, Task<WebServices.Models.PagingResult<IEnumerable<WebServices.Models.DataSourceRow>>>> query = async (int pageNumber) =>
                {
                    var dataSourceRowsResult = await webService.GetDataSourceRows(dataSourceToDownload.Id, lastSyncDate, pageNumber, pageSize);
                    if (dataSourceRowsResult.ReturnStatus != WSResult.Success)
                        throw new Exception($"error getting GetDataSourceRows page {pageNumber} -  {dataSourceRowsResult.ReturnStatus.ToString()}");

                    return dataSourceRowsResult.ExtraInformation;
                };

            try
            {
                var dataResults = (await GetPagedResults(pageSize, query)).Select(x => new DataSourceRow(x)).ToList();
                var db = Services.Get<Database>();
                if (!dataSourceToDownload.Downloaded)
                {
                    db.ClearDataSourceRows(dataSourceToDownload.Id);
                    db.BulkInsertDataSourceRows(dataResults);
                }
                else
                {
                    foreach (var dataResult in dataResults)
                    {
                        // Deleted is nullable, so only an explicit true removes the row.
                        if (dataResult.Deleted != null && dataResult.Deleted == true)
                        {
                            db.PermanentDeleteQuietly<DataSourceRow>(dataResult.Id);
                            continue;
                        }
                        db.InsertOrUpdateDataSourceRow(dataResult);
                    }
                }


                dataSourceToDownload.Downloaded = true;
                dataSourceToDownload.UpdateRequired = false;
                // With LastSyncTime cleared, the next download of this source sends no date unless
                // SyncAllData stores a new one first.
                dataSourceToDownload.LastSyncTime = null;
                db.InsertOrUpdateDataSource(dataSourceToDownload);

                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return false;
            }
        }


        /// <summary>
        /// Stores each server tag name as a new Tag with a fresh random id. A failed web call is
        /// ignored silently and leaves TagsNeedDownloading set. A database error is logged as a
        /// warning and also leaves the flag set.
        /// </summary>
        public async Task DownloadTagsAsync()
        {
            var tagsResult = await webService.GetTags();

            if (tagsResult.ReturnStatus == WSResult.Success)
            {
                try
                {
                    var tags = tagsResult.ExtraInformation.Select(x => new Tag() {Id = Guid.NewGuid().ToString(), Name = x}).ToList();
                    // The tag count is passed as both the current and the total progress value.
                    syncManager.SetSyncStatusText(JargonManager.SYNC_DOWNLOADINGALLTAGS, tags.Count, tags.Count);
                    Services.Get<Database>().BulkInsertTags(tags);
                    TagsNeedDownloading = false;
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Warning, "Error inserting tags into the db: " + JargonManager.ExceptionToString(e));
                }
            }
        }

        /// <summary>
        /// Downloads forms that have no stored value, or that are marked UpdateRequired with a null
        /// RevisionId. A form with pending local edits (non-null RevisionId, which SaveFormsAsync
        /// uploads) is therefore not overwritten. Returns null when background sync is stopped or
        /// on an exception.
        /// </summary>
        public async Task<IEnumerable<Form>> BatchDownloadFormsAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    if (syncManager.IsBackgroundSyncStopped)
                    {
                        return null;
                    }
                    var forms = Services.Get<Database>().GetIdListByQuery<Form>("Value IS NULL OR (UpdateRequired = 1 AND RevisionId IS NULL)");
                    var returnValue = await Services.Get<BatchDownload>().BatchDownloadAsync(forms, NUMBER_CONCURRENT_REQUESTS, ITEMS_PER_BATCH, DownloadFormsAsync,
                        JargonManager.SYNC_DOWNLOADINGFORMS);
                    // Forms that failed keep a null value or their UpdateRequired mark, so the
                    // query selects them again on the next run.
                    HasNewForm = false;
                    return returnValue;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Batch download the forms that appear on the recent form screen
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Form>> BatchDownloadRecentFormsAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    if (syncManager.IsBackgroundSyncStopped)
                    {
                        return null;
                    }
                    // Recent items become Form stubs carrying only the id, which is all
                    // DownloadFormsAsync sends to the server.
                    var forms = Services.Get<Database>().GetRecentItems(RecentItemType.Form).Select(x => new Form() { Id = x.Id});
                    var returnValue = await Services.Get<BatchDownload>().BatchDownloadAsync(forms, NUMBER_CONCURRENT_REQUESTS, ITEMS_PER_BATCH, DownloadFormsAsync,
                        JargonManager.SYNC_DOWNLOADINGRECENTFORMS);
                    HasNewRecentForm = false;
                    return returnValue;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Follows the same pattern as the recent forms download, but each stub carries a template
        /// id and a version id, because the template endpoint is asked for specific versions.
        /// </summary>
        public async Task<IEnumerable<Template>> BatchDownloadRecentTemplatesAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    if (syncManager.IsBackgroundSyncStopped)
                    {
                        return null;
                    }
                    var templates = Services.Get<Database>().GetRecentTemplates().Select(x => new Template() { Id = x.TemplateId.ToString(), VersionId = x.VersionId.ToString() });
                    var returnValue = await Services.Get<BatchDownload>().BatchDownloadAsync(templates, NUMBER_CONCURRENT_REQUESTS, ITEMS_PER_BATCH, DownloadTemplatesAsync,
                        JargonManager.SYNC_DOWNLOADINGRECENTTEMPLATES);
                    HasNewRecentTemplates = false;
                    return returnValue;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            });
        }

        //used when preloading forms before we enter the dynamicform
        public async Task<bool> DownloadFormAsync(string id)
        {
            // Runs the batch downloader for a single id. Returns true when the result is null,
            // which happens when background sync is stopped, the web call fails or the server
            // gives no successful entry for the id. Returns false only when the form arrived but
            // could not be stored.
            return await Task.Run<bool>(async () =>
            {
                var result = (await DownloadFormsAsync(
                    new Form[]
                        {new Form() {Id = id}}))?.FirstOrDefault();
                return result == null || result.Status == OperationResultStatus.Success;
            });
        }

        /// <summary>
        /// Asks the server for all given ids in one call. Entries the server reports as
        /// unsuccessful are skipped without a result, and a failed call returns an empty list, so
        /// the returned list can be shorter than the input. Each stored form has UpdateRequired
        /// cleared.
        /// </summary>
        private async Task<List<OperationResult<Form>>> DownloadFormsAsync(Form[] forms)
        {
            if (syncManager.IsBackgroundSyncStopped)
            {
                return null;
            }

            List<OperationResult<Form>> returnResults = new List<OperationResult<Form>>();
            var getFormResult = await webService.GetForms(forms.Select(x => x.Id).ToArray());

            if (getFormResult.ReturnStatus == WSResult.Success)
            {
                var downloadedResults = getFormResult.ExtraInformation;
                Database database = Services.Get<Database>();

                foreach (var downloadedResult in downloadedResults)
                {
                    if (downloadedResult.Status == OperationResultStatus.Success)
                    {
                        try
                        {
                            var entity = new Form(downloadedResult.Entity, false) { UpdateRequired = false };

                            // A form whose template version id is blank or equals Guid.Empty is
                            // rejected by throwing into the catch below. That records it as a
                            // Failure instead of storing it.
                            if (String.IsNullOrWhiteSpace(entity.TemplateVersionId) ||
                                entity.TemplateVersionId == Guid.Empty.ToString())
                            {
                                throw new WrapperException("SyncProvider.DownloadFormsAsync - (debug) template version ID missing on downloaded form",
                                    "Form = " + entity.Id);
                            }

                            database.InsertOrUpdateForm(entity);
                            returnResults.Add(new OperationResult<Form>(OperationResultStatus.Success, entity));
                        }
                        catch (Exception e)
                        {
                            returnResults.Add(new OperationResult<Form>(OperationResultStatus.Failure,
                                new Form() {Id = downloadedResult.Entity.Id.ToString()}));
                            Logger.Log(LogLevel.Info, "Unable to insert form into db: " + JargonManager.ExceptionToString(e));
                        }
                    }
                }
            }
            return returnResults;
        }

        /// <summary>
        /// Merges templates that need downloading with template versions that need downloading,
        /// skipping any pair already in the first list. For example, with (T1,v1) and (T2,v2)
        /// already listed, a second list of (T1,v1) and (T3,v1) adds only (T3,v1). Returns null on
        /// an exception.
        /// </summary>
        public async Task<IEnumerable<Template>> BatchDownloadTemplatesAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    var db = Services.Get<Database>();
                    var templates = db.GetTemplatesThatNeedDownloading().ToList();
                    var updateRequired = db.GetTemplateVersionsThatNeedDownloading().Where(x => !templates.Any(t => t.TemplateId == x.TemplateId && t.VersionId == x.VersionId));
                    templates.AddRange(updateRequired);
                    var templatesToDownload = templates.Select(x => new Template()
                    {
                        Id = x.TemplateId.ToString(), VersionId = x.VersionId.ToString()
                    });
                    var returnValue = await Services.Get<BatchDownload>().BatchDownloadAsync(templatesToDownload, NUMBER_CONCURRENT_REQUESTS, ITEMS_PER_BATCH, DownloadTemplatesAsync,
                        JargonManager.SYNC_DOWNLOADINGTEMPLATES);
                    // Cleared after the batch returns; templates that failed stay selectable by
                    // the database queries.
                    HasNewTemplate = false;
                    return returnValue;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Requests templates by id and version in one call and stores each successful entity,
        /// merging into the existing local template when there is one. A failure to store an entry
        /// is recorded as a Failure result. Entries the server reports as unsuccessful are dropped,
        /// and a failed call returns an empty list.
        /// </summary>
        private async Task<List<OperationResult<Template>>> DownloadTemplatesAsync(IEnumerable<Template> templates)
        {
            List<OperationResult<Template>> returnResults = new List<OperationResult<Template>>();
            var getTemplatesResult = await webService.GetTemplates(templates.Select(x => new TemplateAndVersionIds(x.Id, x.VersionId)));

            if (getTemplatesResult.ReturnStatus == WSResult.Success)
            {
                var downloadedResults = getTemplatesResult.ExtraInformation;
                Database database = Services.Get<Database>();
                foreach (var downloadedResult in downloadedResults.Where(x => x.Status == OperationResultStatus.Success).Select(x => x.Entity))
                {
                    try
                    {
                        var template = database.GetTemplateById(downloadedResult.Id.ToString()) ?? new Template();
                        template.ApplyTemplateDefValues(downloadedResult);
                        template.UpdateRequired = false;
                        template.ValueIsDto = false;
                        // Without a VersionId, the downloaded content replaces the main template
                        // row directly. Otherwise it is saved as a TemplateVersion and promoted to
                        // the main row only when it is the newest known version.
                        if (template.VersionId == null)
                        {
                            database.InsertOrUpdateTemplate(template);
                        }
                        else
                        {
                            TemplateVersion templateVersion = new TemplateVersion()
                            {
                                Id = template.VersionId, 
                                TemplateId = template.Id,
                                VersionNumber = downloadedResult.VersionNumber ?? 0,
                                Value = template.Value,
                                ValueIsDto = false
                            };
                            database.InsertOrUpdateTemplateVersion(templateVersion);

                            //we only update the main template if this is the latest version we know about
                            var latestTemplateVersion = database.GetLatestTemplateVersion(template.Id);
                            if (latestTemplateVersion != null)
                            {
                                // Skips the main row when a stored version has a higher number.
                                // For example, stored 5 and downloaded 3 skips, and no result is
                                // added for the entry, though the version row itself was saved
                                // above. A null downloaded number never skips.
                                if (latestTemplateVersion.VersionNumber > downloadedResult.VersionNumber && downloadedResult.VersionNumber != null)
                                    continue;
                            }

                            // The template row is saved without its Value, which lives in the
                            // TemplateVersion row. The value is put back afterwards so the
                            // returned entity still carries it.
                            var value = template.Value;
                            template.Value = null;
                            // When the file id differs from the latest stored version's, the
                            // stored thumbnail is cleared along with its path.
                            if (latestTemplateVersion.FileId != downloadedResult.FileId.ToString())
                            {
                                template.Thumb = null;
                                template.ThumbPath = null;
                            }
                            database.InsertOrUpdateTemplate(template);
                            template.Value = value;
                        }
                        returnResults.Add(new OperationResult<Template>(OperationResultStatus.Success, template));
                    }
                    catch (Exception e)
                    {
                        returnResults.Add(new OperationResult<Template>(OperationResultStatus.Failure, new Template() { Id = downloadedResult.Id.ToString() }));
                        Logger.Log(LogLevel.Info, "Unable to insert template into db: " + JargonManager.ExceptionToString(e));
                    }
                }
            }
            return returnResults;
        }

        /// <summary>
        /// Returns the stored template, or null when it could not be stored or no result came back.
        /// </summary>
        public async Task<Template> DownloadTemplateAsync(string id, string versionId)
        {
            var result = (await DownloadTemplatesAsync(new Template[] {new Template() {Id = id, VersionId = versionId}})).FirstOrDefault();
            if (result != null && result.Status != OperationResultStatus.Success)
                return null;
            return result?.Entity;
        }

        /// <summary>
        /// Checks or loads the local files of templates that need them, passing 1 for both batch
        /// arguments. Unlike the other batch methods it changes no HasNew flag, and it returns null
        /// on an exception.
        /// </summary>
        public async Task<IEnumerable<Template>> BatchDownloadTemplatePDFsAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    var templates = Services.Get<Database>().GetTemplatesThatNeedFiles();
                    return await Services.Get<BatchDownload>().BatchDownloadAsync(templates, 1, 1, DownloadTemplatePDFsAsync,
                        JargonManager.SYNC_DOWNLOADINGTEMPLATERESOURCES);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Reloads each template from the database and stores in AllFilesExist whether its files
        /// could be loaded. The batch item itself, not the reloaded template, goes into the result.
        /// </summary>
        private async Task<List<OperationResult<Template>>> DownloadTemplatePDFsAsync(Template[] templates)
        {
            var db = Services.Get<Database>();
            List<OperationResult<Template>> returnResults = new List<OperationResult<Template>>();
            foreach (var template in templates)
            {
                var t = db.GetTemplateById(template.Id);
                var result = await extractFiles(t.ToDef());
                t.AllFilesExist = result;
                db.InsertOrUpdateTemplate(t);
                if (result)
                {
                    returnResults.Add(new OperationResult<Template>(OperationResultStatus.Success, template));
                }
                else
                {
                    returnResults.Add(new OperationResult<Template>(OperationResultStatus.Failure, template));
                }
            }
            return returnResults;
        }

        /// <summary>
        /// Downloads thumbnails one after another within a batch; DownloadThumbnail catches its own
        /// errors, so every template gets a result.
        /// </summary>
        private async Task<List<OperationResult<Template>>> DownloadThumbnailsAsync(Template[] templates)
        {
            List<OperationResult<Template>> returnResults = new List<OperationResult<Template>>();
            foreach (var template in templates)
            {
                returnResults.Add(await DownloadThumbnail(template));
            }
            return returnResults;
        }

        /// <summary>
        /// Resolves the remote URL for the template's FileId, downloads the bytes, saves them as
        /// '&lt;template id&gt;-thumb.png' in the Files directory, then records both the bytes and
        /// the path. A FileId that is not a Guid, an empty URL list, or any download or save error
        /// is logged and returned as Failure.
        /// </summary>
        private async Task<OperationResult<Template>> DownloadThumbnail(Template template)
        {
            try
            {
                FileManager fileManager = Services.Get<FileManager>();
                var fileUrl = (await fileManager.GetRemoteUrlForFileIds(new List<Guid>() { Guid.Parse(template.FileId) })).First();
                var thumbData = await fileManager.DownloadFileData(fileUrl.Value);
                template.Thumb = thumbData;
                string thumbNailName = template.Id + "-thumb.png";
                string thumpPath = await Services.Get<FileManager>().SaveLocalFile(thumbData, thumbNailName, GfDirectory.Files);
                template.ThumbPath = thumpPath;
                Services.Get<Database>().UpdateTemplateThumb(template);
                return new OperationResult<Template>(OperationResultStatus.Success, template);
            }
            catch (Exception e)
            {
                Logger.LogException("error in DownloadThumbnail", e);
                return new OperationResult<Template>(OperationResultStatus.Failure, template);
            }
            
        }

        public async Task<IEnumerable<Template>> BatchDownloadThumbnailsAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    var templates = Services.Get<Database>().GetTemplatesThatNeedThumbnails();
                    // Templates whose FileId equals the string form of Guid.Empty are left out
                    // before batching.
                    templates = templates.Where(x => !Guid.Empty.ToString().Equals(x.FileId));
                    var returnValue = await Services.Get<BatchDownload>().BatchDownloadAsync(templates, NUMBER_CONCURRENT_REQUESTS, 1, DownloadThumbnailsAsync,
                        JargonManager.SYNC_DOWNLOADINGTHUMBNAILS);
                    HasNewThumbnail = false;
                    return returnValue;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Downloads a thumbnail
        /// </summary>
        /// <param name="templateToDownload"></param>
        /// <returns></returns>
        public async Task<bool> DownloadThumbnailAsync(Template templateToDownload)
        {
            var result = await DownloadThumbnail(templateToDownload);
            // True only for a Success result from DownloadThumbnail.
            return result != null && result.Status == OperationResultStatus.Success;
        }

        /// <summary>
        /// Uploads local changes in a fixed order and stops at the first step that does not return
        /// Success, returning that step's code. The order is forms with their images, then any
        /// embedded image files still waiting, then the employee and user settings, then queued
        /// messages. An exception is mapped to a WSResult by WebService.
        /// </summary>
        public async Task<WSResult> SaveAllUserData()
        {
            try
            {
                WSResult returnValue;

                returnValue = await SaveFormsAsync();

                if (returnValue != WSResult.Success)
                {
                    return returnValue;
                }

                returnValue = await SaveFormFiles();
                if (returnValue != WSResult.Success)
                {
                    return returnValue;
                }

                syncManager.SetSyncStatusText(JargonManager.SYNC_SAVINGEMPLOYEE, 0, 0);
                returnValue = await SaveEmployeeAsync();

                if (returnValue != WSResult.Success)
                {
                    return returnValue;
                }

                return await SendQueuedMessagesAsync();
            }
            catch (Exception e)
            {
                Logger.LogException("Unable to save data", e);
                return WebService.GenerateWSResultFromHttpClientException(e);
            }
        }

        /// <summary>
        /// Attachments and retained images are synced only when FileManagement is allowed, and each
        /// kind also needs its own feature. No result is returned and no flag is set on failure.
        /// </summary>
        public async Task SaveAllAttachmentsAsync()
        {
            PermissionManager permission = Services.Get<PermissionManager>();

            if (permission.CanUse(Feature.FileManagement))
            {
                if (permission.CanUse(Feature.AttachFilesToForms))
                {
                    List<FileManagementFile> filesToSave = Services.Get<Database>().GetUnsyncedAttachments();
                    await Services.Get<FileManagementService>().SyncAttachmentsToGateway(filesToSave);
                }

                if (permission.CanUse(Feature.RetainImageAsAttachment))
                {
                    List<FileManagementFile> filesToSave = Services.Get<Database>().GetUnsyncedRetainedImages();
                    await Services.Get<FileManagementService>().SyncAttachmentsToGateway(filesToSave);
                }
            }
      
        }

        /// <summary>
        /// Uploads the current user's employee record only when its RevisionId is set, then clears
        /// that RevisionId locally. User settings are uploaded on every call that gets this far.
        /// Returns Cancelled when all syncing is stopped, and maps exceptions through WebService.
        /// </summary>
        public async Task<WSResult> SaveEmployeeAsync()
        {
            try
            {
                if (syncManager.IsAllSyncingStopped)
                {
                    return WSResult.Cancelled;
                }
                var db = Services.Get<Database>();
                //save current user
                var e = db.GetEmployeeById(credentialStore.CurrentUser.Id.ToString());
                if (e.RevisionId != null)
                {
                    await webService.SaveEmployee(e.ToDef());
                    e.RevisionId = null;
                    db.InsertOrUpdateEmployee(e);
                }

                var userSettingsService = Services.Get<IUserSettingsService>();

                await userSettingsService.UploadUserSettings();

                return WSResult.Success;
            }
            catch (Exception e)
            {
                Logger.LogException("Unable to save employee", e);
                return WebService.GenerateWSResultFromHttpClientException(e);
            }
        }

        /// <summary>
        /// Removes queued messages one at a time from the front until none remain, checking the
        /// stop flag before each removal. Returns Cancelled when stopped and FailedOther if the
        /// database throws.
        /// </summary>
        public async Task<WSResult> SendQueuedMessagesAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    Database db = Services.Get<Database>();
                    var message = db.GetFirstMessage();
                    while (message != null)
                    {
                        if (syncManager.IsAllSyncingStopped)
                        {
                            return WSResult.Cancelled;
                        }
                        db.DeleteMessage(message.Id);
                        message = db.GetFirstMessage();
                    }

                    return WSResult.Success;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return WSResult.FailedOther;
                }
            });
        }

        /// <summary>
        /// Uploads every form with a non-null RevisionId, querying again after each save because
        /// SaveFormAsync clears the RevisionId of a form it saved. A form edited during its upload
        /// keeps its new RevisionId and is picked again, so the counter can pass the starting
        /// total. After the loop, queued actions for synced forms run. If anything was saved, the
        /// EndSaveForms status and a File sync event are raised.
        /// </summary>
        private async Task<WSResult> SaveFormsAsync()
        {
            try
            {
                var db = Services.Get<Database>();
                var counter = 1;
                int total = db.GetUnSyncedFormsCount();
                List<object> savedForms = new List<object>();
                var formToSave = db.GetByQuery<Form>("RevisionId IS NOT NULL");
                while (formToSave != null)
                {
                    if (syncManager.IsAllSyncingStopped)
                    {
                        return WSResult.Cancelled;
                    }
                    syncManager.SetSyncStatusText(JargonManager.SYNC_SAVINGFORMS, counter++, total);

                    var result = await SaveFormAsync(formToSave);
                    // Any failed form ends the loop; forms not yet reached keep their RevisionId
                    // for the next attempt.
                    if (result != WSResult.Success)
                    {
                        return result;
                    }
                    savedForms.Add(formToSave);
                    formToSave = db.GetByQuery<Form>("RevisionId IS NOT NULL");
                }
              
                await SyncQueuedFormActions();

                if (savedForms.Count > 0)
                {
                    Services.Get<SyncManager>().FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndSaveForms, null, savedForms, null);
                    Services.Get<IEventBroker>().Emit<ExecuteSyncEvent>(new ExecuteSyncEvent() { SyncType = ExecuteSyncType.File });
                }
                

                return WSResult.Success;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return WSResult.FailedOther;
            }
        }

        /// <summary>
        /// Uploads one form: first its embedded images, then the form definition. Only FailedOther
        /// from the image step aborts the upload. On a successful upload the RevisionId is cleared
        /// only if the stored one still matches the one sent, so edits made during the upload stay
        /// pending, and the form's queued actions then run. FormsUploadedEvent is emitted whatever
        /// the save result, and the web result is returned.
        /// </summary>
        private async Task<WSResult> SaveFormAsync(Form form)
        {
            var db = Services.Get<Database>();

            WSResult formSaveResult;

            try
            {
                formSaveResult = await SaveFormFiles(form.Id);
                if (formSaveResult == WSResult.FailedOther)
                {
                    return formSaveResult;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("SyncProvider.SaveFormAsync failed on image db insert - ", e);
                return WSResult.FailedOther;
            }

            var saveResult = await webService.SaveForm(form.ToDef(), form.GetExtraPropertiesObject().CopiedForm);

            if (saveResult == WSResult.Success)
            {
                string startingRevisionId;
                //only clear the revision id if it hasn't changed in the meantime
                try
                {
                    startingRevisionId = db.GetRevisionId<Form>(form.Id).RevisionId;
                    if (form.RevisionId == startingRevisionId)
                    {
                        form.RevisionId = null;
                        db.InsertOrUpdateForm(form);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("SyncProvider.SaveFormAsync failed on form db insert", e);
                    return WSResult.FailedOther;
                }

                await SyncQueuedFormActions(form.Id);
            }
            Services.Get<IEventBroker>().Emit(new FormsUploadedEvent() { UpdatedIds = new[] { Guid.Parse(form.Id)  } });
            return saveResult;
        }

        /// <summary>
        /// Works in two passes, for one form or for all forms when formId is null. The first pass
        /// uploads the bytes of embedded images waiting for upload. The second sends the
        /// definitions of unsynced images and clears RevisionId for each one the server accepts. A
        /// file without a matching success result ends the call with FailedOther; files handled
        /// before it keep their cleared RevisionId.
        /// </summary>
        private async Task<WSResult> SaveFormFiles(string? formId = null)
        {
            var db = Services.Get<Database>();

            var files = db.GetEmbeddedImageFilesWaitingForUpload(formId);

            if (Services.Get<PermissionManager>().CanUse(Feature.FileManagement))
            {
                await Services.Get<FileManagementService>().UploadEmbeddedImageFiles(files);
            }
            else
            {
                // Without the FileManagement feature, each file is uploaded directly to cloud
                // storage. The first failed upload stops the whole save.
                foreach (var file in files)
                {
                    FileDef fileWithData = await file.ToDef(Services.Get<FileManager>(), true);
                    var fileUrl = await UploadFile(fileWithData);
                    if (!string.IsNullOrWhiteSpace(fileUrl))
                    {
                        file.FileStorageUrl = fileUrl;
                        db.InsertOrUpdateFile(file);
                    }
                    else
                    {
                        Logger.Log(LogLevel.Warning, "Unable to upload files to cloud storage");
                        return WSResult.FailedOther;
                    }
                }
            }

            // A separate query selects files whose definitions are unsynced. It runs after the
            // upload pass, so it sees any storage URLs just written.
            files = db.GetUnsyncedEmbeddedImageFiles(formId);

            // Definitions are built concurrently with the argument false, where the upload pass
            // uses true, and are sent together in one SaveFiles call.
            var tasks = files.Select(async x => await x.ToDef(Services.Get<FileManager>(), false));

            var fileDefs = await Task.WhenAll(tasks);

            var saveFilesResult = await webService.SaveFiles(fileDefs);

            foreach (var file in files)
            {
                // Each local file is matched to a server result by Guid, so file ids must parse as
                // Guids.
                var resultForFile = saveFilesResult.FirstOrDefault(x => Guid.Parse(file.Id) == x.Entity);
                if (resultForFile == null)
                {
                    Logger.Log(LogLevel.Warning, "Unable to save file definition to server - 1");
                    return WSResult.FailedOther;
                }
                if (resultForFile.Status == OperationResultStatus.Success)
                {
                    file.RevisionId = null;
                    db.InsertOrUpdateFile(file);
                }
                else
                {
                    Logger.Log(LogLevel.Warning, "Unable to save file definition to server - 2");
                    return WSResult.FailedOther;
                }
            }
            return WSResult.Success;
        }


        /// <summary>
        /// Saves one form by id outside the normal save loop. Returns Success without doing
        /// anything when background sync is stopped or the form is not found. On Success or
        /// SuccessWithUpdateRequired it raises the EndSaveForms status with the form captured
        /// inside the lambda.
        /// </summary>
        public async Task<WSResult> SaveSpecificForm(string id)
        {
            Form form = null;
            var result = await Task.Run(async () =>
            {
                if (syncManager.IsBackgroundSyncStopped)
                {
                    return WSResult.Success;
                }

                form = Services.Get<Database>().GetFormById(id);
                if (form != null)
                {
                    syncManager.SetSyncStatusText(JargonManager.SYNC_SAVINGFORMS, 1, 1);
                    return await SaveFormAsync(form);
                }

                return WSResult.Success;
            });

            if (result == WSResult.Success || result == WSResult.SuccessWithUpdateRequired)
            {
                Services.Get<SyncManager>().FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndSaveForms, null, new List<object>() { form }, null);
            }

            return result;
        }

        /// <summary>
        /// Runs queued actions for one form, or for all synced forms when formId is null or empty.
        /// An action is deleted only when the server call returns true, so failed actions are tried
        /// again on the next call.
        /// </summary>
        public async Task SyncQueuedFormActions(string? formId = null)
        {
            var db = Services.Get<Database>();
            IEnumerable<QueuedFormAction> queuedFormActions = null;

            if (!string.IsNullOrEmpty(formId))
            {
                queuedFormActions = db.GetQueuedFormActionsByFormId(formId);
            }
            else
            {
                queuedFormActions = db.GetQueuedFormActionsForSyncedForms();
            }

            foreach (var queuedFormAction in queuedFormActions)
            {
                if (await webService.ExecuteFormAction(queuedFormAction.FormId, queuedFormAction.ActionId))
                {
                    db.DeleteQueuedFormAction(queuedFormAction.Id);
                }
            }
        }

        /// <summary>
        /// Applies the server's incremental changes for this device. New templates, forms and data
        /// sources are inserted, deleted ones removed, changed ones marked UpdateRequired for the
        /// batch downloads, and employees, groups, tags, jargon exceptions and item collections
        /// upserted. The stop flag is checked before and after the network call. Returns
        /// SuccessWithUpdateRequired when any of the data source, form or template flags is set and
        /// Success otherwise. A local write that throws gives FailedWritingLocal, with earlier
        /// writes left in place.
        /// </summary>
        public async Task<DoSyncResult> SyncAllData()
        {
            return await Task.Run(async () =>
            {
                DoSyncResult cancellationResult = new DoSyncResult() { WSResult = WSResult.Cancelled };

                Database database = Services.Get<Database>();
                IUserSettingsService userSettingsService = Services.Get<IUserSettingsService>();

                if (syncManager.IsBackgroundSyncStopped)
                {
                    return cancellationResult;
                }

                // Needs LoginManager.Device to be set, which DoLoginSync does.
                var syncResult = await webService.Sync(Services.Get<LoginManager>().Device.Id);
                if (syncResult.ReturnStatus != WSResult.Success)
                {
                    return new DoSyncResult() { WSResult = syncResult.ReturnStatus };
                }

                if (syncManager.IsBackgroundSyncStopped)
                {
                    return cancellationResult;
                }

                var syncObj = syncResult.ExtraInformation;

                if (syncObj == null)
                {
                    return new DoSyncResult() { WSResult = WSResult.FailedOther };
                }

                if (syncObj.Device.RevokeAccess)
                {
                    RevokeAccess = true;
                }

                if (syncObj.Update != null)
                {
                    // Unlike the login sync, which only stores update information, this shows the
                    // update alert straight away.
                    Services.Get<ISyncService>().ShowUpdateAlert(new UpdateInfoDto()
                    {
                        UpdateAvailable = syncObj.Update.UpdateAvailable,
                        UpdateRequiredDate = syncObj.Update.UpdateRequiredDate,
                        NextVersionOsUpgrade = syncObj.Update.NextVersionOsUpgrade,
                        NotificationCadence = syncObj.Update.NotificationCadence,
                        CrossMajorVersions = syncObj.Update.CrossMajorVersions
                    });
                }
                RecordDeviceRegistration(syncObj.DeviceRegistration);

                DoSyncResult retval = new DoSyncResult();
                int counter = 0;

                try
                {
                    if (syncObj.Templates != null)
                    {
                        // counter restarts at 1 for each list and feeds the current/total progress
                        // text.
                        counter = 1;
                        foreach (var template in syncObj.Templates)
                        {
                            syncManager.SetSyncStatusText(JargonManager.SYNC_SYNCINGTEMPLATES, counter++, syncObj.Templates.Count());
                            var t = database.GetTemplateById(template.Id.ToString());
                            // A new template is inserted and counted in NewTemplateCount. An
                            // existing template is deleted along with its files when the server
                            // marks it Deleted; otherwise it is marked for download again
                            // according to its SyncLevel.
                            if (t == null)
                            {
                                t = new Template(template);
                                t.UpdateRequired = template.SyncLevel > 1;
                                t.AllFilesExist = false;
                                database.InsertOrUpdateTemplate(t);
                                retval.Created.Add(t);
                                syncManager.NewTemplateCount++;
                                continue;
                            }

                            if (template.Deleted != null)
                            {
                                await DeleteTemplateResources(t);
                                database.DeleteQuietly<Template>(t.Id);
                                retval.Deleted.Add(t);
                                continue;
                            }

                            t.UpdateRequired = template.SyncLevel > 1;
                            t.AllFilesExist = false;
                            database.InsertOrUpdateTemplate(t);
                            retval.Updated.Add(t);
                        }
                    }

                    if (syncObj.ItemCollections != null)
                    {
                        counter = 1;
                        foreach (var ic in syncObj.ItemCollections)
                        {
                            syncManager.SetSyncStatusText(JargonManager.SYNC_SYNCINGITEMCOLLECTIONS, counter++,
                                syncObj.ItemCollections.Count());
                            var newIc = new ItemCollection(ic);
                            database.InsertOrUpdateItemCollection(newIc);
                            retval.Created.Add(newIc);
                        }
                    }

                    if (syncObj.Forms != null)
                    {
                        counter = 1;

                        foreach (var form in syncObj.Forms)
                        {
                            syncManager.SetSyncStatusText(JargonManager.SYNC_SYNCINGFORMS, counter++, syncObj.Forms.Count());
                            var t = database.GetFormById(form.Id.ToString());
                            if (t == null)
                            {
                                syncManager.NewFormCount++;
                                var f = new Form(form, true);
                                // New forms take the current user's id, so CurrentUser must
                                // already be set.
                                f.EmployeeId = credentialStore.CurrentUser.Id.ToString();
                                database.InsertOrUpdateForm(f);
                                retval.Created.Add(f);
                            }
                            else if (form.Deleted != null)
                            {
                                database.DeleteQuietly<Form>(t.Id);
                                retval.Deleted.Add(t);
                            }
                            else
                            {
                                // Existing forms are only flagged here; BatchDownloadFormsAsync
                                // later fetches their content if they have no pending local edit.
                                database.SetUpdateRequired<Form>(t.Id);
                                retval.Updated.Add(t);
                            }
                        }
                    }

                    if (syncObj.AllFormIds != null)
                    {
                        // Any local form listed by GetSyncedFormIds whose id is missing from the
                        // server's full id list is permanently deleted. These ids must parse as
                        // Guids.
                        foreach (var id in database.GetSyncedFormIds())
                        {
                            if (!syncObj.AllFormIds.Contains(new Guid(id)))
                            {
                                database.PermanentDeleteQuietly<Form>(id);
                            }
                        }
                    }

                    if (syncObj.DataSources != null)
                    {
                        counter = 1;
                        foreach (var ds in syncObj.DataSources)
                        {
                            syncManager.SetSyncStatusText(JargonManager.SYNC_SYNCINGDATASOURCES, counter++, syncObj.DataSources.Count());
                            var t = database.GetDataSourceById(ds.Id.ToString());
                            if (t == null)
                            {
                                var newDs = new DataSource(ds);
                                database.InsertOrUpdateDataSource(newDs);
                                retval.Created.Add(newDs);
                            }
                            else
                            {
                                if (ds.Deleted != null)
                                {
                                    database.DeleteQuietly<DataSource>(t.Id);
                                    retval.Deleted.Add(t);
                                }
                                else
                                {
                                    // Decides the LastSyncTime for the next incremental row
                                    // download. Turning CopyLocal on clears it, so the next
                                    // download sends no date. If CopyLocal was already on and the
                                    // source was still waiting for a download, the old time is
                                    // kept so rows changed since then are not skipped. In every
                                    // other case it becomes the server's last successful sync
                                    // start. For example, CopyLocal true with UpdateRequired
                                    // already true keeps the time; CopyLocal false replaces it and
                                    // sets UpdateRequired false.
                                    bool copyLocal = ds.CopyLocal;
                                    bool previousUpdateRequired = t.UpdateRequired;
                                    bool updateSyncDate = !(copyLocal && previousUpdateRequired);
                                    if (!t.CopyLocal && copyLocal)
                                        t.LastSyncTime = null;
                                    else if (updateSyncDate)
                                        t.LastSyncTime = Convert.ToString(syncObj.LastSuccessfulSyncStartTime);

                                    t.ColumnNames = ds.ColumnNames;
                                    // UpdateRequired follows CopyLocal, so only locally copied
                                    // sources are marked for BatchDownloadDataSourcesAsync.
                                    t.UpdateRequired = copyLocal;
                                    t.CopyLocal = copyLocal;

                                    database.InsertOrUpdateDataSource(t);
                                    if (copyLocal)
                                        retval.Updated.Add(t);
                                }

                                // Cached data for this source is dropped by name whether the
                                // source was deleted or updated.
                                Services.Get<DataSourceManager>().RemoveFromCache(t.Name);
                            }
                        }
                    }

                    if (syncObj.JargonExceptions != null)
                    {
                        foreach (var je in syncObj.JargonExceptions)
                        {
                            var newJe = new JargonException(je);
                            database.InsertOrUpdateJargonException(newJe);
                            retval.Created.Add(newJe);
                        }
                    }

                    syncManager.SetSyncStatusText(JargonManager.SYNC_SYNCINGEMPLOYEEDATA, 0, 0);
                    if (syncObj.Employees != null)
                    {
                        foreach (var e in syncObj.Employees)
                        {
                            var newEmployee = new Employee(e);
                            database.InsertOrUpdateEmployee(newEmployee);
                            retval.Created.Add(newEmployee);
                        }
                    }

                    if (syncObj.Groups != null)
                    {
                        foreach (var g in syncObj.Groups)
                        {
                            var newGroup = new Group(g);
                            database.InsertOrUpdateGroup(new Group(g));
                            retval.Created.Add(newGroup);
                        }
                    }

                    if (syncObj.Tags != null)
                    {
                        counter = 1;
                        foreach (var t in syncObj.Tags)
                        {
                            syncManager.SetSyncStatusText(JargonManager.SYNC_SYNCINGTAGS, counter++, syncObj.Tags.Count());
                            // Each tag name gets a fresh random id on every sync.
                            var tag = new Tag() {Id = Guid.NewGuid().ToString(), Name = t};
                            database.InsertOrUpdateTag(tag);
                            retval.Created.Add(tag);
                        }
                    }

                    credentialStore.CurrentUserGroupIds = syncObj.CurrentUserGroupIds;
                    userSettingsService.OverwriteUserSettings(syncObj.UserSettings);


                    if (syncObj.Client != null)
                    {
                        // Only the subscription, sync timer, trial end date, features and locale
                        // are copied onto the stored client, so other fields from the login
                        // snapshot are kept. The object is then assigned back to the credential
                        // store.
                        var clientDef = credentialStore.Client;
                        clientDef.Subscription = syncObj.Client.Subscription;
                        clientDef.SyncTimer = syncObj.Client.SyncTimer;
                        clientDef.TrialEndDate = syncObj.Client.TrialEndDate;
                        clientDef.Features = syncObj.Client.Features;
                        clientDef.Locale = syncObj.Client.Locale;
                        credentialStore.Client = clientDef;
                        Services.Get<DeviceManager>().SetCultureFromAccount();

                        Services.Get<SyncManager>().RefreshSyncTimer();
                    }

                    // Reports the server's SyncStartTime for this device once all local writes
                    // have succeeded; an exception above skips it.
                    webService.MarkSyncSuccessful(Services.Get<LoginManager>().Device.Id, syncObj.SyncStartTime);

                    if (syncObj.Templates != null && syncObj.Templates.Count > 0)
                    {
                        HasNewTemplate = true;
                        HasNewThumbnail = true;
                    }

                    if (syncObj.Forms != null && syncObj.Forms.Count > 0)
                    {
                        HasNewForm = true;
                    }

                    if (syncObj.DataSources != null && syncObj.DataSources.Count > 0)
                    {
                        HasNewDataSource = true;
                    }

                    // The flags persist between calls, so a flag left set by an earlier sync whose
                    // batch download has not run yet also yields SuccessWithUpdateRequired.
                    if (HasNewDataSource || HasNewForm || HasNewTemplate)
                    {
                        retval.WSResult = WSResult.SuccessWithUpdateRequired;
                    }
                    else
                    {
                        retval.WSResult = WSResult.Success;
                    }

                    return retval;
                }
                catch (Exception e)
                {
                    Logger.LogException("unable to perform sync", e);
                    retval.WSResult = WSResult.FailedWritingLocal;
                    return retval;
                }
            });
        }


        /// <summary>
        /// Collects the template's thumbnail, its main file and each page's file, removes the main
        /// file's database record, then deletes the files from disk. A file refused with
        /// UnauthorizedAccessException is queued for deletion at the next start. Other delete
        /// errors are ignored, and any outer error is only logged.
        /// </summary>
        public async Task DeleteTemplateResources(Template template)
        {
            try
            {
                List<string> filesToDeleteOnStartup = new List<string>();
                var filesToDelete = new List<string>();

                var templateDef = template.ToDef();

                var file = Services.Get<Database>().GetFileByTemplateId(template.Id);

                //add thumb
                filesToDelete = AddFilesToList(template.ThumbPath, filesToDelete);

                //template file;
                if (file != null)
                {
                    Services.Get<Database>().DeleteFile(file.Id);
                    filesToDelete = AddFilesToList(file.Location, filesToDelete);
                }

                //pages
                if (templateDef.Pages != null)
                {
                    foreach (PageDef page in templateDef.Pages)
                    {
                        var pageFile = Services.Get<Database>().GetFileById(page.FileId.ToString());
                        if (pageFile != null)
                        {
                            filesToDelete = AddFilesToList(pageFile.Location, filesToDelete);
                        }
                    }
                }

                foreach (var deletion in filesToDelete)
                {
                    try
                    {
                        bool dialogResult = await Services.Get<FileManager>().DeleteFile(deletion,GfDirectory.Files);
                        Logger.Log(LogLevel.Info, "delete file " + deletion + " " + (dialogResult ? "SUCCESS" : "FAILED"));
                    }
                    catch (Exception e)
                    {
                        if (e is UnauthorizedAccessException)
                            filesToDeleteOnStartup.Add(deletion);
                    }
                }

                AddFilesToDeleteToLocalStorage(filesToDeleteOnStartup);
            }
            catch (Exception e)
            {
                Logger.LogException(e.Message, e);
            }
        }

        /// <summary>
        /// Merges the new paths with any already stored under FilesToDeleteOnStartup and writes the
        /// ';'-joined result back. For example, stored 'a;b' plus the new list ['c'] gives 'c;a;b'.
        /// With an empty list nothing is read or written, and duplicates are not removed.
        /// </summary>
        internal static void AddFilesToDeleteToLocalStorage(List<string> filesToDeleteOnStartup)
        {
            if (filesToDeleteOnStartup.Count > 0)
            {
                //first add in files that we're already handling
                string startFiles = Services.Get<CredentialStore>().GetLocalStorageValue(FilesToDeleteOnStartup);
                if (!string.IsNullOrEmpty(startFiles))
                {
                    filesToDeleteOnStartup.AddRange(startFiles.Split(';'));
                }
                //then we're going to overwrite whatever is left
                Services.Get<CredentialStore>().SetLocalStorageValue(FilesToDeleteOnStartup, string.Join(";", filesToDeleteOnStartup.ToArray()));
            }
        }

        /// <summary>
        /// To be called on appstart
        /// </summary>
        /// <returns></returns>
        public static async Task DeleteResourcesFromDisk()
        {
            // Tries each stored path once, then clears the stored list whatever the outcome, so a
            // path that fails again is not retried on a later start.
            string stringFiles = Services.Get<CredentialStore>().GetLocalStorageValue(FilesToDeleteOnStartup);
            if (!string.IsNullOrEmpty(stringFiles))
            {
                string[] files = stringFiles.Split(';');
                foreach (var deletion in files)
                {
                    try
                    {
                        bool dialogResult = await Services.Get<FileManager>().DeleteFile(deletion, GfDirectory.Files);
                        Logger.Log(LogLevel.Info, "delete file " + deletion + " " + (dialogResult ? "SUCCESS" : "FAILED"));
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }
                }
                Services.Get<CredentialStore>().SetLocalStorageValue(FilesToDeleteOnStartup, "");
            }
        }

        /// <summary>
        /// Adds the path when the list is not null and returns the same list.
        /// </summary>
        private List<string> AddFilesToList(string filePath, List<string> filesToDelete)
        {
            filesToDelete?.Add(filePath);
            return filesToDelete;
        }

        /// <summary>
        /// Returns the server's comparison snapshot, or null when the call does not succeed.
        /// </summary>
        public async Task<SyncObjectDef> CompareData()
        {
            var result = await webService.DataCompareSync();
            if (result.ReturnStatus == WSResult.Success)
            {
                return result.ExtraInformation;
            }
            return null;
        }



        /// <summary>
        /// Passes the server's ids for each entity type to the database cleanup methods as a
        /// quoted, comma-separated list, so two ids give 'id1','id2'. Forms use the unedited
        /// variant, and the data source list is reused for data source rows. Every collection in
        /// syncDef must be non-null, since Select on null throws. The deleted-item cleanups for
        /// data source rows and files run last.
        /// </summary>
        public void DeleteData(SyncObjectDef syncDef)
        {
            var db = Services.Get<Database>();

            db.Cleanup<Template>(string.Join(",", syncDef.Templates.Select(x => "'" + x.Id.ToString() + "'").ToList().ToArray()));
            db.CleanupUnedited<Form>(string.Join(",", syncDef.Forms.Select(x => "'" + x.Id.ToString() + "'").ToList().ToArray()));
            db.Cleanup<JargonException>(string.Join(",", syncDef.JargonExceptions.Select(x => "'" + x.Id.ToString() + "'").ToList().ToArray()));
            var dataSourceList = string.Join(",", syncDef.DataSources.Select(x => "'" + x.Id.ToString() + "'").ToList().ToArray());
            db.Cleanup<DataSource>(dataSourceList);
            db.CleanupDataSourceRows(dataSourceList);
            db.Cleanup<Employee>(string.Join(",", syncDef.Employees.Select(x => "'" + x.Id.ToString() + "'").ToList().ToArray()));
            db.Cleanup<Group>(string.Join(",", syncDef.Groups.Select(x => "'" + x.Id.ToString() + "'").ToList().ToArray()));
            db.Cleanup<ItemCollection>(string.Join(",", syncDef.ItemCollections.Select(x => "'" + x.Id.ToString() + "'").ToList().ToArray()));
            
            db.CleanupDeletedItems<DataSourceRow>();
            db.CleanupUneditedDeletedItems<File>();
        }

        /// <summary>
        /// Removes each listed form's attachment files from the device, treating a null list from
        /// the database as empty. An error stops the remaining forms and is logged.
        /// </summary>
        public async Task DeleteFileAttachmentsForForms(List<string> formIds)
        {
            try
            {
                foreach (var formId in formIds)
                {
                    List<Files.FileManagementModels.FileModel> files = Services.Get<FileManagementService>().GetFileAttachmentsFromDB(formId);
                    
                    foreach (var file in files ?? new List<Files.FileManagementModels.FileModel>())
                    {
                        await Services.Get<FileManagementService>().DeleteFileFromDevice(file.Id.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Error deleting old file attachments", e);
            }
        }





        /// <summary>
        /// Uploads file data to the cached upload location and returns the file's storage URL, or
        /// null on any failure. The location is refetched when missing or when it expires within
        /// the next hour: one expiring in 30 minutes triggers a refresh, one expiring in two hours
        /// does not. It is requested with the current file's id, then reused for later files.
        /// </summary>
        public async Task<string?> UploadFile(FileDef fileDef)
        {
            if (_fileUploadUrl == null || _fileUploadUrl.ExpirationDate < DateTime.UtcNow.AddHours(1))
            {
                var fileUploadResult = await webService.GetFileUploadUrl(fileDef.Id.ToString());
                if (fileUploadResult.ReturnStatus != WSResult.Success)
                {
                    return null;
                }
                _fileUploadUrl = fileUploadResult.ExtraInformation;
            }

            // The upload URL is BaseUrl plus the file id plus QueryString; the URL returned on
            // success leaves out the query string.
            var url = $"{_fileUploadUrl.BaseUrl}{fileDef.Id}{_fileUploadUrl.QueryString}";
            var saveResult = await webService.MakeFileUploadStreamRequest(url, fileDef.Data, fileDef.ContentType, 60000);
            switch (saveResult.ReturnStatus)
            {
                case WSResult.Success:
                    return $"{_fileUploadUrl.BaseUrl}{fileDef.Id}";
                // An Unauthorized response drops the cached location so the next call fetches a
                // new one.
                case WSResult.Unauthorized:
                    _fileUploadUrl = null;
                    return null;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Clears templateDef.Files, then loads the template's files only when SyncLevel is above
        /// 2. Lower levels and any error return false, which DownloadTemplatePDFsAsync stores as
        /// AllFilesExist.
        /// </summary>
        private async Task<bool> extractFiles(TemplateDef templateDef)
        {
            templateDef.Files = null;
            try
            {
                //0:Setting, 1: GPS , 2: PDF
                if (templateDef.SyncLevel > 2)
                {
                    return await Services.Get<FileManager>().LoadTemplateFiles(templateDef);
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Info, "Unable to load template files: " + JargonManager.ExceptionToString(e));
                return false;
            }

            return false;
        }
    }
}
