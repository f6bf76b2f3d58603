/*
 * Android implementation of the shared file manager. It zips directories, reads picked files and
 * photos into memory, crops, rotates, scales and date-stamps images with Android bitmaps, copies
 * selected EXIF tags, builds paths in the public Downloads folder, and starts share or view
 * intents for PDFs. Most methods first resolve a location through base-class helpers such as
 * GetDirectoryPath, GetLocalFile and SaveLocalFile, then work on the resulting file-system path.
 * ResizeAndSaveImage relies on RotateAndScaleImage, which calls calculateInSampleSize to subsample
 * the decode before the exact scale. JPEG quality comes from the inherited ImageCompressionQuality
 * fraction multiplied by 100.
 */
using Android.Database;
using Android.Graphics;
using Android.Media;
using System.Collections.Generic;
using Client.Core.ServiceAccessLayer;
using Mobile.UI.Platforms.Android.Common;
using StandardStorage;
using System.IO.Compression;
using System.Threading.Tasks;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using System.IO;
using Microsoft.Maui.ApplicationModel;
using Client.Core.Helpers;
using Client.Core.BusinessLayer;
using Microsoft.Maui.Storage;
using Mobile.Common.Helpers;
using MauiFileResult = Microsoft.Maui.Storage.FileResult;
using Microsoft.Maui.Media;
using Environment = System.Environment;

namespace Mobile.UI.Common.Managers
{
    public class UIFileManager : FileManager
    {
        /// <summary>
        /// Zips the resolved directory on a thread-pool thread and returns true on success. Any
        /// exception is logged and turns into false. One example is an archive that already exists
        /// at the target, because ZipFile.CreateFromDirectory does not overwrite.
        /// </summary>
        public override async Task<bool> CompressDirectory(string zipPath, GfDirectory dir)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    string sourcePath = await GetDirectoryPath(dir);
                    string zipLocation = await GetDirectoryPath(GfDirectory.Temp);
                    // zipPath is treated as a name inside the Temp directory. If it is an absolute
                    // path, Path.Combine returns it unchanged and the archive is written there
                    // instead.
                    ZipFile.CreateFromDirectory(sourcePath, System.IO.Path.Combine(zipLocation, zipPath));
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }

