using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using MiroLor.Common;
using MiroLor.UI.Helpers;
using MiroLor.UI.Tools;
using Java.Interop;
using Mobile.Common.Helpers;
using PlatformShared;
using Color = Xamarin.Forms.Color;
using Environment = System.Environment;
using File = Java.IO.File;
using Uri = Android.Net.Uri;
using Path = System.IO.Path;
using Stream = System.IO.Stream;
using StandardStorage;
using FileAccess = StandardStorage.FileAccess;

namespace MiroLor
{
    /// <summary>
    /// Android implementation of the platform file manager: image decoding, cropping, EXIF rotation
    /// and resizing, GPS tagging, zipping, and opening or sharing PDFs through intents.
    /// </summary>
    public class AndroidFileManager : PlatformFileManager
    {
        /// <summary>
        /// A dictionary which stores reference to processed/ created thumbnails so we don't have to re-create the thumbnails,
        /// it simply reads it from the uri.
        /// </summary>
        private Dictionary<string, Uri> thumbnailURICache = new Dictionary<string, Uri>();

        /// <summary>
        /// A new Folder is built on every read, so callers do not share an instance; it wraps the
        /// app's personal documents folder.
        /// </summary>
        public override IFolder LocalStorage => new Folder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

        public async Task<Bitmap> GetImage(string fileLocation, int width, int height)
        {
            BitmapFactory.Options opts = new BitmapFactory.Options();
            // Relative names are resolved before decoding, because BitmapFactory needs an absolute
            // path.
            fileLocation = await GetFullFilePath(fileLocation);
            if (width > 0 && height > 0)
            {
                // The bounds are decoded first, so the sample size follows the image's real size.
                opts.InJustDecodeBounds = true;
                BitmapFactory.DecodeFile(fileLocation, opts);
                opts.InJustDecodeBounds = false;
                opts.InSampleSize = BitmapCache.calculateInSampleSize(opts, width, height, false);
            }

            return BitmapFactory.DecodeFile(fileLocation, opts);
        }

        /// <summary>
        /// Returns (width, height) in stored pixels with EXIF orientation ignored; both are
        /// reported as -1 or 0 when the file cannot be decoded.
        /// </summary>
        public async Task<Tuple<int, int>> GetImageDimensions(string fileLocation)
        {
            // This will only get the dimensions without actually decoding the entire image.
            BitmapFactory.Options opt = new BitmapFactory.Options();
            fileLocation = await GetFullFilePath(fileLocation);
            opt.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(fileLocation, opt);

            return new Tuple<int, int>(opt.OutWidth, opt.OutHeight);
        }

        /// <summary>
        /// This method simply returns /saves the uri for the file.
        /// Its useful when we need to show an image as a thumbnail and there is no server id.
        /// </summary>
        /// <returns>The thumbnail uri.</returns>
        /// <param name="fileName">File name.</param>
        public async Task<Uri> GetUri(string fileName, GfDirectory dir = GfDirectory.Files)
        {
            // The cache is keyed by file name only, so a second call with the same name but
            // another directory returns the first URI. Entries are never removed, and the
            // dictionary has no locking.
            if (thumbnailURICache.ContainsKey(fileName))
            {
                return thumbnailURICache[fileName];
            }

            var uri = Uri.FromFile(new File(await GetFullFilePath(fileName, dir)));
            thumbnailURICache[fileName] = uri;

            return uri;
        }

        /// <summary>
        /// Crops the rectangle (x, y, w, h) in original pixels and saves it as PNG. The rectangle
        /// must lie inside the image or CreateBitmap throws. The result always goes to the database
        /// directory, whatever dir is passed.
        /// </summary>
        public override async Task<string> GetImageClipping(string imageLocation, int x, int y, int w, int h, string saveName, GfDirectory dir = GfDirectory.Files)
        {

            BitmapFactory.Options opt = new BitmapFactory.Options();

            Bitmap image = BitmapFactory.DecodeFile(await GetFullFilePath(imageLocation), opt);
            Bitmap clipping = Bitmap.CreateBitmap(image, x, y, w, h);

            byte[] blob;
            using (var stream = new MemoryStream())
            {
                // PNG is lossless, so the quality argument 0 is ignored; it does not lower the
                // output quality.
                clipping.Compress(Bitmap.CompressFormat.Png, 0, stream);
                blob = stream.ToArray();
            }

            // The source bitmaps are freed only after the save, and only on success. An exception
            // before this point leaves them for the garbage collector.
            string result = await SaveLocalFile(blob, saveName, GfDirectory.Files);
            if (!image.IsRecycled)
                image.Recycle();
            image.Dispose();
            if (!clipping.IsRecycled)
                clipping.Recycle();
            clipping.Dispose();

            return result;
        }

