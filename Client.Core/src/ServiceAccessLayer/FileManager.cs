/*
 * Manages the app's local file storage and moves files between the server, the local folders and
 * the database file records. Named folders sit under the local storage root and take their names
 * from the directory enum. Most helpers resolve or create that folder first, so existence checks
 * can also create missing folders. Download paths look up a database record by id and, when there
 * is none, get a remote URL and the bytes through the web services. They then write the bytes with
 * SaveLocalFile and record them with SaveFile. Platform subclasses supply image processing,
 * picking, sharing and opening, and template loads share one semaphore so that only one runs at a
 * time.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using StandardStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Client.Core.ServiceAccessLayer.WebServices;
using Client.Core.ServiceAccessLayer.Files;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using System.Runtime.CompilerServices;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.BusinessLayer.Helpers;
using DrabeRia.Common.Contracts.Template;
using Client.Core.ViewModels;
using Mobile.Common.Helpers;
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer
{
    public abstract class FileManager
    {
        /// <summary>
        /// Compression quality should be between 0 and 1. Larger value means better quality
        /// </summary>
        public virtual float ImageCompressionQuality => 0.5f;

        /// <summary>
        /// Path segment placed between the container URL and the file id when
        /// GetRemoteUrlForFileIds builds download URLs.
        /// </summary>
        public const string CLIENT_BLOB_PREFIX = "filestorage";

        /// <summary>
        /// Only joins the root path with the folder name; unlike GetDirectoryPath it neither checks
        /// for nor creates the folder. For GfDirectory.Files the result is the root path joined
        /// with "files".
        /// </summary>
        public string GetPathForDirectory(GfDirectory directory)
        {
            var dirName = GetDirName(directory);
            return Path.Combine(RootDir, dirName);
        }

        public abstract Task<string> GetImageClipping(string imageLocation, int x, int y, int w, int h, string saveName, GfDirectory dir = GfDirectory.Files);

        /// <summary>
        /// A file record's Location holds only the name returned by SaveLocalFile, so the full path
        /// is the Files folder joined with that name.
        /// </summary>
        public string GetPathForFile(DataAccessLayer.File file)
        {
            return Path.Combine(GetPathForDirectory(GfDirectory.Files), file.Location);
        }

        public abstract Task<bool> CompressDirectory(string zipPath, GfDirectory dir);

        /// <summary>
        /// Gives the smallest size an image field's backing image is scaled up to. Any quality
        /// other than "low" (case-insensitive), including null or empty, gets 1280 by 1280, and
        /// "low" gets a SizeF with no width or height set.
        /// </summary>
        public virtual SizeF GetMinimumImageFieldScaledSize(string imageQuality)
        {
            if (string.IsNullOrEmpty(imageQuality) || imageQuality.ToLower() != "low")
            {
                return new SizeF
                {
                    W = 1280,
                    H = 1280
                };
            }

            return new SizeF();
        }

        public abstract bool OldDatabaseMigrationRequired();
        /// <summary>
        /// The base versions of the old-data locators throw. GetOldCredentials and MigrateOldData
        /// call them only after OldDatabaseMigrationRequired returns true, and both catch and log
        /// the exception.
        /// </summary>
        public virtual Task<string> GetOldDatabaseDirectory()
        {
            throw new NotSupportedException();
        }
        public virtual Task<string> GetOldLocalStorageDirectory()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// The base version returns the URL unchanged.
        /// </summary>
        public virtual async Task<string> EnsureURLIsInTheNewFormat(string url)
        {
            return url;
        }

        public abstract Task<Stream> GetBitmapStream(string path, FileExtension fileExtension);

        public abstract void ShareFile(object sender, string path);

        public abstract void OpenFile(object sender, string path);

        #region public methods

        public abstract Task<string> ResizeAndSaveImage(FileFromPicker image, float maxWidth, float maxHeight, DateStampOptions dateStampOptions,
            bool imageFromCamera);

        public abstract Task<Dictionary<string, string>> GetFileMetadata(string path, string fileName = "");

        public abstract int GetFileSize(FileFromPicker image);

        public abstract Task SetExifData(string path, string source = "");

        /// <summary>
        /// Cache for the branding image path. Null means the setting has not been read yet, so
        /// while the setting itself is null it is re-read on every get.
        /// </summary>
        private string _brandingImageFilePath;

        public string BrandingImageFilePath
        {
            get
            {
                if (_brandingImageFilePath == null) {
                    var db = Services.Get<DataLayer.Database>();
                    _brandingImageFilePath = db.GetSettingByKey("brandingImageFilePath");
                }

                return _brandingImageFilePath;
            }
            // Writes the setting first and then the cache, so after a successful set the stored
            // value and the cached value match.
            set {
                var db = Services.Get<DataLayer.Database>();
                db.SetSetting("brandingImageFilePath", value);
                _brandingImageFilePath = value;
            }
        }

        /// <summary>
        /// Lower-cases the enum member's name to get the folder name; for example, GfDirectory.Temp
        /// gives "temp". Renaming an enum member therefore changes which folder is used on disk.
        /// </summary>
        public string GetDirName(GfDirectory dir)
        {
            return Enum.GetName(dir.GetType(), dir).ToLower();
        }

        /// <summary>
        /// Copies the stream into memory in 16 KB chunks until Read returns 0. It reads from the
        /// stream's current position to the end and never seeks.
        /// </summary>
        private static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Gets the folder (creating it if missing), opens the named file and reads all its bytes.
        /// Any exception from GetFileAsync, for instance for a missing file, propagates to the
        /// caller.
        /// </summary>
        public virtual async Task<byte[]> GetFileBytes(string fileLocation, GfDirectory dir = GfDirectory.Files)
        {
            var folder = await GetFolder(dir);
            var file = await folder.GetFileAsync(fileLocation);

            return await GetFileBytes(file);
        }


        public virtual async Task<byte[]> GetFileBytes(IFile file)
        {
            byte[] result = null;
            using (Stream s = await file.OpenAsync(StandardStorage.FileAccess.Read)) {
                result = ReadFully(s);
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file gives false, and
        /// so does any exception, which is logged at Info level.
        /// </summary>
        public virtual async Task<bool> DeleteFile(string fileName, GfDirectory dir = GfDirectory.Files)
        {
            try {
                if (await FileExists(fileName, dir)) {
                    var folder = await GetFolder(dir);
                    var file = await folder.GetFileAsync(fileName);
                    await file.DeleteAsync();
                    return true;
                }
            }
            catch ( Exception e ) {
                Logger.Log(LogLevel.Info, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns the named folder under local storage, creating it when the existence check does
        /// not report a folder. Because of this, FileExists, GetFileBytes and the save helpers
        /// create the folder as a side effect.
        /// </summary>
        public async Task<IFolder> GetFolder(GfDirectory dir = GfDirectory.Files)
        {
            var dirName = GetDirName(dir);
            IFolder folder = null;

            if (await DirectoryExists(dir)) {
                folder = await LocalStorage.GetFolderAsync(dirName);
            }
            else {
                folder = await LocalStorage.CreateFolderAsync(dirName, CreationCollisionOption.ReplaceExisting);
            }

            return folder;
        }

        /// <summary>
        /// Writes the stream to a new file only when no file of that name exists. An existing file
        /// is left untouched and its name is returned, so saving twice under one name keeps the
        /// first contents.
        /// </summary>
        public virtual async Task<string> SaveLocalFile(Stream inputStream, string name, GfDirectory dir = GfDirectory.Files)
        {
            IFile file;
            
            if (await FileExists(name, dir)) {
                file = await (await GetFolder(dir)).GetFileAsync(name);
            }
            else {
                file = await (await GetFolder(dir)).CreateFileAsync(name, CreationCollisionOption.OpenIfExists);
                using (var writer = await file.OpenAsync(StandardStorage.FileAccess.ReadAndWrite)) {
                    // Rewinds so the whole stream is written even if the caller has already read
                    // from it; the input stream therefore has to support seeking.
                    inputStream.Seek(0, SeekOrigin.Begin);
                    await inputStream.CopyToAsync(writer);
                }
            }

            return file.Name;
        }

        /// <summary>
        /// Returns the existing file, or creates an empty one with that name, so the caller always
        /// gets a file object.
        /// </summary>
        public virtual async Task<IFile> GetLocalFile(string name, GfDirectory dir = GfDirectory.Files)
        {
            if (await FileExists(name, dir)) {
                return await (await GetFolder(dir)).GetFileAsync(name);
            }

            return await (await GetFolder(dir)).CreateFileAsync(name, CreationCollisionOption.OpenIfExists);
        }

        /// <summary>
        /// Follows the same rule as the stream overload: an existing file is not overwritten, and
        /// the returned value is the file's name, not its path.
        /// </summary>
        public virtual async Task<string> SaveLocalFile(byte[] data, string name, GfDirectory dir = GfDirectory.Files)
        {
            IFile file;
            if (await FileExists(name, dir)) {
                file = await (await GetFolder(dir)).GetFileAsync(name);
            }
            else {
                file = await (await GetFolder(dir)).CreateFileAsync(name, CreationCollisionOption.OpenIfExists);
                using (var writer = await file.OpenAsync(StandardStorage.FileAccess.ReadAndWrite)) {
                    // Disposing the BinaryWriter flushes the bytes and also disposes the
                    // underlying file stream.
                    using (var binaryWriter = new BinaryWriter(writer)) {
                        binaryWriter.Write(data);
                    }
                }
            }

            return file.Name;
        }

        /// <summary>
        /// Any failure, including a failure to get the folder, is reported as false instead of
        /// being thrown.
        /// </summary>
        public virtual async Task<bool> FileExists(string name, GfDirectory dir = GfDirectory.Files)
        {
            try {
                var folder = await GetFolder(dir);
                var result = await folder.CheckExistsAsync(name);

                return result == ExistenceCheckResult.FileExists;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the folder is already absent. Otherwise it deletes the folder and
        /// checks again, so false means the folder still exists after the delete.
        /// </summary>
        public virtual async Task<bool> DeleteDirectory(GfDirectory dir = GfDirectory.Files)
        {
            GetDirName(dir);

            if (!await DirectoryExists(dir)) {
                return true;
            }

            // GetFolder only fetches the folder here, because the check above confirmed that it
            // exists.
            var folder = await GetFolder(dir);
            await folder.DeleteAsync();

            return !await DirectoryExists(dir);
        }

        /// <summary>
        /// Any exception counts as "does not exist", and GetFolder then tries to create the folder.
        /// </summary>
        public virtual async Task<bool> DirectoryExists(GfDirectory dir = GfDirectory.Files)
        {
            try {
                var result = await LocalStorage.CheckExistsAsync(GetDirName(dir));
                return result == ExistenceCheckResult.FolderExists;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Root folder for all named directories. It is virtual, so a platform can point storage
        /// somewhere else.
        /// </summary>
        public virtual IFolder LocalStorage => StandardStorage.FileSystem.Current.LocalStorage;

        public virtual string RootDir => LocalStorage.Path;

        /// <summary>
        /// Unlike GetPathForDirectory, this creates the folder if it is missing before returning
        /// its path.
        /// </summary>
        public virtual async Task<string> GetDirectoryPath(GfDirectory dir = GfDirectory.Files)
        {
            var folder = await GetFolder(dir);
            return folder.Path;
        }

        /// <summary>
        /// Result of cropping a page background for a field: the saved clipping's file name plus
        /// the scaled crop width and height.
        /// </summary>
        public class FieldBackgroundClipping
        {
            public string Location { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        /// <summary>
        /// Converts the field's crop box to page coordinates by multiplying each value by the
        /// page's ScaleRatio and truncating to int; for example, X = 201 with a ratio of 0.5
        /// becomes 100. Returns null when there is no crop box, when the first page with that
        /// number is missing or is not a PageViewModel, or when no clipping could be produced.
        /// </summary>
        public async Task<FieldBackgroundClipping> GetFieldBackgroundClipping(TemplateViewModel template, Field field)
        {
            if (field.BackgroundCropDimensions == null) {
                return null;
            }

            var page = template.Pages.FirstOrDefault(p => p.Number == field.BackgroundCropDimensions.PageNumber) as PageViewModel;
            if (page == null) {
                return null;
            }

            var x = (int)((float)field.BackgroundCropDimensions.X * page.ScaleRatio);
            var y = (int)((float)field.BackgroundCropDimensions.Y * page.ScaleRatio);
            var w = (int)((float)field.BackgroundCropDimensions.W * page.ScaleRatio);
            var h = (int)((float)field.BackgroundCropDimensions.H * page.ScaleRatio);

            var location = await getSignatureClipping(page.FileId.ToString(), x, y, w, h);
            if (string.IsNullOrEmpty(location)) {
                return null;
            }

            return new FieldBackgroundClipping { Location = location, Width = w, Height = h };
        }

        /// <summary>
        /// Returns only the clipping's location for the form's template, or null when
        /// GetFieldBackgroundClipping returns null.
        /// </summary>
        public async Task<string> getSignatureClipping(FormViewModel form, Field field)
        {
            var fieldBackgroundClipping = await GetFieldBackgroundClipping(form.Template, field);
            return fieldBackgroundClipping?.Location;
        }

        /// <summary>
        /// Uses the position's already-scaled values truncated to int, so no ScaleRatio is applied
        /// on this path.
        /// </summary>
        public async Task<string> getSignatureClipping(FieldPositionViewModel pos)
        {
            return await getSignatureClipping(pos.PageBackgroundFileId, (int)pos.ScaledX, (int)pos.ScaledY, (int)pos.ScaledW, (int)pos.ScaledH);
        }

        /// <summary>
        /// The crop box becomes part of the cached file name; for example, file id "abc" with x 10,
        /// y 20, w 100 and h 50 gives "abc_10_20_100_50.png" in the Files folder. A second request
        /// for the same box reuses the saved PNG.
        /// </summary>
        private async Task<string> getSignatureClipping(string fileId, int x, int y, int w, int h)
        {
            var fileName = $"{fileId}_{x}_{y}_{w}_{h}.png";

            if (await FileExists(fileName)) {
                return fileName;
            }

            var file = Services.Get<DataLayer.Database>().GetFileById(fileId);

            // An empty string, not null, signals a missing source record or an empty location;
            // GetFieldBackgroundClipping treats both as failure.
            if (file == null || file.Location.Length <= 0) {
                return "";
            }

            // Platform code crops the source image and saves the result as fileName in the Files
            // folder by default, and its return value is passed straight through.
            return await GetImageClipping(file.Location, x, y, w, h, fileName);
        }

        /// <summary>
        /// Deletes the Files and Temp folders in turn. An access failure on one folder is logged
        /// and makes the result false, but the other folder is still processed; other exception
        /// types propagate.
        /// </summary>
        public async Task<bool> DeleteFileDirectories()
        {
            bool retval = true;
            foreach (var dir in new[] {
                GfDirectory.Files,
                GfDirectory.Temp
            }) {
                try {
                    await DeleteDirectory(dir);
                }
                catch (UnauthorizedAccessException ex) {
                    retval = false;
                    Logger.LogException("couldn't delete dir: " + dir.ToString(), ex);
                }
            }

            return retval;
        }

        /// <summary>
        /// Looks up the file record by attachment id and, when there is none, downloads the data
        /// and saves it with a new random id and a ".jpg" extension. A malformed attachment id
        /// makes Guid.Parse throw; that, or any download or save failure, yields null.
        /// </summary>
        public async Task<Client.Core.DataAccessLayer.File> GetFileByAttachmentId(string attachmentId)
        {
            if (attachmentId == null) {
                return null;
            }

            var file = Services.Get<DataLayer.Database>().GetFileByAttachmentId(attachmentId);

            if (file == null) {
                try {
                    var fileDef = new FileDef
                    {
                        Id = Guid.NewGuid(),
                        AttachmentId = Guid.Parse(attachmentId)
                    };

                    fileDef.Data = await Services.Get<WebService>().GetFileByAttachmentId(attachmentId);

                    file = await SaveFile(fileDef, null, ".jpg");
                }
                catch
                {
                    file = null;
                }
            }

            return file;
        }

        /// <summary>
        /// Returns only the record's Location, a file name in the Files folder, or null when there
        /// is no record.
        /// </summary>
        public async Task<string> GetOrDownloadFileLocationByAttachmentId(string attachmentId)
        {
                var file = await GetFileByAttachmentId(attachmentId);
                return file?.Location;
        }

        /// <summary>
        /// Passes an empty name, so SaveFile names a downloaded file after its id.
        /// </summary>
        public async Task<string> GetOrDownloadFileLocation(Guid fileId, string extension = "")
        {
            var file = await GetOrDownloadFile(fileId, extension, "");
            return file?.Location;
        }

        /// <summary>
        /// Reads only the database record: it does not download, and it does not check that the
        /// file is on disk.
        /// </summary>
        public async Task<string> GetLocalFile(Guid fileId)
        {
            var file = Services.Get<DataLayer.Database>().GetFileById(fileId.ToString());
            return file is not null ? await GetFullFilePath(file.Location, GfDirectory.Files) : null;
        }

        /// <summary>
        /// A database record is enough for the file to count as present, and the disk is not
        /// checked. Otherwise a URL is built, the bytes are downloaded and then saved under the
        /// given extension and name; a failed download returns null.
        /// </summary>
        public async Task<Client.Core.DataAccessLayer.File> GetOrDownloadFile(Guid fileId, string extension = "", string name = "")
        {
            var file = Services.Get<DataLayer.Database>().GetFileById(fileId.ToString());
            if (file != null) {
                return file;
            }

            // GetRemoteUrlForFileIds returns one entry per id, so the single entry here belongs to
            // fileId.
            var fileUrls = await GetRemoteUrlForFileIds(new List<Guid> { fileId });
            if (fileUrls.Count > 0) {
                var fileUrl = fileUrls.FirstOrDefault();
                var fileData = await DownloadFileData(fileUrl.Value);
                if (fileData != null) {
                    fileUrl.Key.Data = fileData;
                    file = await SaveFile(fileUrl.Key, null, extension, GfDirectory.Files, name);
                    return file;
                }
            }

            return null;
        }

        public async Task<string> GetFilePathForLocalOrRemoteFile(Guid fileId, string extension = "", string name = "")
        {
            var file = await GetOrDownloadFile(fileId, extension, name);
            return file is not null ? await GetFullFilePath(file.Location, GfDirectory.Files) : null;
        }

        /// <summary>
        /// Each FileDef returned by the details call carries its download URL as UTF-8 bytes in
        /// Data. The same FileDef objects become the dictionary keys and later get their Data
        /// replaced with the downloaded bytes. Ids are de-duplicated before the call, and an
        /// unsuccessful or empty response gives an empty dictionary.
        /// </summary>
        private async Task<Dictionary<FileDef, string>> GetRemoteUrlForBackgroundImages(List<Guid> fileIds)
        {
            var result = new Dictionary<FileDef, string>();

            var returnValue = await Services.Get<WebService>().GetFileDetailsByIds(fileIds.Distinct().Select(x => x.ToString()).ToList());

            if (returnValue.ReturnStatus == WSResult.Success && returnValue.ExtraInformation != null && returnValue.ExtraInformation.Length > 0) {
                foreach (var file in returnValue.ExtraInformation) {
                    var fileUrl = System.Text.Encoding.UTF8.GetString(file.Data, 0, file.Data.Length);
                    result.Add(file, fileUrl);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the URLs locally from one GetFileUploadSas call, without asking the server
        /// whether the files exist. The format is ContainerUrl + "/filestorage/" + id + Signature,
        /// with the signature appended directly after the id. Each id gets one entry, keyed by a
        /// new FileDef that has only Id set.
        /// </summary>
        public async Task<Dictionary<FileDef, string>> GetRemoteUrlForFileIds(List<Guid> fileIds)
        {
            var result = new Dictionary<FileDef, string>();

            var fileUploadSas = await Services.Get<FileManagementService>().GetFileUploadSas();
            foreach (var x in fileIds) {
                result.Add(new FileDef { Id = x }, $"{fileUploadSas.ContainerUrl}/{CLIENT_BLOB_PREFIX}/{x}{fileUploadSas.Signature}");
            }

            return result;
        }

        /// <summary>
        /// Keeps the ids that have no database record or whose recorded file is missing from the
        /// Files folder. The input order and any duplicates are kept.
        /// </summary>
        private async Task<List<Guid>> FilterFileIdsToDownload(IEnumerable<Guid> ids)
        {
            var db = Services.Get<DataLayer.Database>();
            var result = new List<Guid>();
            foreach (var id in ids) {
                var file = db.GetFileById(id.ToString());
                if (file == null || !await FileExists(file.Location)) {
                    result.Add(id);
                }
            }
            return result;
        }

        /// <summary>
        /// Single-slot semaphore that makes LoadTemplateFiles calls run one at a time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim loadingTemplateFiles = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Loads the files for a template, making sure to not double-download anything.
        /// A file is considered "loaded" if it copy exists locally or WON'T exist locally
        /// Loads run one at a time: the sync's and a form's load of the same template would
        /// otherwise save the same file at once, and the one that fails reports the template as
        /// not downloaded.
        /// </summary>
        /// <param name="templateDef"></param>
        /// <returns></returns>
        public async Task<bool> LoadTemplateFiles(TemplateDef templateDef)
        {
            // Awaited before the try block, so the Release in finally runs only after the slot was
            // taken; every return path, including the early one for missing pages, releases it.
            await loadingTemplateFiles.WaitAsync();
            try {
                var webService = Services.Get<WebService>();
                if (templateDef.Pages == null) {
                    return false;
                }

                // Backgrounds and original PDFs are resolved separately: backgrounds through the
                // file details call, PDFs through URLs built by GetRemoteUrlForFileIds.
                var pageBackgroundsToDownload = await FilterFileIdsToDownload(templateDef.Pages.Select(x => x.FileId));

                Dictionary<FileDef, string> backgroundImageUrls;

                if (pageBackgroundsToDownload.Count > 0) {
                    backgroundImageUrls = await GetRemoteUrlForBackgroundImages(pageBackgroundsToDownload);
                }
                else {
                    backgroundImageUrls = new Dictionary<FileDef, string>();
                }

                var pagePdfsToDownload = await FilterFileIdsToDownload(templateDef.Pages.Select(x => x.OriginalPdfFileId));

                Dictionary<FileDef, string> pdfDownloadUrls;
                if (pagePdfsToDownload.Count > 0) {
                    pdfDownloadUrls = await GetRemoteUrlForFileIds(pagePdfsToDownload);
                }
                else {
                    pdfDownloadUrls = new Dictionary<FileDef, string>();
                }

                // Union combines both sets of key/URL pairs into one lazy sequence, which is
                // enumerated again by each Count() call and by the loop below.
                var templateFilesToDownload = backgroundImageUrls.Union(pdfDownloadUrls);
                //since FilterFileIdsToDownload happens before downloading the pictures return true if 
                //the count of missing pages is 0
                if (templateFilesToDownload.Count() < pageBackgroundsToDownload.Count + pagePdfsToDownload.Count) {
                    return false;
                }

                // Nothing is missing, so every file is already local.
                if (templateFilesToDownload.Count() == 0) {
                    return true;
                }

                // Files are downloaded and saved one at a time, so a failure part way through
                // leaves the earlier files saved. A later call filters those out and fetches only
                // the rest.
                foreach (var url in templateFilesToDownload) {
                    var fileData = await DownloadFileData(url.Value);
                    if (fileData != null) {
                        url.Key.Data = fileData;
                        // Saved with no template id and no extension, under the id-derived name,
                        // in the Files folder.
                        await SaveFile(url.Key);
                    }
                    else {
                        //if at any point we hit an error, like a page missing background, then bail out and return false
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex) {
                // Any exception, including one from the web or database services, is logged and
                // reported as false.
                Logger.LogExceptionIfConnected(ex);

                return false;
            }
            finally {
                loadingTemplateFiles.Release();
            }
        }

        /// <summary>
        /// Returns the downloaded bytes, or null when the status is unsuccessful, the data is
        /// missing, or an exception is thrown (the exception is logged). Callers treat null as
        /// failure.
        /// </summary>
        public async Task<byte[]> DownloadFileData(string url)
        {
            try {
                var result = await Services.Get<WebService>().DownloadFile(url, "image/jpg", false);
                if (result.ReturnStatus == WSResult.Success && result.ExtraInformation != null) {
                    return result.ExtraInformation;
                }
            }
            catch (Exception ex) {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Writes the data through SaveLocalFile and then inserts or updates the database record.
        /// Without a name, the file is named after the id with its dashes removed, which leaves 32
        /// hex characters, followed by the extension. Because SaveLocalFile keeps an existing file,
        /// saving the same id again keeps the old bytes while the record is still updated.
        /// </summary>
        public async Task<Client.Core.DataAccessLayer.File> SaveFile(FileDef fileDef, string templateId = null, string extension = "", GfDirectory dir = GfDirectory.Files, string name = "")
        {
            var filename = name == "" ? $"{fileDef.Id.ToString().Replace("-", "")}" : name;

            var location = await SaveLocalFile(fileDef.Data, $"{filename}{extension}", dir);

            var file = new Client.Core.DataAccessLayer.File()
            {
                Id = fileDef.Id.ToString(),
                Location = location,
                Width = fileDef.Width,
                Height = fileDef.Height,
                TemplateId = templateId
            };

            // AttachmentId is copied only when the FileDef has one; otherwise the record keeps the
            // value it was constructed with.
            if (fileDef.AttachmentId != null) {
                file.AttachmentId = fileDef.AttachmentId.ToString();
            }

            var db = Services.Get<DataLayer.Database>();
            db.InsertOrUpdateFile(file);

            return file;
        }

        /// <summary>
        /// Reads only the database record and returns null when there is none.
        /// </summary>
        public string getFileLocation(string fileId)
        {
            var file = Services.Get<DataLayer.Database>().GetFileById(fileId);

            return file?.Location;
        }

        /// <summary>
        /// Checks only the page background files, not the original PDFs. Returns false when the
        /// template has no page list and true for an empty list. It stops at the first page whose
        /// record is missing or whose file is absent from dir.
        /// </summary>
        public async Task<bool> DoAllFilesExist(TemplateDef templateDef, GfDirectory dir = GfDirectory.Files)
        {
            var retval = false;

            if (templateDef.Pages != null) {
                retval = true;

                foreach (var page in templateDef.Pages) {
                    var file = Services.Get<DataLayer.Database>().GetFileById(page.FileId.ToString());

                    var success = file != null && await FileExists(file.Location, dir);
                    if (!success) {
                        retval = false;
                        break;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// The folder is created if missing before the name is joined to it unchanged.
        /// </summary>
        public virtual async Task<string> GetFullFilePath(string name, GfDirectory dir = GfDirectory.Files)
        {
            return Path.Combine(await GetDirectoryPath(dir), name);
        }

        /// <summary>
        /// Reads the stored current-user entry from the old local storage database and returns the
        /// username, the decoded password and the device id; accountId is parsed but not returned.
        /// Null comes back when no migration is required, when the file is absent, or after any
        /// failure, which is logged.
        /// </summary>
        public async Task<Tuple<string, string, string>> GetOldCredentials()
        {
            try {
                if (OldDatabaseMigrationRequired()) {

                    var fileSystem = StandardStorage.FileSystem.Current;
                    var oldDatabaseFile = await fileSystem.GetFileFromPathAsync(await GetOldLocalStorageDirectory());

                    if (oldDatabaseFile != null) {
                        Logger.Log(LogLevel.Debug, $"Found file {oldDatabaseFile.Name} at ({oldDatabaseFile.Path}).  Attempting to retrieve user info now");

                        var upgradeDB = Upgrade.LocalStorageDB.CreateDB(Path.Combine(oldDatabaseFile.Path), Services.Get<DeviceManager>());
                        var currentU = upgradeDB.GetSettingByKey("CurrentUser");
                        // The current-user key may be stored as a string or as bytes. In the byte
                        // case, both the key and the stored JSON are decoded as UTF-16
                        // (Encoding.Unicode) before use.
                        var json = currentU is string ? upgradeDB.GetSettingByKey($"CurrentUser-{currentU}").ToString() :
                            System.Text.Encoding.Unicode.GetString((byte[])upgradeDB.GetSettingByKey($"CurrentUser-{System.Text.Encoding.Unicode.GetString((byte[])currentU)}"));

                        var resultVar = new
                        {
                            username = "",
                            password = "",
                            deviceId = "",
                            accountId = ""
                        };

                        // DeserializeAnonymousType uses resultVar only to give the shape of the
                        // object to parse.
                        var user = JsonConvert.DeserializeAnonymousType(json, resultVar);

                        // The stored password is Base64 of its UTF-8 bytes, so it is decoded in
                        // two steps.
                        byte[] data = Convert.FromBase64String(user.password);
                        var pw = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);

                        return new Tuple<string, string, string>(user.username, pw, user.deviceId);
                    }
                }
            }
            catch (Exception ex) {
                Logger.LogException("Unable to retrieve local storage data - " + ex.Message, ex);
            }

            return null;
        }

        /// <summary>
        /// Copies unsynchronized forms and files from the old database into MigratedObject rows as
        /// JSON. It then moves the old database and the old local storage file into the OldDatabase
        /// folder. Returns true only when the old database was found and moved; any exception is
        /// logged and yields false, possibly after some rows were already inserted.
        /// </summary>
        public async Task<bool> MigrateOldData()
        {
            var retval = false;

            try {
                if (OldDatabaseMigrationRequired()) {

                    var fileSystem = StandardStorage.FileSystem.Current;
                    var oldDatabaseFile = await fileSystem.GetFileFromPathAsync(await GetOldDatabaseDirectory());
                    if (oldDatabaseFile != null) {
                        Logger.Log(LogLevel.Debug, $"Found file {oldDatabaseFile.Name} at ({oldDatabaseFile.Path}).  Attempting migration now");

                        var upgradeDB = Upgrade.OldDatabase.CreateDB(Path.Combine(oldDatabaseFile.Path));
                        Logger.Log(LogLevel.Debug, $"database created");
                        var forms = upgradeDB.GetUnsynchronizedForms();

                        foreach (var form in forms) {
                            // Null properties are left out of the stored JSON.
                            var formJson = Newtonsoft.Json.JsonConvert.SerializeObject(form, new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                            });

                            var obj = new Client.Core.DataAccessLayer.MigratedObject
                            {
                                Id = Guid.NewGuid().ToString(),
                                Def = formJson,
                                Type = Client.Core.DataAccessLayer.MigratedObjectType.FormDef
                            };

                            Services.Get<DataLayer.Database>().InsertMigratedObject(obj);
                        }


                        var files = await upgradeDB.GetUnsynchronizedFiles(this);

                        foreach (var file in files) {
                            var fileJson = Newtonsoft.Json.JsonConvert.SerializeObject(file, new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                            });

                            var obj = new Client.Core.DataAccessLayer.MigratedObject
                            {
                                Id = Guid.NewGuid().ToString(),
                                Def = fileJson,
                                Type = Client.Core.DataAccessLayer.MigratedObjectType.FileDef
                            };

                            Services.Get<DataLayer.Database>().InsertMigratedObject(obj);
                        }

                        // Replaces any earlier copy in the OldDatabase folder, which
                        // GetDirectoryPath creates if needed.
                        await oldDatabaseFile.MoveAsync(Path.Combine(await GetDirectoryPath(GfDirectory.OldDatabase), "olddatabase.db"), NameCollisionOption.ReplaceExisting);

                        retval = true;
                    }

                    //move the localstorage to oldDatabase folder too
                    oldDatabaseFile = await fileSystem.GetFileFromPathAsync(await GetOldLocalStorageDirectory());
                    if (oldDatabaseFile != null) {
                        await oldDatabaseFile.MoveAsync(Path.Combine(await GetDirectoryPath(GfDirectory.OldDatabase), "oldlocalstorage.db"), NameCollisionOption.ReplaceExisting);
                    }
                }
            }
            catch (Exception ex) {
                Logger.LogException("Unable to migrate old data - " + ex.Message, ex);
            }

            return retval;
        }

        /// <summary>
        /// Opens or creates a file in the Temp folder named by a safe form of the name plus the
        /// extension. It returns the full path together with an open read/write stream, whose
        /// disposal is left to the caller.
        /// </summary>
        public virtual async Task<Tuple<string, Stream>> GetTargetFileStream(string fileName, string fileExtension)
        {
            var targetPath = await GetFullFilePath(FileHelper.GetSafeFilePath(fileName + fileExtension), GfDirectory.Temp);
            var targetFile = await LocalStorage.CheckExistsAsync(targetPath) == ExistenceCheckResult.FileExists
                ? await LocalStorage.GetFileAsync(targetPath)
                : await LocalStorage.CreateFileAsync(targetPath, CreationCollisionOption.OpenIfExists);
            var stream = await targetFile.OpenAsync(StandardStorage.FileAccess.ReadAndWrite);
            return new Tuple<string, Stream>(targetPath, stream);
        }

        /// <summary>
        /// Does nothing for a null or empty URL. Otherwise it downloads the image, saves it in
        /// Files under the URL's last path segment and stores that name through
        /// BrandingImageFilePath. A failed download leaves the setting unchanged, and an existing
        /// file with the same name is kept rather than rewritten.
        /// </summary>
        async public Task SaveBrandingImage(string brandingImageUrl)
        {
            if (!string.IsNullOrEmpty(brandingImageUrl)) {
                Logger.Log(LogLevel.Info, $"has branding image - {brandingImageUrl}");
                var returnValue = await Services.Get<WebService>().DownloadFile(brandingImageUrl, "image/jpg", false);
                if (returnValue.ReturnStatus == WSResult.Success && returnValue.ExtraInformation != null) {
                    this.BrandingImageFilePath = await SaveLocalFile(returnValue.ExtraInformation, Path.GetFileName(brandingImageUrl), GfDirectory.Files);
                    Logger.Log(LogLevel.Info, $"saved branding image - {this.BrandingImageFilePath}");
                }
            }
        }

        /// <summary>
        /// Defaults the quality to "high" and rejects files over the client's size limit. It saves
        /// the original through the file management service and then saves a resized backing image.
        /// Finally it reads the backing image's metadata and creates the database record. Any
        /// exception is logged, shown to the user and yields null.
        /// </summary>
        public async Task<Client.Core.DataAccessLayer.File> HandleImageSelection(
            FileFromPicker imageFromPicker,
            string formId,
            string fieldName,
            string imageQuality,
            string retainImageAsAttachment,
            int fieldWidth,
            int fieldHeight,
            DateStampOptions dateStampOptions,
            bool imageFromCamera)
        {
            try {
                imageQuality = string.IsNullOrWhiteSpace(imageQuality) ? "high" : imageQuality;

                var retainedImage = new RetainedImageModel(imageFromPicker, retainImageAsAttachment, formId, fieldName);

                // The limit is in megabytes: the default of 10 becomes 10 × 1024 × 1024 =
                // 10,485,760 bytes. A missing credential store or client also falls back to 10.
                var maxFileSize = Services.Get<CredentialStore>()?.Client?.AttachFilesMaxSize ?? 10;
                if (GetFileSize(retainedImage.Image) > maxFileSize * 1024 * 1024) {
                    var tooLargeMessage = string.Format(JargonManager.FORM_ATTACHMENTS_FILETOOLARGE_MSG, maxFileSize);
                    Logger.Log(LogLevel.Error, tooLargeMessage);

                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FORM_ATTACHMENTS_FILETOOLARGE_TITLE, tooLargeMessage, JargonManager.BUTTON_OK);
                    return null;
                }


                // The original is saved before resizing, so its id can be stored on the resized
                // image's record.
                var originalFileId = await Services.Get<FileManagementService>().SaveRetainedImage(retainedImage);

                var resizedImageFileName = await SaveBackingImageForImageField(imageFromPicker, imageQuality, fieldWidth, fieldHeight, dateStampOptions, imageFromCamera);

                var filePath = await GetFullFilePath(resizedImageFileName);

                var fileMetadata = await GetFileMetadata(filePath);

                var file = Services.Get<DataLayer.Database>().SaveFile(resizedImageFileName, formId, null, fileMetadata, originalFileId, fieldName);

                return file;
            }
            catch (Exception ex) {
                Logger.LogException(ex);

                EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.IMAGE_SAVEFAILEDTITLE, JargonManager.IMAGE_SAVEFAILED, JargonManager.ExceptionToString(ex));
            }

            return null;
        }

        public enum FilePickerType
        {
            Image,
            File
        }

        /// <summary>
        /// Forwards the event and its properties to the user tracking manager.
        /// </summary>
        public static void TrackEvent(UserTrackingEvent formEvent, Dictionary<string, object> properties = null)
        {
            Services.Get<UserTrackingManager>().TrackEvent(formEvent, properties);
        }

        /// <summary>
        /// Checks run in order: size, then file type, then count. The first failure shows an alert,
        /// records a tracking event with the same set of properties and returns null. The limits
        /// default to 10 MB and 10 files when the field sets none.
        /// </summary>
        public async Task<Client.Core.DataAccessLayer.File> HandleFileSelection(FileFromPicker file, FieldValueViewModel fieldValue)
        {
            var fileExtensions = FileAttachmentHelper.GetAllowedFileTypes(fieldValue.Field.AllowedFileTypes);
            var maxFileSize = fieldValue.Field.MaxFileSize ?? 10;
            var maxFileCount = fieldValue.Field.MaxFileCount ?? 10;

            try {

                // With null Data the lifted comparison is false, so missing data passes the size
                // check.
                if (file.Data?.Length > maxFileSize * 1024 * 1024) {
                    var warningMessage = string.Format(JargonManager.FILE_ATTACHMENTS_FILETOOLARGE_MSG, maxFileSize);
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FILE_ATTACHMENTS_FILETOOLARGE_TITLE,
                        warningMessage,
                        JargonManager.BUTTON_OK);
                    TrackEvent(UserTrackingEvent.MaxFileSizeExceeded, new Dictionary<string, object>
                    {
                        {"view",  Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                        {"templateId", fieldValue.ParentForm.TemplateId },
                        {"templateName", fieldValue.ParentForm.Template.Name },
                        {"formId", fieldValue.ParentForm.Id },
                        {"formName", fieldValue.ParentForm.Name },
                        {"fieldId", fieldValue.FieldId },
                        {"fieldName", fieldValue.Name },
                        {"fileType", file.Extension.ToLower() },
                        {"fileSize", file.Data?.Length },
                        {"maxfilesize", maxFileSize * 1024 * 1024 },
                        {"maxfilesnumber", maxFileCount },
                        {"filetypesallowed", fileExtensions }
                    });
                    return null;
                }
                else if (!fileExtensions.Contains(file.Extension.ToLower()) && fileExtensions.Count > 0)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FILE_ATTACHMENTS_INVALIDFILETYPE_TITLE,
                        JargonManager.FILE_ATTACHMENTS_INVALIDFILETYPE_MSG,
                        JargonManager.BUTTON_OK);
                    TrackEvent(UserTrackingEvent.FileTypeNotAllowed, new Dictionary<string, object>
                    {
                        {"view",  Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                        {"templateId", fieldValue.ParentForm.TemplateId },
                        {"templateName", fieldValue.ParentForm.Template.Name },
                        {"formId", fieldValue.ParentForm.Id },
                        {"formName", fieldValue.ParentForm.Name },
                        {"fieldId", fieldValue.FieldId },
                        {"fieldName", fieldValue.Name },
                        {"fileType", file.Extension.ToLower() },
                        {"fileSize", file.Data?.Length },
                        {"maxfilesize", maxFileSize * 1024 * 1024 },
                        {"maxfilesnumber", maxFileCount },
                        {"filetypesallowed", fileExtensions }
                    });
                    return null;
                }
                else if (fieldValue.GetFileAttachmentValue().Count >= maxFileCount)
                {
                    var message = string.Format(JargonManager.FILE_ATTACHMENTS_FILECOUNTEXCEEDED_MSG, maxFileCount);
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FILE_ATTACHMENTS_FILECOUNTEXCEEDED_TITLE,
                        message,
                        JargonManager.BUTTON_OK);
                    TrackEvent(UserTrackingEvent.MaxFileCountExceeded, new Dictionary<string, object>
                    {
                        {"view",  Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                        {"templateId", fieldValue.ParentForm.TemplateId },
                        {"templateName", fieldValue.ParentForm.Template.Name },
                        {"formId", fieldValue.ParentForm.Id },
                        {"formName", fieldValue.ParentForm.Name },
                        {"fieldId", fieldValue.FieldId },
                        {"fieldName", fieldValue.Name },
                        {"fileType", file.Extension.ToLower() },
                        {"fileSize", file.Data?.Length },
                        {"maxfilesize", maxFileSize * 1024 * 1024 },
                        {"maxfilesnumber", maxFileCount },
                        {"filetypesallowed", fileExtensions }
                    });
                    return null;
                }
                // The new id is passed both to the platform save and to the database record. These
                // calls go through the registered FileManager service rather than this instance.
                var fileId = Guid.NewGuid().ToString();
                var filename = await Services.Get<FileManager>().SaveFileFromPicker(fileId, file);
                var filePath = await Services.Get<FileManager>().GetFullFilePath(filename);

                var fileMetadata = await Services.Get<FileManager>().GetFileMetadata(filePath);

                // Audio fields are flagged through the last argument.
                var dbFile = Services.Get<DataLayer.Database>().SaveFile(filename, fieldValue.ParentForm.Id.ToString(), null, fileMetadata, null, file.FileName, fileId, fieldValue.Field.Type == DrabeRia.Common.Contracts.Shared.Types.FieldType.Audio);

                return dbFile;
            }
            catch (Exception ex) {
                Logger.LogException(ex);

                EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.IMAGE_SAVEFAILEDTITLE, JargonManager.IMAGE_SAVEFAILED, JargonManager.ExceptionToString(ex));
            }

            return null;
        }

        /// <summary>
        /// Records an audio file that is already on disk. It reads metadata from filePath and
        /// stores the id string as both the record's file name and its id. Errors are logged and
        /// shown, and the method returns null.
        /// </summary>
        public async Task<Client.Core.DataAccessLayer.File> SaveAudioFileToDatabase(string filePath, Guid fileId, FieldValueViewModel fieldValue, string fileName)
        {
            try
            {
                var fileMetadata = await Services.Get<FileManager>().GetFileMetadata(filePath, fileName);
                var fileIdString = fileId.ToString();

                var dbFile = Services.Get<DataLayer.Database>().SaveFile(fileIdString, fieldValue.ParentForm.Id.ToString(), null, fileMetadata, null,
                    "",fileIdString);

                return dbFile;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);

                EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.IMAGE_SAVEFAILEDTITLE, JargonManager.IMAGE_SAVEFAILED, JargonManager.ExceptionToString(ex));
            }

            return null;
        }

        public abstract Task<string> SaveImageFromPicker(string fileId, FileFromPicker file);

        public abstract Task<string> SaveFileFromPicker(string fileId, FileFromPicker file);

        #endregion

        /// <summary>
        /// Scales the field size up to at least the minimum from GetMinimumImageFieldScaledSize
        /// while keeping its aspect ratio, scales the date stamp font to match and hands off to the
        /// platform resize. For example, a 320×240 field with a minimum of 1280 becomes 1280×960
        /// from the width check, then about 1707×1280 from the height check. The caller's
        /// dateStampOptions.FontSize is changed in place.
        /// </summary>
        public Task<string> SaveBackingImageForImageField(FileFromPicker image, string imageQuality,
            float fieldWidth, float fieldHeight, DateStampOptions dateStampOptions, bool imageFromCamera)
        {
            var newWidth = fieldWidth;
            var newHeight = fieldHeight;

            var minSize = GetMinimumImageFieldScaledSize(imageQuality);

            //resize the image so that it has a reasonable resolution while keeping its aspect ratio
            if (newWidth < minSize.W) {
                var resizeFactor = minSize.W / newWidth;

                newWidth = newWidth * resizeFactor;
                newHeight = newHeight * resizeFactor;
            }

            // This check runs on the already-scaled height, so both dimensions end at or above the
            // minimum.
            if (newHeight < minSize.H) {
                var resizeFactor = minSize.H / newHeight;

                newWidth = newWidth * resizeFactor;
                newHeight = newHeight * resizeFactor;
            }

            var adjustedFontSize = CalculateAdjustedFontSize(dateStampOptions.FontSize, newHeight, newWidth, fieldHeight, fieldWidth);
            // The scaled font size is truncated to an int.
            dateStampOptions.FontSize = (int)adjustedFontSize;

            return ResizeAndSaveImage(image, newWidth, newHeight, dateStampOptions, imageFromCamera);
        }


        /// <summary>
        /// Scales the font by how much the image grew along one side: by the width ratio when the
        /// image is wider than it is tall, otherwise by the height ratio. If the image did not grow
        /// along that side, the size is unchanged. In the 320×240 example, a width ratio of about
        /// 5.33 turns a font size of 12 into about 64 before the caller truncates it.
        /// </summary>
        private static float CalculateAdjustedFontSize(int fontSize, float imageHeight, float imageWidth, float fieldHeight, float fieldWidth)
        {
            // isPortrait is true when the image is wider than it is tall.
            var isPortrait = imageWidth > imageHeight;


            if (isPortrait && imageWidth > fieldWidth)
            {
               return (imageWidth / fieldWidth) * fontSize;
            }
            
            if(!isPortrait && imageHeight > fieldHeight)
            {
               return (imageHeight / fieldHeight) * fontSize;
            }

            return fontSize;
        }

        /// <summary>
        /// Opens a platform-specific file/image picker and returns the selected
        /// </summary>
        /// <param name="filePickerType">Specifies the type of picker to use</param>
        /// <returns>The selected file/image if user selected one, or null if not selected</returns>
        public virtual Task<Client.Core.ServiceAccessLayer.Files.FileManagementModels.FileFromPicker> GetFileFromPlatformFilePicker(
            FilePickerType filePickerType)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// The base version throws; platforms that support local file URLs override it.
        /// </summary>
        public virtual bool ReadLocalFileUrl(string url, UrlFileType fileType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps the extension case-insensitively: jpeg and jpg map to Jpeg, png maps to Png, and
        /// anything else, including no extension, maps to Jpeg.
        /// </summary>
        public FileExtension GetFileExtension(string path)
        {
            var extName = System.IO.Path.GetExtension(path).TrimStart('.');
            if (extName.Equals("jpeg", StringComparison.CurrentCultureIgnoreCase) || extName.Equals("jpg", StringComparison.CurrentCultureIgnoreCase)) {
                return FileExtension.Jpeg;
            }
            else if (extName.Equals("png", StringComparison.CurrentCultureIgnoreCase)) {
                return FileExtension.Png;
            }
            else {
                return FileExtension.Jpeg;
            }
        }
    }
}
