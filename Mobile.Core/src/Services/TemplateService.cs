using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Models;
using Mobile.Common.Services;
using Mobile.Core.Adapters;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;
using Mobile.Core.Exceptions;
using Mobile.Core.Helpers;
using System.Threading;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;

namespace Mobile.Core.Services
{
    public class TemplateService : ITemplateService
    {
        private readonly ILogger _logger;
        private readonly ITemplateRepository _templateRepository;
        private readonly ITemplateVersionRepository _templateVersionRepository; 
        private readonly IRecentItemsRepository _recentItemsRepository; 
        private readonly IFormRepository _formRepository;
        private readonly IFileRepository _fileRepository;
        private readonly IDownloader _downloader;
        private readonly IApimClient _apimClient;
        private readonly IFileClient _fileClient;
        private readonly IEventBroker _eventBroker;

        public TemplateService(
            ILogger<TemplateService> logger,
            IEventBroker eventBroker,
            ITemplateRepository templateRepository, 
            ITemplateVersionRepository templateVersionRepository, 
            IRecentItemsRepository recentItemsRepository,
            IFormRepository formRepository, 
            IFileRepository fileRepository,
            IDownloader downloader,
            IApimClient apimClient,
            IFileClient fileClient)
        {
            _logger = logger;
            _templateRepository = templateRepository;
            _templateVersionRepository = templateVersionRepository;
            _recentItemsRepository = recentItemsRepository;
            _formRepository = formRepository;
            _fileRepository = fileRepository;
            _downloader = downloader;
            _apimClient = apimClient;
            _fileClient = fileClient;
            _eventBroker = eventBroker;
        }

        public IEnumerable<TemplateDbo> GetAllTemplates()
        {
            return _templateRepository.GetAll();
        }

        public TemplateDbo Get(Guid id)
        {
            return _templateRepository.Get(id);
        }

        public TemplateVersionDbo GetLatestVersion(Guid templateId)
        {
            return _templateVersionRepository.GetLatestVersion(templateId);
        }

        public void AddAfterLogin(IEnumerable<TemplateDbo> templates)
        {
            templates = CheckVersionIds(templates, nameof(AddAfterLogin));

            // Login returns minimal templates
            foreach (var template in templates)
            {
                template.FillLegacyPropertiesForMinimal();
            }

            var versions = GetVersionsForTemplates(templates).ToList();

            // Mark versions as download required - since these came from login they don't have the full file/pages/form
            versions.ForEach(x => x.DownloadRequired = true);

            // Login replaces the whole local template set, so everything stored before is removed
            // first.
            _templateVersionRepository.DeleteAll();
            _templateRepository.DeleteAll();

            // Relationship constraint requires versions to be saved first
            _templateVersionRepository.BulkInsert(versions);
            _templateRepository.BulkInsert(templates);
        }

        public void SaveMinimalTemplates(IEnumerable<TemplateDbo> templates)
        {
            templates = CheckVersionIds(templates, nameof(SaveMinimalTemplates));

            foreach(var template in templates)
            {
                template.FillLegacyPropertiesForMinimal();
            }

            var versions = GetVersionsForTemplates(templates).ToList();

            var savedIds = _templateVersionRepository.SaveMinimal(versions);

            // Only save templates that successfully got saved
            var toSave = templates.Where(x => savedIds.Contains(x.Id)).ToList();
            toSave.ForEach(x => x.HideTemplate = false);

            _templateRepository.Save(toSave);
            _templateRepository.SetFolderNames();
        }

        // Some legacy templates don't have a template version
        public void AddMinimalVersionsForFormsMissingVersions()
        {
            var versions = _templateVersionRepository.GetForFormsMissingVersions();
            _templateVersionRepository.SaveMinimal(versions);
        }