        /// <summary>
        /// The path is used as given, without resolving it, unlike the other image methods. Height
        /// and width are added only when the file decodes as an image, so non-image files get a
        /// "size" entry alone.
        /// </summary>
        public override async Task<Dictionary<string, string>> GetFileMetadata(string path, string fileName = "")
        {
            // get image metadata
            Dictionary<string, string> metadata = new Dictionary<string, string>();
            var file = new FileInfo(path);
            var opt = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            BitmapFactory.DecodeFile(path, opt);

            // fetch height/width from jpg metadata
            if (opt.OutHeight > 0 && opt.OutWidth > 0)
            {
                metadata.Add("height", opt.OutHeight.ToString());
                metadata.Add("width", opt.OutWidth.ToString());
            }

            // fetch file size
            metadata.Add("size", file.Length.ToString());

            return metadata;
        }

        /// <summary>
        /// Saves the image from picker.
        /// </summary>
        /// <returns>The image from picker.</returns>
        /// <param name="fileId">File id.</param>
        /// <param name="image">Image.</param>
        public override async Task<string> SaveImageFromPicker(string fileId, FileFromPicker image)
        {
            // The saved name is the id plus the picker's extension, so saving the same id again
            // overwrites the earlier file.
            string fileName = fileId + image.Extension;
            var file = await GetLocalFile(fileName);

            if (image.Path != null)
            {
                // A picked file backed by a path is copied. Otherwise the in-memory bytes are
                // written, and those must then be non-null.
                System.IO.File.Copy(image.Path, file.Path, true);
            }
            else
            {
                System.IO.File.WriteAllBytes(file.Path, image.Data);
            }

            return fileName;
        }

        public override async Task<string> SaveFileFromPicker(string fileId, FileFromPicker file)
        {
            string fileName = fileId + file.Extension;
            var pathFile = await GetLocalFile(fileName);

            System.IO.File.WriteAllBytes(pathFile.Path, file.Data);

            return fileName;
        }

        /// <summary>
        /// Returns the file size.
        /// </summary>
        /// <returns>The file size.</returns>
        /// <param name="file">File.</param>
        public override int GetFileSize(FileFromPicker file)
        {
            if (file.Path != null)
            {
                return (int) new FileInfo(file.Path).Length;
            }

            return file.Data.Length;
        }

        /// <summary>
        /// Resizes the image to the Environment specifications and saves it in the assigned path.
        /// </summary>
        /// <returns>The name of the saved image file.</returns>
        /// <param name="image">Image.</param>
        /// <param name="maxWidth">Max width.</param>
        /// <param name="maxHeight">Max height.</param>
        /// <param name="dateStampOptions"></param>
        public override async Task<string> ResizeAndSaveImage(FileFromPicker image, float maxWidth, float maxHeight, DateStampOptions dateStampOptions, bool imageFromCamera)
        {
            // A full collection is forced before decoding a large photo, to lower the chance of an
            // OutOfMemoryError.
            GC.Collect();
            string pathImage = image.Path;
            using (Bitmap resizedBitmap = RotateAndScaleImage(pathImage, maxWidth, maxHeight))
            {
                // The stamp is drawn straight onto the resized bitmap, which is mutable because
                // it is decoded as mutable and scaled or rotated copies are mutable too.
                if (dateStampOptions.DateStamp)
                {
                    Canvas canvas = new Canvas(resizedBitmap);
                    Paint paint = new Paint
                    {
                        TextSize             = dateStampOptions.FontSize,
                        Color                = ColorHelper.HexStringToColor(dateStampOptions.ForegroundColor),
                    };
                    paint.SetStyle(Paint.Style.Fill);
                    paint.SetTypeface(Typeface.Create(dateStampOptions.FontName, TypefaceStyle.Normal));
                    SetCanvasDrawText(canvas, paint, resizedBitmap, dateStampOptions.Text);

                    // This draws the bitmap onto its own canvas at (0,0), so the pixels stay the
                    // same.
                    canvas.DrawBitmap(resizedBitmap, 0, 0, paint);
                }

                // A new GUID name is used each time, so a resize never overwrites an earlier
                // result.
                var newLocalFile = await Client.Core.Helpers.Services.Get<FileManager>().GetLocalFile(Guid.NewGuid() + ".jpg");

                using (Stream stream = await newLocalFile.OpenAsync(FileAccess.ReadAndWrite))
                {
                   // ImageCompressionQuality is a fraction from 0 to 1; for example 0.8 gives JPEG
                   // quality 80.
                   resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg, (int)(100.0f * ImageCompressionQuality), stream);
                }

                return newLocalFile.Name;
            }
        }