                return false;
            });
        }

        public override async Task<FileFromPicker?> GetFileFromPlatformFilePicker(FilePickerType filePickerType)
        {
            // The lambda captures this variable and assigns it only when a file was picked and
            // fully read. The method returns null if nothing was picked or if any exception
            // occurred, including cancellation.
            FileFromPicker? fileFromPicker = null;
            Threads.WaitOnUIThread(async () =>
            {
                try
                {
                    MauiFileResult? file;
                    if (filePickerType == FilePickerType.File)
                    {
                        file = await FilePicker.PickAsync();
                    }
                    else
                    {
                        file = await MediaPicker.PickPhotoAsync();
                    }

                    if (file != null)
                    {
                        // The whole file is copied into a byte array. Memory use grows with the
                        // size of the picked file.
                        using (var s = await file.OpenReadAsync())
                        using (var ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            var filedata = ms.ToArray();
                            fileFromPicker = new FileFromPicker(file.FileName, filedata);
                        }
                    }
                }
                catch (Exception)
                {
                    //User canceled
                }
            }, int.MaxValue);
            return fileFromPicker;
        }

        public override IFolder LocalStorage => new StandardStorage.Folder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

        /// <summary>
        /// Decodes the source image, cuts out a w by h rectangle whose top-left corner is (x, y),
        /// encodes it as PNG, and stores it through SaveLocalFile, returning that call's result.
        /// Bitmap.CreateBitmap throws if the rectangle leaves the image: on a 100-pixel-wide image,
        /// x = 80 with w = 30 reaches column 110 and fails.
        /// </summary>
        public override async Task<string> GetImageClipping(string imageLocation, int x, int y, int w, int h, string saveName, GfDirectory dir = GfDirectory.Files)
        {
            BitmapFactory.Options opt = new();
            // The source is always resolved in the Files directory, and the result is always saved there
            // too. The dir argument has no effect on either.
            var image = BitmapFactory.DecodeFile(await GetFullFilePath(imageLocation, GfDirectory.Files), opt);
            Bitmap clipping = Bitmap.CreateBitmap(image, x, y, w, h);
            byte[] bitmapData;
            using (var stream = new MemoryStream())
            {
                // PNG is lossless, so Android ignores the quality value of 0 here.
                clipping.Compress(Bitmap.CompressFormat.Png!, 0, stream);
                bitmapData = stream.ToArray();
            }

            var result = await SaveLocalFile(bitmapData, saveName, GfDirectory.Files);
            // Both native bitmaps are released only after SaveLocalFile finishes. This is possible
            // because bitmapData is a separate managed array.
            if (!image.IsRecycled)
                image.Recycle();
            image.Dispose();
            if (!clipping.IsRecycled)
                clipping.Recycle();
            clipping.Dispose();

            return result;
        }

        /// <summary>
        /// InJustDecodeBounds reads only the header dimensions and allocates no pixels. For a file
        /// that is not a decodable image the out-dimensions are not positive, so only "size" is
        /// added, plus "fileName" when one is given. For example, a 640×480 photo of 52000 bytes
        /// yields height 480, width 640 and size 52000. FileInfo.Length throws if the path does not
        /// exist.
        /// </summary>
        public override async Task<Dictionary<string, string>> GetFileMetadata(string path, string fileName = "")
        {
            Dictionary<string, string> metadata = [];

            FileInfo f = new(path);
            BitmapFactory.Options options = new() { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(path, options);
            if (options.OutHeight > 0 && options.OutWidth > 0)
            {
                metadata.Add("height", options.OutHeight.ToString());
                metadata.Add("width", options.OutWidth.ToString());
            }

            metadata.Add("size", f.Length.ToString());
            if (!string.IsNullOrEmpty(fileName))
                metadata.Add("fileName", fileName);
            return metadata;
        }

        /// <summary>
        /// The stored name is fileId followed by the extension, so "abc" plus ".jpg" gives
        /// "abc.jpg". The method returns only that name, not the full path. When a source path is
        /// available the file is copied with overwrite; otherwise the in-memory bytes are written.
        /// </summary>
        public override async Task<string> SaveImageFromPicker(string fileId, FileFromPicker image)
        {
            var fileName = fileId + image.Extension;
            var destFile = await GetLocalFile(fileName, GfDirectory.Files);
            if (image.Path != null)
                System.IO.File.Copy(image.Path, destFile.Path, true);
            else
                System.IO.File.WriteAllBytes(destFile.Path, image.Data);

            return fileName;
        }

        /// <summary>
        /// Unlike SaveImageFromPicker, this method always writes the in-memory Data and ignores
        /// Path. It replaces any existing file with the same name and returns only the name.
        /// </summary>
        public override async Task<string> SaveFileFromPicker(string fileId, FileFromPicker file)
        {
            var fileName = fileId + file.Extension;
#pragma warning disable CA1422 // Validate platform compatibility
            // GetLocalFile returns app-specific directory (not accessible to other apps for disposition)
            // Only OpenWith by the gf webview works with this directory
            // In order to send file to Mail/Box/OneDrive, needs to go to public directory
            System.IO.File.WriteAllBytes((await GetLocalFile(fileName, GfDirectory.Files)).Path, file.Data);
#pragma warning restore CA1422 // Validate platform compatibility
            return fileName;
        }

        /// <summary>
        /// Uses the on-disk length when the picked file has a path, and the byte count of the
        /// in-memory data otherwise.
        /// </summary>
        public override int GetFileSize(FileFromPicker file)
        {
            if (file.Path != null)
            {
                return (int)new FileInfo(file.Path).Length;
            }
            return file.Data.Length;
        }

        /// <summary>
        /// Rotates and scales the image through RotateAndScaleImage and optionally stamps text at
        /// the bottom right. It then writes a JPEG named with a new GUID and returns only that file
        /// name. image.Path must be non-null, because it is dereferenced without a check.
        /// </summary>
        public override async Task<string> ResizeAndSaveImage(FileFromPicker image, float maxWidth, float maxHeight, DateStampOptions dateStampOptions, bool imageFromCamera)
        {
            // A full collection runs before the large decode, so unreferenced earlier objects can
            // be reclaimed first.
            GC.Collect();
            string path = image.Path!;
            using (var resizedBitmap = RotateAndScaleImage(path, maxWidth, maxWidth))
            {
                if (dateStampOptions.DateStamp)
                {
                    //Add the date stamp to the image
                    Canvas canvas = new(resizedBitmap);
                    Android.Graphics.Paint paint = new Android.Graphics.Paint();
                    paint.TextSize = (float)dateStampOptions.FontSize;
                    paint.Color = ColorHelper.HexStringToColor(dateStampOptions.ForegroundColor);
                    paint.SetStyle(Android.Graphics.Paint.Style.Fill);
                    paint.SetTypeface(Typeface.Create(dateStampOptions.FontName, TypefaceStyle.Normal));
                    // Places the stamp text near the bottom-right corner of the resized bitmap;
                    // see SetCanvasDrawText for the position arithmetic.
                    SetCanvasDrawText(canvas, paint, resizedBitmap, dateStampOptions.Text);
                    canvas.DrawBitmap(resizedBitmap, 0, 0, paint);
                }

                // The output location comes from the FileManager registered in Services, not from
                // this instance, and uses GetLocalFile's default directory.
                var fm = Services.Get<FileManager>();
                var localFile = await fm.GetLocalFile(System.Guid.NewGuid().ToString() + ".jpg");
                using (var fs = await localFile.OpenAsync(StandardStorage.FileAccess.ReadWrite))
                {
                    // Quality is the configured fraction times 100, truncated. For example, 0.8
                    // gives 80.
                    resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg!, (int)(100 * ImageCompressionQuality), fs);
                }

                //Copy the metadata from the original image to the new file
                if (GetFileExtension(path) == FileExtension.Jpeg)
                {
                    // Only GPS position and capture time are carried over. Orientation is not
                    // among the tags, which matches the pixels that RotateAndScaleImage has
                    // already turned upright.
                    List<string> tagsToSave = new () { "GPSLatitude", "GPSLatitudeRef", "GPSLongitude", "GPSLongitudeRef", "DateTimeOriginal" };
                    var sourceMetaData = new ExifInterface(path);
                    var destMetaData = new ExifInterface(localFile.Path);

                    foreach (var tag in tagsToSave)
                    {
                        // For a tag missing from the source, GetAttribute returns null. Passing
                        // null to SetAttribute removes that tag from the destination.
                        string attrValue = sourceMetaData.GetAttribute(tag);
                        destMetaData.SetAttribute(tag, attrValue);
                    }

                    // Save the updated Exif metadata to the resulting image file
                    destMetaData.SaveAttributes();
                }

                return localFile.Name;
            }
        }

        /// <summary>
        /// Reads the EXIF orientation, defaulting to 1 when it is absent. Values 6, 3 and 8 map to
        /// 90°, 180° and 270° rotations; any other value leaves the image unrotated. rotate is set
        /// only for 90° and 270°, because those swap width and height. The method returns a new
        /// bitmap, rotated and scaled to bounds derived from scaledWidth and scaledHeight.
        /// </summary>
        public Bitmap? RotateAndScaleImage(string path, float scaledWidth, float scaledHeight)
        {
            // Check to see if the image should be rotated
            var info = new ExifInterface(path);
            var orientation = info.GetAttributeInt(ExifInterface.TagOrientation, 1);
            var rotate = false;
            var matrix = default(Matrix?);
            switch (orientation)
            {
                case 6:
                    matrix = new Matrix();
                    matrix.SetRotate(90);
                    rotate = true;
                    break;
                case 3:
                    matrix = new Matrix();
                    matrix.SetRotate(180);
                    break;
                case 8:
                    matrix = new Matrix();
                    matrix.SetRotate(270);
                    rotate = true;
                    break;
            }

            // just figure out the dimensions
            var options = new BitmapFactory.Options { InJustDecodeBounds = true, InMutable = true };
            BitmapFactory.DecodeFile(path, options);

            // height and width are the dimensions after rotation, so the fit test below compares
            // the upright shape with the bounds.
            var height = rotate ? options.OutWidth : options.OutHeight;
            var width = rotate ? options.OutHeight : options.OutWidth;

            // images are bigger than the screen so we are going to scale them
            var scaledImageHeight = (float)scaledWidth;
            var scaledImageWidth = (float)scaledHeight;

            // Example: a 4000×3000 image with both bounds at 1024. The ratio 1.333 exceeds 1, so
            // scaledImageHeight becomes 1024 and scaledImageWidth becomes 3000 / (4000 / 1024) =
            // 768, which gives a 1024 by 768 output.
            if (width > scaledWidth || height > scaledHeight)
            {
                var ratio = width / (float)height;
                var scaleRatio = (float)scaledWidth / (float)scaledHeight;
                if (ratio > scaleRatio)
                {
                    scaledImageHeight = scaledWidth;
                    scaledImageWidth = Convert.ToInt32(height / (width / (float)scaledWidth));
                }
                else
                {
                    scaledImageWidth = scaledHeight;
                    scaledImageHeight = Convert.ToInt32(width / (height / (float)scaledHeight));
                }
            }
            else
            {
                // passed in image is smaller than target so we don't need to scale
                scaledImageHeight = width;
                scaledImageWidth = height;
            }

            // For the 4000×3000 image with targets 1024 and 768, the sample size is 2, so the
            // decode yields 2000×1500 before the exact scale.
            options.InSampleSize = calculateInSampleSize(options, rotate, scaledImageHeight, scaledImageWidth);
            options.InJustDecodeBounds = false;

            var resizedBitmap = BitmapFactory.DecodeFile(path, options);

            // need to now resize the image is Width/ImageWidth is much different that Height/ImageMax Height
            // since the image was subsized by power 2 factor (by default - options.InSampleSize) above, the match isn't exact
            try
            {
                // Rotation is applied to the subsampled bitmap. Its raw orientation then matches
                // the upright target dimensions computed above.
                if (matrix != null)
                    resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);

                // filter is false, so scaling uses nearest-neighbour sampling rather than bilinear
                // smoothing.
                return Bitmap.CreateScaledBitmap(resizedBitmap, (int)scaledImageHeight, (int)scaledImageWidth, false);
            }
            catch (Java.Lang.OutOfMemoryError ex)
            {
                // After an out-of-memory error, the sample size is doubled and the decode retried
                // once. In the example, 2 becomes 4 and decodes 1000×750, which is then scaled up
                // to 1024×768. A second OutOfMemoryError propagates to the caller.
                Logger.Log(Client.Core.ServiceAccessLayer.LogLevel.Error, ex.ToString());
                options.InSampleSize = options.InSampleSize * 2;

                resizedBitmap = BitmapFactory.DecodeFile(path, options);

                if (matrix != null)
                    resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);

                return Bitmap.CreateScaledBitmap(resizedBitmap, (int)scaledImageHeight, (int)scaledImageWidth, false);
            }
        }

        /// <summary>
        /// Draws the text near the bottom-right corner. x leaves a right margin of 20% of the text
        /// width, and y is the baseline placed one text height above the bottom edge. Example:
        /// image 1024×768, text bounds 200×30. Then x = 1024 − 240 = 784, so the text ends 40 px
        /// from the right edge, and y = 738.
        /// </summary>
        private static void SetCanvasDrawText(Canvas canvas, Android.Graphics.Paint paint, Bitmap image, string text)
        {
            var r = new Android.Graphics.Rect();
            paint.GetTextBounds(text, 0, text.Length, r);
            double absorbCoefficient = 1.2; //if the text is too long, we might need to reduce this coefficient
            var x = (int)(image.Width - r.Width() * absorbCoefficient);
            var y = image.Height - r.Height(); //the text is drawn above this coordinate, so we need to calculate it by using the text height

            // Text wider than the image would give a negative x. Clamping keeps the start of the
            // text visible.
            if (x < 0)
                x = 0;
            canvas.DrawText(text, x, y, paint);
        }

        /// <summary>
        /// Returns a power of two for BitmapFactory subsampling. The comparison uses the upright
        /// dimensions, so the result is consistent with the rotated targets passed in.
        /// </summary>
        private int calculateInSampleSize(BitmapFactory.Options options, bool rotate, float reqWidth, float reqHeight)
        {
            // Raw height and width of image
            int height = rotate ? options.OutWidth : options.OutHeight;
            int width = rotate ? options.OutHeight : options.OutWidth;
            int inSampleSize = 1;

            // An image within the request in both dimensions keeps sample size 1. For example,
            // 800×600 against 1024×768.
            if (height > reqHeight || width > reqWidth)
            {

                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) >= reqHeight
                        && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        public override async Task<string> GetOldDatabaseDirectory()
        {
            //Deprecated webkit DB, not used with new webview
            return "/data/data/com.draberia/app_webview/databases/file__0/1";
        }

        /// <summary>
        /// Fixed absolute path under the app's private data directory. Nothing checks that it
        /// exists.
        /// </summary>
        public override async Task<string> GetOldLocalStorageDirectory()
        {
            return "/data/data/com.draberia/app_webview/Local Storage/file__0.localstorage";
        }

        public override async Task<string> EnsureURLIsInTheNewFormat(string url)
        {
            //Android URLs don't have "file://"
            if (url.StartsWith("file://"))
            {
                url = url[7..];
            }
            return url;
        }

        /// <summary>
        /// Resolves the target under the public Downloads subfolder, opens the file if it exists or
        /// creates it, and returns the path together with a read/write stream. The caller owns that
        /// stream and must dispose it.
        /// </summary>
        public override async Task<Tuple<string, System.IO.Stream>> GetTargetFileStream(string fileName, string fileExtension)
        {
            string targetPath = await GetFullFilePublicPath(fileName + fileExtension);
            var stream = await LocalStorage.CheckExistsAsync(targetPath) != ExistenceCheckResult.NotFound ? await LocalStorage.GetFileAsync(targetPath) : await LocalStorage.CreateFileAsync(targetPath, CreationCollisionOption.ReplaceExisting);
            return new Tuple<string,System.IO.Stream>(targetPath, await stream.OpenAsync(StandardStorage.FileAccess.ReadWrite));

        }

        /// <summary>
        /// The name is passed through FileHelper.GetSafeFilePath and placed in a subfolder named
        /// after AppInfo.Name. A failure to create the folder is only logged, and the path is still
        /// returned.
        /// </summary>
        public async Task<string?> GetFullFilePublicPath(string name)
        {
            name = FileHelper.GetSafeFilePath(name);

            var downloadsPath = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads), AppInfo.Name);
            if (!downloadsPath.Exists())
                if (!downloadsPath.Mkdirs())
                    Logger.Log(Client.Core.ServiceAccessLayer.LogLevel.Error, "Couldn't create DrabeRia dir");
            return await Task.FromResult(System.IO.Path.Combine(downloadsPath.AbsolutePath, name));
        }

        public override bool OldDatabaseMigrationRequired()
        {
            return true;
        }

        /// <summary>
        /// Decodes the full image and re-encodes it into a new MemoryStream: PNG at quality 100,
        /// which is lossless, and every other extension as JPEG at the configured quality. The
        /// bitmap is disposed here, but the returned stream belongs to the caller.
        /// </summary>
        public override async Task<System.IO.Stream> GetBitmapStream(string path, FileExtension fileExtension)
        {
            //For now, compress the image on android to save image space and upload time
            using (var stream = BitmapFactory.DecodeFile(path))
            {
                MemoryStream ms = new();
                if (fileExtension == FileExtension.Png)
                    stream.Compress(Bitmap.CompressFormat.Png!, 100, ms);
                else
                    stream.Compress(Bitmap.CompressFormat.Jpeg!, GetImageCompressionQualityAsInteger(), ms);
                // Rewinds the stream so that readers start at the first encoded byte rather than
                // at the end.
                ms.Position = 0;
                return ms;
            }
        }

        /// <summary>
        /// Truncates rather than rounds. For example, 0.755 becomes 75.
        /// </summary>
        private int GetImageCompressionQualityAsInteger()
        {
            return (int)(100 * ImageCompressionQuality);
        }

        /// <summary>
        /// Intentionally does nothing on this platform and completes immediately.
        /// </summary>
        public override Task SetExifData(string path, string source = "")
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shares a file through a send chooser, with the MIME type fixed to application/pdf
        /// whatever the file is. Read permission is granted on both the inner intent and the
        /// chooser so the receiving app can open the content URI. Errors appear in a generic alert,
        /// and with no current activity nothing happens.
        /// </summary>
        public override void ShareFile(object? sender, string filePath)
        {
            Threads.InvokeToUIThread(() =>
            {
                try
                {
                    var fileUri = AndroidFileProvider.GetFileUri(filePath);
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                    intent.SetType("application/pdf");
                    intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    intent.PutExtra(Android.Content.Intent.ExtraStream, fileUri);
                    Android.Content.Intent chooserIntent = Android.Content.Intent.CreateChooser(intent, JargonManager.BUTTON_SHARE);
                    chooserIntent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    MainApplication.CurrentActivity?.StartActivity(chooserIntent);
                }
                catch (Exception e)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e);
                }
            });
        }

        /// <summary>
        /// Opens the file in a PDF viewer chosen through a chooser. The permissions and error
        /// handling are the same as in ShareFile.
        /// </summary>
        public override void OpenFile(object? sender, string filePath)
        {
            Threads.InvokeToUIThread(() =>
            {
                try
                {
                    var fileUri = AndroidFileProvider.GetFileUri(filePath);
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    intent.SetDataAndType(fileUri, "application/pdf");
                    Android.Content.Intent chooserIntent = Android.Content.Intent.CreateChooser(intent, JargonManager.PDF_OPENPDF);
                    chooserIntent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    MainApplication.CurrentActivity?.StartActivity(chooserIntent);
                }
                catch (Exception e)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e);
                }
            });
        }
    }

}