        // This method takes a set of templateIds that needs to be delete as a result of a change on the backend
        // This set of ids will be simplified to find versionIds that are in use by a form,
        // and versionIds that are not in use.
        // Those latter ids are the ones that are actually deleted, though we have to mark them deleted so we can submit those on sync.
        public void DeleteTemplates(IEnumerable<Guid> templateIds)
        {
            // Templates with any version used by a form are hidden rather than deleted, because
            // forms still need their versions.
            var versionsUsedByForms = _templateVersionRepository.GetTemplateVersionsUsedByForms();

            // We have to update templates in use to hide them since they possibly have versions required for
            // and existing form so were not returned as ids to delete.
            var templateIdsToHide = templateIds.Where(x =>versionsUsedByForms.Any(v => v.TemplateId == x));

            // Get templates that are not in use by forms since those won't be returned for deleting
            var templateIdsToDelete = templateIds.Where(x => !templateIdsToHide.Contains(x));

            // These versionIds are the versions that are actually being deleted
            var versionIdsToDelete = _templateVersionRepository.GetAllTemplateVersionIds()
                .Where(x => templateIds.Any(t => t == x.TemplateId) && !versionsUsedByForms.Any(v => v.VersionId == x.VersionId));

            _templateRepository.Hide(templateIdsToHide);
            _templateRepository.Delete(templateIdsToDelete);
            _templateVersionRepository.Delete(versionIdsToDelete);
        }

        public IEnumerable<TemplateVersionId> GetTemplatesToDownload(IEnumerable<Guid> formIds = null)
        {
            // An empty list means no forms are selected, so nothing is downloaded. A null list
            // means all versions flagged for download.
            if (formIds != null && !formIds.Any())
            {
                return new List<TemplateVersionId>();
            }

            var versionIds = (formIds == null ? _templateVersionRepository.GetTemplateVersionsToDownload(ApplicationSyncLevel.Download) : _templateVersionRepository.GetFormTemplateVersionsToDownload(formIds, ApplicationSyncLevel.Download)).ToList();

            // Version rows that forms need but that are not yet in the list are added, matched on
            // both template id and version id, so none appear twice.
            var forMissingVersions = _templateVersionRepository.GetForFormsMissingVersions();
            foreach(var missingVersion in forMissingVersions)
            {
                if (!versionIds.Any(x => x.TemplateId == missingVersion.TemplateId && x.VersionId == missingVersion.Id))
                {
                    versionIds.Add(new TemplateVersionId { TemplateId = missingVersion.TemplateId, VersionId = missingVersion.Id });
                }
            }

            return versionIds;
        }

        public async Task DownloadFullTemplates(IEnumerable<TemplateVersionId> templateIds, bool isRecentTemplates = false, CancellationToken cancellationToken = default)
        {
            if (!templateIds.Any())
            {
                return;
            }

            var total = templateIds.Count();

            // The batch callback returns the ids the server did not send back, so DownloadBatches
            // can collect them as missing. An HTTP failure returns an empty list, so that batch is
            // not retried here. Its versions keep DownloadRequired set and are tried again on a
            // later download.
            var updateStatus = async (IEnumerable<TemplateVersionId> ids, DownloadState state) =>
            {
                try
                {
                    cancellationToken.ThrowIfStopping();

                    // Return all versions of the templateIds that failed to update
                    var templateDtos = await _apimClient.Post<IEnumerable<TemplateDto>>("TemplateService", "templates/getbatch", new TemplateBatchRequestDto { Templates = ids}, cancellationToken);

                    templateDtos.SetDatesAsUtc();

                    SaveFullTemplates(templateDtos, isRecentTemplates);

                    // Find the ids that failed to save (versions missing)
                    var failedDownloadIds = ids.Where(x => !templateDtos.Any(t => t.Id == x.TemplateId && t.VersionId == x.VersionId));

                    state.UpdateStatus(templateDtos.Count(), tally => _eventBroker.UpdateSyncText(isRecentTemplates ? JargonManager.SYNC_DOWNLOADINGRECENTTEMPLATES : JargonManager.SYNC_DOWNLOADINGTEMPLATES, tally, total));

                    return failedDownloadIds;
                }
                catch (HttpException ex)
                {
                    // If the batch fails move on. We have downloadRequired = TRUE so we can re-attempt this later.
                    _logger.LogWrappedError("Error downloading templates batch.", $"IDs = {ids.ToJson()}", ex);

                    return new List<TemplateVersionId>();
                }
            };

            // Missing ids are retried through the sync endpoint, keyed by the form versions that
            // reference them.
            var missingIds = await _downloader.DownloadBatches("Templates", templateIds, updateStatus, cancellationToken);

            cancellationToken.ThrowIfStopping();

            await DownloadFullMissingTemplates(missingIds, isRecentTemplates, cancellationToken);

            // Now that we're done, insert the recent templates into the Recent repo (if we're supposed to)
            if (isRecentTemplates)
            {
                // Ids that came back missing are recorded as recent too, all with the current time
                // as the access date.
                _recentItemsRepository.Upsert(templateIds.Concat(missingIds).Distinct().Select(x => new RecentItemDbo { Id = x.TemplateId, ItemType = RecentItemType.Template, AccessDate = DateTime.UtcNow.ToDbDate()}));
            }
        }

