/*
 * Keeps locally stored forms in step with the remote template service: it downloads form batches,
 * merges them into local copies, fetches the files their values reference, uploads changed forms
 * with their files, pushes soft deletions and runs queued form actions. Downloaded forms pass
 * through MergeForm, which decides per field whether a pending local edit or the incoming value
 * wins, and are saved with AllFilesExist false so DownloadFormDependencies later fetches their
 * attachments. Uploads go form by form: files, then original images, then the form PUT, then
 * ClearOperations under the form manager's save lock. Cancellation is checked between steps, and
 * where per-item errors are caught, StoppingException and NetworkLostException are rethrown while
 * other failures are logged and the item skipped.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Core.Adapters;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;
using Mobile.Core.Exceptions;
using Mobile.Core.Helpers;
using Client.Core.ServiceAccessLayer.Files;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Mobile.Core.Services;

public class FormService(
	ILogger<FormService> logger,
	IEventBroker eventBroker,
	IFormRepository formRepository,
	IQueuedFormActionRepository queuedFormActionRepository,
	IFileRepository fileRepository,
	IFileManagementFileRepository fileManagementFileRepository,
	IRecentItemsRepository recentItemsRepository,
	IApimClient apimClient,
	IDownloader downloader,
	IFileSystemClient fileSystemClient,
	IFileClient fileClient,
	IPermissionUtility permissionUtility,
	IStateAdapter stateAdapter,
	IFormManagerAdapter formManagerAdapter,
	ISessionManager sessionManager) : IFormService
{
	public FormDbo Get(Guid id)
	{
		return formRepository.Get(id);
	}

	/// <summary>
	/// Replaces every stored form with the given ones, each flagged DownloadRequired because only
	/// minimal data is known; SaveDownloadedForms clears the flag once full content is merged. An
	/// empty sequence returns before the hard delete, so existing forms are kept rather than wiped.
	/// </summary>
	public void AddAfterLogin(IEnumerable<FormDbo> forms)
	{
		var formList = forms.ToList();
		if (!formList.Any())
		{
			return;
		}

		formList.ForEach(x => x.DownloadRequired = true);
		formRepository.HardDeleteAll();
		formRepository.BulkInsert([.. formList]);
	}

	/// <summary>
	/// An empty sequence is a no-op, so the repository is never called with an empty list.
	/// </summary>
	public void SaveMinimalForms(IEnumerable<FormDbo> forms)
	{
		var formList = forms.ToList();
		if (!formList.Any())
		{
			return;
		}

		formRepository.SaveMinimal(formList);
	}

	/// <summary>
	/// Only marks forms as deleted; ProcessDeletedForms later reads these back, sends them to the
	/// server and hard-deletes them.
	/// </summary>
	public void SoftDeleteForms(IEnumerable<Guid> formIds)
	{
		var formList = formIds.ToList();
		if (!formList.Any())
		{
			return;
		}

		formRepository.SoftDelete(formList);
	}

	public async Task HardDeleteForms(IEnumerable<Guid> formIds)
	{
		var formList = formIds.ToList();
		if (!formList.Any())
		{
			return;
		}

		// Dependencies go first because HardDeleteFormDependencies reads the form rows to find
		// their file IDs; deleting the rows first would leave those files behind.
		await HardDeleteFormDependencies(formList);
		formRepository.HardDelete(formList);
	}

	/// <summary>
	/// Collects the file IDs referenced by the forms' values and table cells, removes their file
	/// records, then removes the files on disk.
	/// </summary>
	public async Task HardDeleteFormDependencies(IEnumerable<Guid> formIds)
	{
		var forms = formRepository.Get(formIds).ToList();
	
		var fileIds = new List<Guid>();
		foreach (var form in forms)
		{
			var formFileIds = GetFileIdsForForm(form).ToList();
			fileIds.AddRange(formFileIds);
		}
	
		fileRepository.HardDelete(fileIds);
	
		// Each file is deleted under two names, the hyphenated GUID and the same GUID with hyphens
		// stripped, e.g. "1b4e28ba-2fa1-11d2-883f-0016d3cca427" and
		// "1b4e28ba2fa111d2883f0016d3cca427", so a file stored under either spelling is removed.
		var fileNames = fileIds.Select(x => x.ToString()).ToList();
		fileNames.AddRange(fileIds.Select(x => x.ToString().Replace("-", string.Empty)));
		await fileSystemClient.DeleteFiles(fileNames, FileSystemFolder.Files);
	}
	
	public IEnumerable<Guid> GetFormIdsToDownload(int? maxItems = null)
	{
		return formRepository.GetFormIdsToDownload(maxItems);
	}

    /// <summary>
    /// Fetches full form content in batches through the downloader, merges each batch into local
    /// storage and returns the saved IDs; with isRecentForms those IDs are also recorded as
    /// recently accessed forms. A batch failing with HttpException returns null instead of
    /// throwing.
    /// </summary>
    public async Task<IEnumerable<Guid>> DownloadFullForms(IEnumerable<Guid> formIds, bool isRecentForms = false,
        CancellationToken cancellationToken = default)
    {
        var ids = formIds.ToList();
		if (!ids.Any())
		{
			return [];
		}

		var total = ids.Count();
		// The lambda's ids parameter shadows the outer list and holds only the current batch,
		// while total stays the overall count for progress text.
		var results = await downloader.DownloadBatches("Forms", ids, async (ids, state) =>
		{
			try
			{
				var dtos = await apimClient.Post<IEnumerable<FormDto>>("TemplateService", "forms/getbatch", new FormBatchRequestDto { FormIds = ids }, cancellationToken);
				cancellationToken.ThrowIfStopping();

				// Forms whose template version ID is null or Guid.Empty are logged and dropped, so
				// they are never saved; in a batch of 3 where one has Guid.Empty, 2 forms are
				// saved and returned.
				var withoutTemplateVersionId = dtos.Where(x => !x.TemplateVersionId.HasValue || x.TemplateVersionId == Guid.Empty).ToList();
				if (withoutTemplateVersionId.Any())
				{
					logger.LogWrappedError($"FormService.DownloadFullForms - (debug) template version ID missing", $"Form IDs = [{string.Join(", ", withoutTemplateVersionId.Select(x => x.Id))}]");
					dtos = dtos.Where(x => x.TemplateVersionId.HasValue && x.TemplateVersionId != Guid.Empty).ToList();
				}

				dtos.SetDatesAsUtc();
				var addedIds = SaveDownloadedForms(dtos);
				cancellationToken.ThrowIfStopping();
		
				// Progress advances by the batch size requested, not by the number saved, so in
				// the example above it still moves by 3.
				state.UpdateStatus(ids.Count(), tally => eventBroker.UpdateSyncText(isRecentForms ? JargonManager.SYNC_DOWNLOADINGRECENTFORMS : JargonManager.SYNC_DOWNLOADINGFORMS, tally, total));
				return addedIds;
			}
			catch (HttpException e)
			{
				// A 404 is not logged, any other status is; both give a null result for the batch.
				if (e.StatusCode != System.Net.HttpStatusCode.NotFound)
				{
					logger.LogWrappedError("Error downloading forms batch.", $"Form IDs = {ids.ToJson()}", e);
				}
				return null;
			}
		}, cancellationToken);
		
		if (isRecentForms)
		{
			// Every returned ID is stamped as a form accessed now, in UTC converted to the
			// database date format.
			recentItemsRepository.Upsert(results.Select(x => new RecentItemDbo
			{
				Id = x,
				ItemType = RecentItemType.Form,
				AccessDate = DateTime.UtcNow.ToDbDate()
			}));
		}
    
		return results;
    }

    /// <summary>
    /// Takes the forms the repository reports as needing files, downloads each referenced file not
    /// already present, records it, and marks a form AllFilesExist only when all of its files
    /// succeeded.
    /// </summary>
    public async Task DownloadFormDependencies(CancellationToken cancellationToken = default)
    {
        var forms = formRepository.GetFormsNeedingFiles();
    
        cancellationToken.ThrowIfStopping();
    
        var fileIds = new List<Guid>();
        var formFileIds = new Dictionary<Guid, IEnumerable<Guid>>();
        foreach (var form in forms)
        {
            var ids = GetFileIdsForForm(form);
            fileIds.AddRange(ids);
            formFileIds.Add(form.Id, ids);
        }
    
        // With no file IDs at all the method returns here, so forms referencing no files are not
        // marked AllFilesExist on this path.
        if (!fileIds.Any())
        {
            return;
        }
        
        var total = fileIds.Count();
        var results = await downloader.Download("Form File", fileIds, async (fileId, state) =>
        {
            try
            {
                await fileClient.DownloadIfNotExists(fileId, cancellationToken);
                cancellationToken.ThrowIfStopping();

                fileRepository.Upsert(new FileDbo { Id = fileId, Location = fileId.ToString() });
                state.UpdateStatus(1, tally => eventBroker.UpdateSyncText(JargonManager.SYNC_DOWNLOADINGATTACHMENTS, tally, total));
                return fileId;
            }
            catch (StoppingException) { throw; }
            catch (NetworkLostException) { throw; }
            catch (Exception e)
            {
                // Errors other than stopping or network loss are logged and give default(Guid),
                // which the filter below removes.
                logger.LogWrappedError("Error downloading fileId.", $"File ID = {fileId}", e);
                return default;
            }
        }, cancellationToken);

        // A form with even one failed download fails the All check below and stays unmarked.
        results = results.Where(x => x != default);
        
        // Check to see if all files were downloaded. If so, mark it as such.
        foreach (var form in forms.Where(form => formFileIds[form.Id].All(x => results.Contains(x))))
        {
            // A form whose values reference no files passes All vacuously and is marked here too,
            // provided some other form had files to download.
            formRepository.SetAllFilesExist(form.Id);
        }   
    }

	/// <summary>
	/// Uploads each pending form in turn with progress text, then emits FormsUploadedEvent with the
	/// uploaded IDs and returns their count. A form whose upload fails or whose operations are not
	/// fully cleared is skipped: it is not counted and its queued actions do not run.
	/// </summary>
	public async Task<int> UploadForms(CancellationToken cancellationToken = default)
	{
		var forms = formRepository.GetFormsToUpload();
		if (!forms.Any())
		{
			return 0;
		}

		cancellationToken.ThrowIfStopping();
		var total = forms.Count();
		var uploadedIds = new List<Guid>();
		var tally = 0;
		foreach (var form in forms)
		{
			eventBroker.UpdateSyncText(JargonManager.SYNC_SAVINGFORMS, ++tally, total);
            if (!await UploadForm(form.Id, cancellationToken)) continue;
            var session = await sessionManager.GetSessionInfo();
            var dto = form.ToDto();
            // After a successful upload, a form with no owner or owned by another user than the
            // session's is hard-deleted locally.
            if (!dto.UserId.HasValue || dto.UserId.Value != session.UserId)
            {
                formRepository.HardDelete(form.Id);
            }
            // Queued actions for this form run only after it was uploaded and its operations
            // cleared.
            var actions = queuedFormActionRepository.GetForForm(form.Id);
			await ExecuteFormActions(actions, cancellationToken);			
			cancellationToken.ThrowIfStopping();
			uploadedIds.Add(form.Id);
		}
		
		// The event is emitted even when no form uploaded, carrying an empty list.
		eventBroker.Emit(new FormsUploadedEvent { UpdatedIds = uploadedIds });
		return uploadedIds.Count();
	}

	/// <summary>
	/// Sends each soft-deleted form that has a RevisionId to the server, then hard-deletes locally
	/// those that succeeded. Forms without a RevisionId are never sent but stay in formIds and are
	/// hard-deleted anyway.
	/// </summary>
	public async Task ProcessDeletedForms(CancellationToken cancellationToken = default)
	{
		var forms = formRepository.GetSoftDeletedForms().ToList();
		if (!forms.Any())
		{
			return;
		}
		
		var formIds = forms.Select(x => x.Id).ToList();
		var dtos = forms.Where(x => !string.IsNullOrWhiteSpace(x.RevisionId)).ToDtos().ToList();
		foreach (var dto in dtos)
		{
			try
			{
				var result = await apimClient.Put<FormsSaveResultDto>("TemplateService", $"forms/{dto.Id}", dto, cancellationToken);
				// When the server reports errors the form stays soft-deleted locally for a later
				// run, unless the first error code is "DeletePermission", in which case the local
				// copy is still removed.
				if (result?.Errors?.Any() ?? false)
				{
					if (result?.Errors?.FirstOrDefault()?.Error?.Code != "DeletePermission")
					{
						formIds.Remove(dto.Id);
					}

					logger.LogWrappedError($"Error saving deleted form to server ({result.Errors.First().Error.Code})", $"Form ID = {dto.Id}");
				}
			}
			catch (HttpException ex)
			{
				// Any HTTP failure keeps the form soft-deleted so a later run sends it again.
				formIds.Remove(dto.Id);
				logger.LogWrappedError($"Error saving deleted form to server ({ex.StatusCode})", $"Form ID = {dto.Id}", ex);
			}
		}
		
		// if deleted form is in form manager (user is still afilliated with it), don't delte in local database
		if (stateAdapter.FormIdBeingEdited.HasValue &&
			formIds.Contains(stateAdapter.FormIdBeingEdited.Value))
		{
			formIds.Remove(stateAdapter.FormIdBeingEdited.Value);
		}
		
		await HardDeleteForms(formIds);
	}

	/// <summary>
	/// Runs every queued action for all forms; actions that fail with HttpException stay queued.
	/// </summary>
	public async Task ExecuteFormActions(CancellationToken cancellationToken)
	{
		var actions = queuedFormActionRepository.GetAll();
		await ExecuteFormActions(actions, cancellationToken);
	}

	/// <summary>
	/// A stored form that converts to a null DTO yields no file IDs.
	/// </summary>
	public IEnumerable<Guid> GetFileIdsForForm(FormDbo form)
	{
		var formDto = form.ToDto();
		if (formDto == null)
		{
			return [];
		}
		return GetFileIdsForForm(formDto);
	}

    /// <summary>
    /// Combines an incoming form with the stored copy and returns an unsaved FormDbo for the caller
    /// to persist. With no stored copy or a blank stored Value, the incoming DTO is converted as it
    /// is. Otherwise values merge per field, stored-only values and pending local tags are kept,
    /// and header fields are taken from the incoming form only when it is not older. Any exception
    /// is logged and rethrown.
    /// </summary>
    public FormDbo MergeForm(FormDto formDto, MergeType mergeType)
    {
        var existingFormDbo = formRepository.Get(formDto.Id);
        if (existingFormDbo == null || string.IsNullOrWhiteSpace(existingFormDbo.Value))
        {
            return formDto.ToDbo(true);
        }

        try
        {
            var existingFormDto = existingFormDbo.ToDto();

            var values = new List<ValueDto>();
            foreach (var value in formDto.Values)
            {
                var existingValue = existingFormDto.Values.FirstOrDefault(x => x.FieldId == value.FieldId);
                // When merging a form editor save, the stored value is kept unless the incoming value
                // itself is marked Create or Update.
                if (mergeType == MergeType.FormEditor)
                {
                    if (existingValue != null &&
                        value.Operation != CrudOperation.Add && value.Operation != CrudOperation.Update)
                    {
                        values.Add(existingValue.Clone());
                        continue;
                    }

                    // Also reached when the stored form has no value for this field, so new fields
                    // are taken from the incoming form.
                    values.Add(value.Clone());
                    continue;
                }

                // For other merge types, such as SyncDownload, the stored value wins only while it
                // carries a pending Add or Update; a stored value with Operation Update therefore
                // survives a server download, while an unmodified one is replaced.
                if (existingValue is not { Operation: CrudOperation.Add or CrudOperation.Update })
                {
                    values.Add(value.Clone());
                    continue;
                }

                values.Add(existingValue.Clone());
            }

            // Stored values for fields the incoming form lacks are appended unchanged, so they are
            // not lost in the merge.
            values.AddRange(existingFormDto.Values.Where(x => values.All(f => f.FieldId != x.FieldId)));
            // Tags are all incoming tags plus stored tags with no same-named incoming tag and an
            // Operation that is set and not default(CrudOperation).
            var tags = formDto.Tags.ToList();
            tags.AddRange(existingFormDto.Tags.Where(existingTag =>
	            !formDto.Tags.Any(x => x.Name == existingTag.Name) && existingTag.Operation.HasValue && existingTag.Operation != default(CrudOperation)));

            existingFormDto.Values = values;
            existingFormDto.Tags = tags;
            // The template version is copied onto both the DTO and the row only when the incoming
            // form has one.
            if (formDto.TemplateVersionId != null)
            {
                (existingFormDto.TemplateVersionId, existingFormDbo.TemplateVersionId) = (formDto.TemplateVersionId, formDto.TemplateVersionId.Value);
            }

            // Ties go to the incoming form; if either LastUpdatedDate is null the lifted
            // comparison is false and the stored header fields stay.
            if (formDto.LastUpdatedDate >= existingFormDto.LastUpdatedDate)
            {
                existingFormDto.Name = formDto.Name;
                existingFormDto.LastUpdatedDate = formDto.LastUpdatedDate;
                existingFormDto.LastUpdatedBy = formDto.LastUpdatedBy;
                existingFormDto.CompletedDate = formDto.CompletedDate;
                existingFormDto.UserId = formDto.UserId;
                existingFormDto.GroupId = formDto.GroupId;
                existingFormDto.ManualNameOverride = formDto.ManualNameOverride;
                existingFormDbo.Name = formDto.Name;
                existingFormDbo.LastUpdatedDate = formDto.LastUpdatedDate?.ToDbDate();
                existingFormDbo.LastUpdatedBy = formDto.LastUpdatedBy.Value;
                existingFormDbo.CompletedDate = formDto.CompletedDate?.ToDbDate();
                existingFormDbo.EmployeeId = formDto.UserId;
                existingFormDbo.GroupId = formDto.GroupId;
                existingFormDbo.ManualNameOverride = formDto.ManualNameOverride;
                if (formDto.TransferHistory is { Count: > 0 })
                {
                    // Only the last transfer entry sets the transfer date and source, while the
                    // whole history is stored as JSON.
                    var lastTransfer = formDto.TransferHistory.Last();
                    existingFormDbo.TransferDate = lastTransfer.Date.ToDbDate();
                    existingFormDbo.TransferSourceId = lastTransfer.SourceId;
                    existingFormDbo.TransferHistory = formDto.TransferHistory.ToJson();
                }
            }

            // The Tags column keeps only the names of tags not pending Delete, as unformatted
            // JSON.
            existingFormDbo.Value = existingFormDto.ToValue();
            existingFormDbo.Tags = existingFormDto.Tags.Where(x => !x.Operation.HasValue || x.Operation != CrudOperation.Delete).Select(x => x.Name).ToJsonNoFormatting();
            return existingFormDbo;
        }
        catch (Exception e)
        {
            logger.LogWrappedError("Error merging form", $"(ID = {formDto.Id}: {e.Message}", e);
            throw;
        }
    }

	#region Private
    /// <summary>
    /// Each merged form is marked AllFilesExist false so DownloadFormDependencies rechecks its
    /// attachments, and DownloadRequired false since its full content is now stored.
    /// </summary>
    private IEnumerable<Guid> SaveDownloadedForms(IEnumerable<FormDto> dtos)
	{
		foreach (var dto in dtos)
		{
			var form = MergeForm(dto, MergeType.SyncDownload);
			form.AllFilesExist = false;
			form.DownloadRequired = false;
			formRepository.Upsert(form);
		}
		return dtos.Select(x => x.Id);
	}

	/// <summary>
	/// Scans each top-level value and every column of every row of table values; a form with null
	/// Values yields an empty list.
	/// </summary>
	private IEnumerable<Guid> GetFileIdsForForm(FormDto form)
	{
		var fileIds = new List<Guid>();
		if (form.Values == null)
		{
			return fileIds;
		}

		foreach (var value in form.Values)
		{
			fileIds.AddRange(ValueFileIds(value.Value, $"Form ID = {form.Id}, Field ID = {value.FieldId}"));
			if (value.Rows != null)
			{
				foreach (var row in value.Rows)
				{
					foreach (var column in row.Columns)
					{
						fileIds.AddRange(ValueFileIds(column.Value, $"Form ID = {form.Id}, Field ID = {value.FieldId}, Row Number = {row.RowNumber}, Column Number = {column.ColumnNumber}"));
					}
				}
			}
		}
		
		return fileIds;
	}
	
	/// <summary>
	/// Only values starting with "{" are parsed; FileId and DrawFileId both count, so one value can
	/// yield two IDs. A Newtonsoft JsonException is logged and yields none.
	/// </summary>
	private IEnumerable<Guid> ValueFileIds(string value, string detailErrorMessage)
	{
		var fileIds = new List<Guid>();
		if (string.IsNullOrWhiteSpace(value) || !value.StartsWith("{"))
		{
			return fileIds;
		}

		try
		{
			var details = value.FromJson<FileIdValue>();
			if (details.FileId != null)
			{
				fileIds.Add(details.FileId.Value);
			}

			if (details.DrawFileId != null)
			{
				fileIds.Add(details.DrawFileId.Value);
			}
		}
		catch (Newtonsoft.Json.JsonException e)
		{
			logger.LogWrappedError("Error parsing form value json", detailErrorMessage, e);
		}
		return fileIds;
	}
	
	/// <summary>
	/// Uploads the form's files, then original images, then the form, then clears accepted
	/// operations. If file upload fails, a file sync is requested and false returned without
	/// sending the form. The result is ClearOperations' result, so true only when revision IDs were
	/// cleared.
	/// </summary>
	private async Task<bool> UploadForm(Guid formId, CancellationToken cancellationToken)
    {
        try
        {
	        var form = formRepository.Get(formId);
			if (!await UploadFormFiles(form.Id, cancellationToken))
			{
				eventBroker.Emit(new ExecuteSyncEvent { SyncType = ExecuteSyncType.File });
				return false;
			}
			
			cancellationToken.ThrowIfStopping();
			await UploadOriginalImageFiles(form.Id, cancellationToken);
			cancellationToken.ThrowIfStopping();
			
			var formDto = form.ToDto();
			if (formDto.Tags is { Count: > 0 })
			{
				// Tags carrying auto-tag IDs are sent with Operation null; only the outgoing DTO
				// changes, not the stored form.
				foreach (var tag in formDto.Tags.Where(x => x.AutoTagIds != null && x.AutoTagIds.Any()))
				{
					tag.Operation = null;
				}
			}
			
			var result = await apimClient.Put<FormsSaveResultDto>("TemplateService", $"forms/{form.Id}", formDto, cancellationToken);
			// On server-reported errors operations are left as they are, so the form stays pending
			// upload.
			if (result?.Errors?.Any() ?? false)
			{
				return false;
			}
				
			var cleared = ClearOperations(form);
			// This checks the form after ClearOperations has rewritten its Value; any remaining
			// auto-number placeholder in name, tags or values requests an immediate incremental
			// sync.
			if (HasPendingAutonumbers(form))
			{
				eventBroker.Emit(new ExecuteSyncEvent
				{
					SyncType = ExecuteSyncType.Incremental,
					RunAsap = true,
				});				
			}
			return cleared;
		}
        catch (StoppingException) { throw; }
        catch (NetworkLostException) { throw; }
        catch (Exception e)
        {
	        logger.LogWrappedError("Error uploading form", $"Form ID = {formId}", e);
	        return false;
        }
    }
	
	/// <summary>
	/// Returns true when the form has no files to upload. Otherwise uploads each file, posts
	/// metadata for the ones that got a URL to files/sync, and returns the repository's
	/// SetAsUploaded result. A failed file is logged and skipped, and the post is sent even if the
	/// list is empty.
	/// </summary>
	private async Task<bool> UploadFormFiles(Guid formId, CancellationToken cancellationToken)
	{
		var files = fileRepository.GetFormFilesToUpload(formId);
		if (!files.Any())
		{
			return true;
		}

		cancellationToken.ThrowIfStopping();
		var dtos = new List<FileUploadDto>();
		var uploadedFiles = new List<FileDbo>();
		
		// Declared outside the try so the catch block can log it.
		string filename = null;
		foreach (var file in files)
		{
			try
			{
				filename = ConverterAdapter.GetFilename(file);
				
				string originalFileName = null;

				// The metadata's FileName is passed as the original file name, with an empty name
				// treated as null.
				if (file.Metadata != null)
				{
					var fileMetaData = JsonConvert.DeserializeObject<FileDetails>(file.Metadata);
					originalFileName = fileMetaData?.FileName;
					originalFileName = string.IsNullOrEmpty(originalFileName) ? null : originalFileName;
				}
				
				var bytes = await fileSystemClient.GetBytes(filename, FileSystemFolder.Files);
				var url = await fileClient.UploadFileToBlob(file, filename, bytes, cancellationToken, isFileAttachment: false, originalFileName);
				cancellationToken.ThrowIfStopping();

				if (url != null)
				{
					dtos.Add(file.ToDto(url));
					uploadedFiles.Add(file);
				}
				originalFileName = null;
				
			}
			catch (StoppingException) { throw; }
			catch (NetworkLostException) { throw; }
			catch (Exception e)
			{
				logger.LogWrappedError("Error uploading file", $"Filename = {filename}", e);				
			}
		}
		
		await apimClient.Post("FileService", "files/sync", dtos);
		return fileRepository.SetAsUploaded(uploadedFiles);
	}
	
	/// <summary>
	/// Does nothing unless the RetainImageAsAttachment feature is on, and returns without throwing
	/// if cancellation was already requested. Each uploaded file's serialized model gets its Link
	/// set to the blob URL before the metadata is posted.
	/// </summary>
	private async Task UploadOriginalImageFiles(Guid formId, CancellationToken cancellationToken)
	{
		if (!permissionUtility.FeatureEnabled(Feature.RetainImageAsAttachment))
		{
			return;
		}

		var files = fileManagementFileRepository.GetFilesToUpload(formId);
		if (!files.Any() || cancellationToken.IsCancellationRequested)
		{
			return;
		}

		var dtos = new List<FileUploadDto>();
		var uploadedFiles = new List<FileManagementFileDbo>();
		foreach (var file in files)
		{
			try
			{
				var url = await fileClient.UploadFileToBlob(file, cancellationToken);
				cancellationToken.ThrowIfStopping();

				if (url != null)
				{
					var value = file.SerializedModel.FromJson<FileManagementFileValue>();
					value.Link = url.ToString();
					file.SerializedModel = value.ToJson();
					
					var dto = value.ToDto(formId, url);
					dtos.Add(dto);
					uploadedFiles.Add(file);
				}
			}
			catch (StoppingException) { throw; }
			catch (NetworkLostException) { throw; }
			catch (Exception e)
			{
				logger.LogWrappedError("Error uploading original image file file", $"File ID = {file.Id}", e);				
			}
		}
		
		// Files are marked uploaded, with their updated model, only after the post returns.
		await apimClient.Post("FileService", "files", dtos, cancellationToken);
		foreach (var file in uploadedFiles)
		{
			fileManagementFileRepository.SetAsUploaded(file.Id, file.SerializedModel);
		}
	}

	/// <summary>
	/// Executes each action with a POST and removes it from the queue on success; an HttpException
	/// is logged and leaves the action queued, while other exceptions stop the remaining actions.
	/// </summary>
	private async Task ExecuteFormActions(IEnumerable<QueuedFormActionDbo> actions, CancellationToken cancellationToken)
	{
		var formActions = actions.ToList();
		if (!formActions.Any())
		{
			return;
		}

		foreach (var action in formActions)
		{
			try
			{
				await apimClient.Post("TemplateService", $"forms/{action.FormId}/actions/{action.ActionId}/execute", null, cancellationToken);
				queuedFormActionRepository.Delete(action.Id);
			}
			catch (HttpException e)
			{
				logger.LogWrappedError("Execute form action failed", $"Form ID = {action.FormId}, Action ID = {action.ActionId}", e);
			}
		}
	}

	/// <summary>
	/// Shape used to read file references out of a value's JSON.
	/// </summary>
	private class FileIdValue
	{
		public Guid? FileId { get; set; }
		public Guid? DrawFileId { get; set; }
	}

	/// <summary>
	/// True when the name, any tag name or any value contains "[##AUTO##]" or a placeholder the
	/// helper recognises.
	/// </summary>
	private bool HasPendingAutonumbers(FormDbo formDbo)
	{
		var formDto = formDbo.ToDto();

		var hasAutoNumberName = !string.IsNullOrWhiteSpace(formDto.Name) && (formDto.Name.Contains("[##AUTO##]") ||
																				AutoNumberHelper.ContainsAutoNumberPlaceholder(formDto.Name));

		var hasAutoNumberTag = formDto.Tags != null && formDto.Tags.Any(x => !string.IsNullOrWhiteSpace(x.Name) && (x.Name.Contains("[##AUTO##]") ||
																						AutoNumberHelper.ContainsAutoNumberPlaceholder(x.Name)));
		
		var hasAutoNumberValue = formDto.Values != null && formDto.Values.Any(x => !string.IsNullOrWhiteSpace(x.Value) && (x.Value.Contains("[##AUTO##]") ||
																						AutoNumberHelper.ContainsAutoNumberPlaceholder(x.Value)));
		
		return hasAutoNumberName || hasAutoNumberTag || hasAutoNumberValue;
	}

	/// <summary>
	/// Runs under the form manager's save lock with the editor's copy of the form, which may be
	/// null. For each uploaded value or tag with a RevisionId, a different non-null RevisionId on
	/// the editor copy means it was edited since upload, so it is kept and flagged; otherwise its
	/// operation and revision are cleared on both copies. Revision IDs are cleared only when
	/// nothing was edited meanwhile, so e.g. uploaded revision A against on-screen revision B makes
	/// UploadForm return false.
	/// </summary>
	private bool ClearOperations(FormDbo uploadedFormDbo)
	{
		return formManagerAdapter.WithSaveLock(uploadedFormDbo.Id, editorForm =>
		{
			var uploadedFormDto = uploadedFormDbo.ToDto();
			var hasUpdatedValues = false;
			foreach (var value in uploadedFormDto.Values.Where(x => x.RevisionId != null))
			{
				var editedValue = editorForm?.Values.FirstOrDefault(x => x.FieldId == value.FieldId);
				if (editedValue != null && editedValue.RevisionId != null && editedValue.RevisionId != value.RevisionId)
				{
					// Value on screen has been changed since we uploaded it, so don't clear it out
					hasUpdatedValues = true;
					continue;
				}

				value.Operation = null;
				value.RevisionId = null;

				if (editedValue != null)
				{
					editedValue.Operation = null;
					editedValue.RevisionId = null;
				}
			}

			var deletedTags = new List<string>();
			foreach (var tag in uploadedFormDto.Tags.Where(x => x.RevisionId != null))
			{
				var editedTag = editorForm?.Tags.FirstOrDefault(x => x.Name == tag.Name);
				if (editedTag is { RevisionId: not null } && editedTag.RevisionId != tag.RevisionId)
				{
					// Tag on screen has been changed since we uploaded it, so don't clear it out
					hasUpdatedValues = true;
					continue;
				}

				// Tags the server accepted as deleted are collected and then removed from both the
				// uploaded and editor tag lists.
				if (tag.Operation == CrudOperation.Delete)
				{
					deletedTags.Add(tag.Name);
				}

				tag.Operation = null;
				tag.RevisionId = null;

				if (editedTag != null)
				{
					editedTag.Operation = null;
					editedTag.RevisionId = null;
				}
			}
			
			uploadedFormDto.Tags = uploadedFormDto.Tags.Where(x => !deletedTags.Contains(x.Name)).ToList();
			if (editorForm != null)
			{
				editorForm.Tags = editorForm.Tags.Where(x => !deletedTags.Contains(x.Name)).ToList();
			}

            var formDto = editorForm?.ConvertToFormDto();
			
			
			if (formDto != null)
			{
				// need to update values on form from server since they have been changed after form was saved manually since upload or in a trigger
				foreach (var value in formDto.Values.Where(x => x.RevisionId != null))
				{
					var existingValue = uploadedFormDto.Values.FirstOrDefault(x => x.FieldId == value.FieldId);
					if (existingValue != null)
					{
						uploadedFormDto.Values.Remove(existingValue);
					}
					uploadedFormDto.Values.Add(value);
				}
			}
			
			if (editorForm != null)
			{
				// need to update tags on form from server since they have been changed after form was saved manually since upload or in a trigger
				foreach (var tag in formDto.Tags.Where(x => x.RevisionId != null))
				{
					var existingTag = uploadedFormDto.Tags.FirstOrDefault(x => x.Name == tag.Name);
					if (existingTag != null)
					{
						uploadedFormDto.Tags.Remove(existingTag);
					}
					uploadedFormDto.Tags.Add(tag);
				}
			}

			var cleared = false;
			// The stored Value is always rewritten, even when edits were found and the revision is
			// kept.
			uploadedFormDbo.Value = uploadedFormDto.ToDbo(true).Value;
			formRepository.UpdateValue(uploadedFormDbo);

			if (!hasUpdatedValues)
			{
				cleared = formRepository.ClearRevisionId(uploadedFormDbo);
			}

			return cleared;
		});
	}

    #endregion Private
}