        /// <summary>
        /// Extracts the Exif metadata saved in the image, creates a new Bitmap with a specified maxWidth and maxHeight and returns it.
        /// </summary>
        /// <returns>The and resize bitmap.</returns>
        /// <param name="path">Path.</param>
        /// <param name="scaledWidth">Scaled width.</param>
        /// <param name="scaledHeight">Scaled height.</param>
        public Bitmap RotateAndScaleImage(string path, float scaledWidth, float scaledHeight)
        {
            var exif = new ExifInterface(path);
            // EXIF orientation values: 6 = rotate 90, 3 = 180, 8 = 270. Mirrored values (2, 4, 5,
            // 7) are left unrotated.
            var rotate = exif.GetAttributeInt("Orientation", 1);
            Matrix mtx = null;
            bool rotated = false;

            switch (rotate)
            {
                case 6:
                    mtx = new Matrix();
                    mtx.SetRotate(90);
                    // A 90 or 270 degree turn swaps width and height, so the bounds below are read
                    // crosswise.
                    rotated = true;
                    break;
                case 3:
                    mtx = new Matrix();
                    mtx.SetRotate(180);
                    break;
                case 8:
                    mtx = new Matrix();
                    mtx.SetRotate(270);
                    rotated = true;
                    break;
            }

            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(path, options);

            int srcHeight = rotated ? options.OutWidth : options.OutHeight;
            int srcWidth = rotated ? options.OutHeight : options.OutWidth;

            float scaleWidth = scaledWidth;
            float scaleHeight = scaledHeight;

            if (srcWidth > scaledWidth || srcHeight > scaledHeight)
            {
                // Example: source 4000x3000 with a 1000x1000 box gives srcRatio 1.33 > 1, so width
                // becomes 1000 and height becomes 3000/4 = 750.
                float srcRatio = (float) srcWidth / (float) srcHeight; //Width/Height
                float destRatio = (float) scaledWidth / (float) scaledHeight;
                if (srcRatio > destRatio)
                {
                    scaleWidth = scaledWidth;
                    scaleHeight = Convert.ToInt32((srcHeight / ((float) srcWidth / (float) scaledWidth)));
                }
                else
                {
                    scaleHeight = scaledHeight;
                    scaleWidth = Convert.ToInt32((srcWidth / ((float) srcHeight / (float) scaledHeight)));
                }
            }
            else
            {
                // Images already inside the box keep their own size.
                scaleWidth = srcWidth;
                scaleHeight = srcHeight;
            }

            // The decode is first downsampled by a power of two near the target, and
            // CreateScaledBitmap then brings it to the exact size. This keeps the peak memory low.
            options.InSampleSize = calculateInSampleSize(options, rotated, scaleWidth, scaleHeight);
            options.InJustDecodeBounds = false;
            options.InMutable = true;
            var bmp = BitmapFactory.DecodeFile(path, options);
            try
            {
                if (mtx != null)
                    bmp = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, mtx, false);

                return Bitmap.CreateScaledBitmap(bmp, (int) scaleWidth, (int) scaleHeight, false);
            }
            catch (Java.Lang.OutOfMemoryError ex)
            {
                // Log OutOfMemoryExceptionEvent
                Logger.Log(LogLevel.Error, ex.ToString());

                // Try to Resample image at lower settings for preview purposes
                options.InSampleSize = options.InSampleSize*2;
                // Retried once at half the resolution. The output size is still the same, so this
                // result is upscaled and softer, and a second out-of-memory error is not caught.
                bmp = BitmapFactory.DecodeFile(path, options);
                if (mtx != null)
                    bmp = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, mtx, false);