        // Gets the template version's files: Template file (.pdf) & template page files (images)
        public async Task DownloadTemplateDependencies(bool forSync, CancellationToken cancellationToken = default)
        {
            await DownloadTemplateThumbnails(null, cancellationToken);

            cancellationToken.ThrowIfStopping();

            var versions = _templateVersionRepository.GetTemplateVersionsNeedingFiles();

            // For sync set IDs should only include downloading sync level 3 versions
            if (forSync)
            {
                // During sync, only versions at the Sync level or higher get their files
                // downloaded.
                versions = versions.Where(x => x.SyncLevel >= ApplicationSyncLevel.Sync);
            }

            // Exit method if nothing to download
            if (!versions.Any() || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var fileIds = new List<Guid>();
            var versionFileIds = new Dictionary<Guid, IEnumerable<Guid>>();

            // A version whose page data cannot be read is logged and skipped. It has no entry in
            // versionFileIds, so it is never marked as having all its files.
            foreach (var version in versions)
            {
                try
                {
                    var vFileIds = GetFileIdsForVersion(version);
                    fileIds.AddRange(vFileIds);
                    // Add throws on a duplicate key. That exception is caught below, which keeps
                    // the first entry and logs the repeated one.
                    versionFileIds.Add(version.Id, vFileIds);
                }
                catch (Exception ex)
                {
                    _logger.LogWrappedError("Error getting template version's files", $"Template Version ID = {version?.Id}", ex);
                }
            }

            if (!fileIds.Any() || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var total = fileIds.Count();

            // Stop and network-loss exceptions are rethrown so the whole download halts. Any other
            // failure returns Guid.Empty, and the filter after the download removes it.
            var updateStatus = async (Guid fileId, DownloadState state) =>
            {
                try
                {
                    // Download template files
                    await _fileClient.DownloadIfNotExists(fileId, cancellationToken);

                    // Set as downloaded
                    _fileRepository.Upsert(new FileDbo { Id = fileId,  Location = fileId.ToString() });

                    state.UpdateStatus(1, tally => _eventBroker.UpdateSyncText(JargonManager.SYNC_DOWNLOADINGTEMPLATERESOURCES, tally, total));

                    return fileId;
                }
                catch (StoppingException)
                {
                    // Bubble these exceptions since DownloadIfNotExists turns all exceptions into a null
                    throw;
                }
                catch (NetworkLostException)
                {
                    // Bubble these exceptions since DownloadIfNotExists turns all exceptions into a null
                    throw;
                }
                catch (Exception ex)
                {
                    // Tried to download a file that doesn't have a corresponding record - move on - it's been logged, we'll try again later
                    _logger.LogWrappedError("Error downloading template gile.", $"File ID = {fileId}", ex);

                    return default;
                }
            };

            var results = await _downloader.Download("Template File", fileIds, updateStatus, cancellationToken);

            // Guid.Empty here marks a file that failed to download.
            results = results.Where(x => x != default);

            // Set Templates Version downloaded
            foreach (var version in versions)
            {
                // A version is marked complete only when every one of its page and original PDF
                // files downloaded. A version with no files passes All trivially and is also
                // marked.
                if (versionFileIds.ContainsKey(version.Id) && versionFileIds[version.Id].All(x => results.Contains(x)))
                {
                    _templateRepository.SetAllFilesExist(new TemplateVersionId { TemplateId = version.TemplateId, VersionId = version.Id });
                    _templateVersionRepository.SetAllFilesExist(version.TemplateId, version.Id);
                }
            }
        }

        public void SetFolderNames()
        {
            _templateRepository.SetFolderNames();
        }

        // If the template IDs are null selecte any templates that need a thumbnail.
        // Otherwise, select templates that need a thumbnail and are in the given list
        public async Task DownloadTemplateThumbnails(IEnumerable<Guid> templateIds, CancellationToken cancellationToken = default)
        {
            var templates = _templateRepository.GetTemplatesNeedingThumbnails();

            // A null list means every template that needs a thumbnail. A non-null list narrows
            // that set.
            if (templateIds != null)
            {
                templates = templates.Where(x => templateIds.Contains(x.TemplateId));
            }

            if (!templates.Any() || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var total = templates.Count();

            var updateStatus = async (TemplateFile templateAndFileId, DownloadState state) =>
            {
                try
                {
                    var filename = templateAndFileId.FileId.ToThumnailFilename();

                    // Download file from get file blobs endpoint
                    var fileDbo = await _fileClient.DownloadIfNotExists(templateAndFileId.FileId, filename, cancellationToken);

                    cancellationToken.ThrowIfStopping();

                    // A null result means the download did not produce a file. No thumbnail is
                    // stored and progress is not advanced.
                    if (fileDbo != null)
                    {
                        _templateRepository.UpdateThumbnail(templateAndFileId.TemplateId, fileDbo.FileContent, fileDbo.SavedFilename);

                        cancellationToken.ThrowIfStopping();

                        _eventBroker.Emit<TemplateThumbnailDownloadedEvent>(new TemplateThumbnailDownloadedEvent(templateAndFileId.TemplateId));

                        state.UpdateStatus(1, tally => _eventBroker.UpdateSyncText(JargonManager.SYNC_DOWNLOADINGTHUMBNAILS, tally, total));
                    }
                }
                catch (StoppingException)
                {
                    // Bubble these exceptions since DownloadIfNotExists turns all exceptions into a null
                    throw;
                }
                catch (NetworkLostException)
                {
                    // Bubble these exceptions since DownloadIfNotExists turns all exceptions into a null
                    throw;
                }
                catch (Exception ex)
                {
                    // Tried to download a file that doesn't have a corresponding record - move on - it's been logged, we'll try again later
                    _logger.LogWrappedError("Error downloading template thumbnail.", $"Template ID = {templateAndFileId.TemplateId}, File ID = {templateAndFileId.FileId}", ex);
                }
            };

            await _downloader.Download("Template Thumbnail", templates, updateStatus, cancellationToken);
        }

        public void MoveTemplatesToRoot(IEnumerable<Guid> folderIds)
        {
            _templateRepository.MoveTemplatesToRoot(folderIds);
            _eventBroker.Emit<TemplatesChangedEvent>();
        }

        private async Task DownloadFullMissingTemplates(IEnumerable<TemplateVersionId> templateVersionIds, bool isRecentTemplates, CancellationToken cancellationToken) 
        {
            // Count() may enumerate the sequence passed in more than once. An empty set returns
            // before any repository or network call.
            if (templateVersionIds.Count() == 0)
            {
                // Exit if no templates to download
                return;
            }

            // Only versions referenced by forms are requested here. Missing ids that no form uses
            // are dropped.
            var versionIds = _formRepository.GetTemplateVersions(templateVersionIds);

            var total = templateVersionIds.Count();

            var missingIdTask = async (IEnumerable<FormTemplateVersionId> ids, DownloadState state) =>
            {
                // Get data
                try
                {
                    var templatesDtos = (await _apimClient.Post<IEnumerable<TemplateDto>>("TemplateService", "templates/sync/templates/getbatch", ids, cancellationToken)).ToList();

                    cancellationToken.ThrowIfStopping();

                    // Don't show any templates that were downloaded as part of a sync since they weren't selected by the BU
                    templatesDtos.ForEach(x => x.HideTemplate = true);

                    SaveFullTemplates(templatesDtos, isRecentTemplates);

                    cancellationToken.ThrowIfStopping();

                    state.UpdateStatus(templatesDtos.Count(), tally => _eventBroker.UpdateSyncText(isRecentTemplates ? JargonManager.SYNC_DOWNLOADINGRECENTTEMPLATES : JargonManager.SYNC_DOWNLOADINGTEMPLATES, tally, total));
                }
                catch (HttpException ex)
                {
                    // If the batch fails move on. We have downloadRequired = TRUE so we can re-attempt this later.
                    _logger.LogWrappedError("Error downloading sync template versions.", $"IDs = {ids.ToJson()}", ex);
                }
            };

            await _downloader.DownloadBatches("Templates", versionIds, missingIdTask, cancellationToken);
        }

        /// <summary>
        /// Versions are deduplicated by version id, so templates that share a version yield one
        /// row. VersionId.Value assumes CheckVersionIds has already removed templates without a
        /// version.
        /// </summary>
        private List<TemplateVersionDbo> GetVersionsForTemplates(IEnumerable<TemplateDbo> templates)
        {
            // Fill out version objects
            var versions = new List<TemplateVersionDbo>();
            foreach (var template in templates)
            {
                if (!versions.Any(x => x.Id == template.VersionId))
                {
                    versions.Add(new TemplateVersionDbo
                    {
                        Id = template.VersionId.Value,
                        TemplateId = template.Id,
                        Name = template.Name,
                        FileId = template.FileId,
                        SyncLevel = template.SyncLevel,
                        LastUpdatedDate = template.LastUpdatedDate
                    });
                }
            }

            return versions;
        }

        private void SaveFullTemplates(IEnumerable<TemplateDto> dtos, bool isRecent)
        {
            var versions = dtos.ToVersionDbos();

            var saveToTemplates = new List<Guid>();
            // A version whose Save returns false is skipped, and its template record is neither
            // inserted nor updated below.
            foreach (var version in versions)
            {
                // Clear flags that might have been on since this might overwrite a version we've already downloaded
                version.DownloadRequired = false;
                version.AllFilesExist = false;

                if(_templateVersionRepository.Save(version))
                {
                    saveToTemplates.Add(version.TemplateId);
                }
            }

            // Convert full dtos to DBOs
            var templates = dtos.Where(x => saveToTemplates.Contains(x.Id)).ToDbos();

            templates = CheckVersionIds(templates, nameof(SaveFullTemplates)).ToList();

            foreach (var template in templates)
            {
                template.FillLegacyPropertiesForFull();

                var originalTemplate = _templateRepository.Get(template.Id);
                if (originalTemplate == null)
                {
                    _templateRepository.Save(template);
                    continue;
                }

                // Update file Id and delete thumb if the new file id's don't match
                var version = _templateVersionRepository.GetLatestVersion(template.Id);
                template.FileId = version?.FileId;
                _templateRepository.Update(template);

                // Set ThumbPath to null if they don't match so we download a new one
                if (!string.IsNullOrWhiteSpace(originalTemplate.ThumbPath))
                {
                    // A saved thumbnail is named after its file id with a "-thumb" suffix, so
                    // stripping the suffix recovers the id it was made from. For example
                    // "3f2a...-thumb.png" yields "3f2a...".
                    var storedFileId = Path.GetFileNameWithoutExtension(originalTemplate.ThumbPath).Replace("-thumb", "");

                    // This compares against the template's new file id, set by the update above.
                    if (template.FileId?.ToString() != storedFileId)
                    {
                        _templateRepository.UpdateThumbnail(template.Id, null, null);
                    }
                }
            }
            
            if (isRecent)
            {
                _templateRepository.SetLastUsedDates(templates);
            }
        }

        private IEnumerable<Guid> GetFileIdsForVersion(TemplateVersionDbo version)
        {
            var fileIds = new List<Guid>();

            var template = version.ToTemplateDto();
            // Both the page image and its original PDF file id are collected. Empty ids are
            // filtered out on return.
            if (template?.Pages != null)
            {
                foreach (var page in template.Pages)
                {
                    fileIds.Add(page.FileId);
                    fileIds.Add(page.OriginalPdfFileId);
                }
            }

            return fileIds.Where(x => x != default);
        }

        private IEnumerable<TemplateDbo> CheckVersionIds(IEnumerable<TemplateDbo> templates, string method)
        {
            // Templates with a null or empty version id are dropped and logged, because a version
            // row cannot be built for them. The result is a deferred query over the input.
            var tempsWithoutVersionIds = templates.Where(x => x.VersionId == null || x.VersionId == Guid.Empty);
            if (tempsWithoutVersionIds.Any())
            {
                templates = templates.Where(x => x.VersionId != null && x.VersionId != Guid.Empty);

                _logger.LogWrappedError("TemplateService.CheckVersionIds - (debug) template version missing", $"Method = {method}, Template IDs = [{string.Join(", ", tempsWithoutVersionIds.Select(x => x.Id.ToString()))}]");
            }

            return templates;
        }
    }
}