                return Bitmap.CreateScaledBitmap(bmp, (int) scaleWidth, (int) scaleHeight, false);
            }
        }

        private static void SetCanvasDrawText(Canvas canvas, Paint paint, Bitmap image, String text)
        {
            Rect textBounds = new Rect();
            paint.GetTextBounds(text, 0, text.Length, textBounds);
            // The text's right edge sits 1.2 text-widths from the right border, which gives a
            // margin of 0.2 of the text width.
            double alejamientoBorde = 1.2;
            int xFinal = (int) (image.Width - (textBounds.Width() * alejamientoBorde));
            // Text is drawn on the baseline, so this puts the baseline one text height above the
            // bottom edge.
            int yFinal = image.Height - textBounds.Height();

            // Text wider than the image starts at the left edge and is clipped on the right.
            if (xFinal < 0)
            {
                xFinal = 0;
            }

            canvas.DrawText(text,
                xFinal,
                yFinal,
                paint);
        }

        /// <summary>
        /// Calculates the sample size to use when getting the bitmap.
        /// </summary>
        /// <returns>The in sample size.</returns>
        /// <param name="options">Options.</param>
        /// <param name="rotate">If set to <c>true</c> rotate.</param>
        /// <param name="reqWidth">Req width.</param>
        /// <param name="reqHeight">Req height.</param>
        private int calculateInSampleSize(BitmapFactory.Options options, bool rotate, float reqWidth, float reqHeight)
        {
            int height = rotate ? options.OutWidth : options.OutHeight;
            int width = rotate ? options.OutHeight : options.OutWidth;
            int sampleSize = 1;

            // Example: 4000x3000 with a 1000x750 target gives halves of 2000x1500. The loop
            // reaches 2 and then 4, and stops when 2000/4 = 500 < 1000, so the result is 4. At
            // that size the decode is 1000x750.
            if (height > reqHeight || width > reqWidth)
            {
                var halfHeight = height/2;
                var halfWidth = width/2;

                // Calculate the largest sampleSize value that is a power of two and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / sampleSize) >= reqHeight
                       && (halfWidth / sampleSize) >= reqWidth)
                {
                    sampleSize *= 2;
                }
            }
            return sampleSize;
        }

        /// <summary>
        /// Compresses the specified directory and saves it at the specified path.
        /// </summary>
        /// <returns>True if the folder is compressed successfully.</returns>
        /// <param name="zipPath">Zip path.</param>
        /// <param name="dir"></param>
        public override async Task<bool> CompressDirectory(string zipPath, GfDirectory dir)
        {
            // This runs on the thread pool so that zipping a large folder does not block the
            // caller.
            return await Task.Run(async () =>
            {
                try
                {
                    var folderPath = await GetDirectoryPath(dir);
                    var cacheFolderPath = await GetDirectoryPath(GfDirectory.Temp);
                    // The zip is written into the cache directory under zipPath.
                    // CreateFromDirectory throws if that file already exists, and here that shows
                    // up as false.
                    ZipFile.CreateFromDirectory(folderPath, Path.Combine(cacheFolderPath, zipPath));

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }

                return false;
            });
        }

        /// <summary>
        /// Gets the old database directory.
        /// </summary>
        /// <returns>Path to old database directory.</returns>
        public override async Task<string> GetOldDatabaseDirectory()
        {
            // This is a fixed absolute path inside the app's data folder, where the earlier
            // WebView-based storage kept its data.
            return "/data/data/com.draberia/app_webview/databases/file__0/1";
        }

        /// <summary>
        /// Gets the old local storage directory.
        /// </summary>
        /// <returns>Path to old local storage directory.</returns>
        public override async Task<string> GetOldLocalStorageDirectory()
        {
            return "/data/data/com.draberia/app_webview/Local Storage/file__0.localstorage";
        }

        public override async Task<string> EnsureURLIsInTheNewFormat(string url)
        {
            if (url.StartsWith("file://"))
            {
                url = url.Substring(7);
            }

            return url;
        }

        /// <summary>
        /// Gets the target file stream.
        /// </summary>
        /// <param name="fileName">Target file name.</param>
        /// <param name="fileExtension">Target file extension.</param>
        public override async Task<Tuple<string, Stream>> GetTargetFileStream(string fileName, string fileExtension)
        {
            // The target lies in the public Downloads/DrabeRia folder, not inside the app's local
            // storage.
            var targetPath = await GetFullFilePublicPath(fileName + fileExtension);
            IFile targetFile;

            // .Result blocks this thread on the existence check.
            if (LocalStorage.CheckExistsAsync(targetPath).Result == ExistenceCheckResult.FileExists)
            {
                targetFile = await LocalStorage.GetFileAsync(targetPath);
            }
            else
            {
                // An existing file is opened without truncating it, so writing shorter content
                // leaves old bytes at the end.
                targetFile = await LocalStorage.CreateFileAsync(targetPath, CreationCollisionOption.ReplaceExisting);
            }
            var targetFileStream = await targetFile.OpenAsync(FileAccess.ReadAndWrite);

            return new Tuple<string, Stream>(targetPath, targetFileStream);
        }

        public async Task<string> GetFullFilePublicPath(string name)
        {
            // The name is sanitized before it is joined to the path.
            name = FileHelper.GetSafeFilePath(name);
            var parent = new File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads), "DrabeRia");
            if (!parent.Exists() && !parent.Mkdirs())
            {
                // Failing to create the directory is only logged; the path is still returned, and
                // opening it will then fail.
                Logger.Log(LogLevel.Error, @"Couldn't create DrabeRia dir");
            }
            return await Task.FromResult(Path.Combine(parent.AbsolutePath, name));
        }

        /// <summary>
        /// Check to see if old migration required
        /// </summary>
        /// <returns></returns>
        public override bool OldDatabaseMigrationRequired()
        {
            return true;
        }

        /// <summary>
        /// The caller owns the returned stream. It is rewound to 0 so it can be read right away.
        /// PNG is written at 100 (lossless); anything else is re-encoded as JPEG at the configured
        /// quality.
        /// </summary>
        public override async Task<Stream> GetBitmapStream(string path, FileExtension fileExtension)
        {
            using (var bitmap = BitmapFactory.DecodeFile(path))
            {
                var stream = new MemoryStream();
                if (fileExtension == FileExtension.Png)
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                else
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, GetImageCompressionQualityAsInteger(), stream);
                stream.Position = 0;
                return stream;
            }
        }

        /// <summary>
        /// Checks to see if GPS exif data exists. 
        /// If it does not, it populates the GPS data into the file with the current location data.
        /// </summary>
        /// <param name="path"></param>
        public override async Task SetExifData(string path, string source = "")
        {
            // Only JPEGs are tagged, because ExifInterface can write attributes only to those.
            var extension = GetFileExtension(path);
            if (extension == FileExtension.Jpeg)
            {
                var currentLocation = new ExifInterface(path);
                var lattitude = currentLocation.GetAttribute(ExifInterface.TagGpsLatitude);
                var longitude = currentLocation.GetAttribute(ExifInterface.TagGpsLongitude);

                //if no GPS info in the file
                //populate with current location
                if (string.IsNullOrWhiteSpace(lattitude) || string.IsNullOrWhiteSpace(longitude))
                {
                    var location = await Services.Get<LocationManager>().GetCurrentLocation();
                    if (location != null)
                    {
                        currentLocation.SetAttribute(ExifInterface.TagGpsLatitude, GPS.ConvertToGPSCoordinates((double)location.Latitude));
                        currentLocation.SetAttribute(ExifInterface.TagGpsLatitudeRef, GPS.GetLatitudeRef((double)location.Latitude));
                        currentLocation.SetAttribute(ExifInterface.TagGpsLongitude, GPS.ConvertToGPSCoordinates((double)location.Longitude));
                        currentLocation.SetAttribute(ExifInterface.TagGpsLongitudeRef, GPS.GetLongitudeRef((double)location.Longitude));
                        // SaveAttributes rewrites the file in place.
                        currentLocation.SaveAttributes();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the share options on the device via an Android chooser Intent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="filePath"></param>
        public override void ShareFile(object sender, string filePath)
        {
            // Intents must be started from the UI thread with the current activity.
            Threads.InvokeToUIThread(() =>
            {
                try
                {
                    Uri path = AndroidFileProvider.GetFileUri(filePath);
                    Android.Content.Intent shareIntent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                    shareIntent.SetType("application/pdf");
                    // The read grant is set on both the inner intent and the chooser, so whichever
                    // app is picked can read the content URI.
                    shareIntent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    shareIntent.PutExtra(Android.Content.Intent.ExtraStream, path);
                    Android.Content.Intent chooserIntent = Android.Content.Intent.CreateChooser(shareIntent, JargonManager.BUTTON_SHARE);
                    chooserIntent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    GFApp.CurrentActivity.StartActivity(chooserIntent);
                }
                catch (Exception ex)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
                }
            });
        }

        /// <summary>
        /// Opens the file via your default viewer app by calling Android Intent 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="filePath"></param>
        public override void OpenFile(object sender, string filePath)
        {
            Threads.InvokeToUIThread(() =>
            {
                try
                {
                    Uri path = AndroidFileProvider.GetFileUri(filePath);
                    Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    // The MIME type is fixed to PDF, so this only opens PDF files correctly.
                    intent.SetDataAndType(path, "application/pdf");
                    Android.Content.Intent chooserIntent = Android.Content.Intent.CreateChooser(intent, JargonManager.PDF_OPENPDF);
                    chooserIntent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    GFApp.CurrentActivity.StartActivity(chooserIntent);
                }
                catch(Exception ex)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
                }
            });
        }

        private int GetImageCompressionQualityAsInteger() => (int)(ImageCompressionQuality * 100.0f);

    }
}
