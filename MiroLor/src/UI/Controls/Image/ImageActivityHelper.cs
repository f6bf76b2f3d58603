/*
 * Starts the image activity for a form field, then turns a camera shot or gallery pick into a
 * saved attachment that is handed back to the caller. StartImageActivity sends the field size and
 * the options, as JSON, in intent extras. CreateImageDialog lists the camera and gallery apps as
 * Items, which ImagePickerArrayAdapter shows. HandleImageSelection finds a local path, either from
 * the static ImageFile or through GetImagePathFromPicker, accepts it only if the extension maps to
 * an image MIME type, and saves it through FileManager on a worker thread. ReturnFileToActivity
 * then finishes the activity on the UI thread. ImageFile must hold the camera's output file before
 * a capture result that has no data URI arrives.
 */
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using FieldTypeCode = MiroLor.UI.Activities.FieldTypeCode;
using ImageActivity = MiroLor.UI.Activities.ImageActivity;
using File = Client.Core.DataAccessLayer.File;
using Client.Core.Helpers;
using Environment = Android.OS.Environment;
using MimeTypeMap = Android.Webkit.MimeTypeMap;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;
using Client.Core.BusinessLayer;
using Android.Net;
using Newtonsoft.Json;
using Android.Support.V4.Content;
using Android.Support.V4.Content.PM;
using Android.Media;
using System.Threading.Tasks;
using Client.Core.ViewModels.Helpers;
using System.Globalization;
using Plugin.FilePicker;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.Image
{
    /// <summary>
    /// Missing options get defaults: no date stamp, font size 14, helvetica, and black text.
    /// </summary>
    public class ImageMetadataOptions
    {
        /// <summary>
        /// ImageQuality, RetainImageAsAttachment and FormId are stored exactly as given, null
        /// included; only the font and colour settings get defaults.
        /// </summary>
        public ImageMetadataOptions(
            bool includeDateStamp = false,
            int? fontSize = null,
            string fontName = null,
            string hexColorString = null,
            string retainImageAsAttachment = null,
            string formId = null,
            string imageQuality = null)
        {
            IncludeDateStamp = includeDateStamp;
            ImageQuality = imageQuality;
            RetainImageAsAttachment = retainImageAsAttachment;
            // Only null is replaced, so an explicit 0 or negative size is kept as it is.
            FontSize = fontSize ?? 14;
            FontName = !string.IsNullOrWhiteSpace(fontName) ? fontName : "helvetica";
            HexColorString = !string.IsNullOrWhiteSpace(hexColorString) ? hexColorString : "#000000";
            FormId = formId;
        }
        
        public bool IncludeDateStamp { get; set; }
        public string ImageQuality { get; set; }
        public string RetainImageAsAttachment { get; set; }
        public string FormId { get; set; }
        public int FontSize { get; set; }
        public string FontName { get; set; }
        public string HexColorString { get; set; }
    }
    /// <summary>
    /// The only state is the static ImageFile, so one instance can start the activity and a
    /// different instance can handle its result.
    /// </summary>
    public class ImageActivityHelper 
    {
        /// <summary>
        /// The intent extra key under which these options travel as JSON to the image activity.
        /// </summary>
        public static string IMAGE_METADATA_OPTIONS = "ImageMetadataOptions";
        /// <summary>
        /// The camera output file is shared through this static, because a camera result carries no
        /// data URI and the path is read back from here.
        /// </summary>
        public static Java.IO.File ImageFile;

        /// <summary>
        /// fieldTempId becomes the request code, which Android hands back with the result. The MIME
        /// type sent is always image/jpeg, and the field type travels as its int value.
        /// </summary>
        public void StartImageActivity(Activity currentActivity, FieldTypeCode fieldType, float fieldHight, float fieldWidth, int fieldTempId, int subId, string fieldName, ImageMetadataOptions imageMetaDataOptions = null)
        {
            if(imageMetaDataOptions == null)
            {
                imageMetaDataOptions = new ImageMetadataOptions();
            }
            
            var imageIntent = new ActivityRouter(currentActivity, MiroLor.Activities.Image);

            imageIntent.Intent.PutExtra(ImageActivity.TYPE_EXTRA, "image/jpeg");
            imageIntent.Intent.PutExtra(ImageActivity.FIELD_TYPE_CODE_EXTRA, Convert.ToInt32(fieldType));
            imageIntent.Intent.PutExtra(ImageActivity.HEIGHT_EXTRA, fieldHight);
            imageIntent.Intent.PutExtra(ImageActivity.WIDTH_EXTRA, fieldWidth);
            imageIntent.Intent.PutExtra(ImageActivity.SUBID_EXTRA, subId);
            imageIntent.Intent.PutExtra(ImageActivity.FIELD_NAME, fieldName);
            // The options have already been through the constructor here, so the default font,
            // size and colour are written into the JSON.
            imageIntent.Intent.PutExtra(IMAGE_METADATA_OPTIONS, JsonConvert.SerializeObject(imageMetaDataOptions));

            imageIntent.StartForResult(fieldTempId);
        }
        
        /// <summary>
        /// Returns nothing that can be awaited, so the caller learns the outcome only from the
        /// result and extras set on imageActivity before Finish.
        /// </summary>
        public async void HandleImageSelection(
            Activity imageActivity,
            int requestCode,
            Result resultCode,
            Intent data,
            float fieldHeight,
            float fieldWidth,
            string fieldName,
            ImageMetadataOptions imageMetadataOptions)
        {
            var path = string.Empty;

            try
            {
                // A cancelled or failed pick passes its result code straight back to the caller.
                if (resultCode != Result.Ok)
                {
                    imageActivity.SetResult(resultCode, imageActivity.Intent);
                    imageActivity.Finish();
                    return;
                }
                // This overlay is hidden again in the invalid-file branch, in the catch block, and
                // after the worker has saved the file.
                Services.Get<DeviceManager>().ShowOverlayWaitingIndicator();

                // A missing data URI means the camera wrote to ImageFile; the media scan broadcast
                // makes the new photo known to the gallery.
                if (data?.Data == null)
                {
                    var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    var contentUri = Uri.FromFile(ImageFile);
                    mediaScanIntent.SetData(contentUri);
                    imageActivity.SendBroadcast(mediaScanIntent);
                    
                    // In the camera case the path is the local file path of ImageFile, and the
                    // last argument passed to FileManager below is true.
                    path = Uri.FromFile(ImageFile).Path;
                }
                else
                {
                    var imagePathFromPicker = await GetImagePathFromPicker(imageActivity, data);
                    path = imagePathFromPicker;
                }

                // Path.GetExtension keeps the dot, so ".JPG" becomes "jpg" before the lookup.
                // MimeTypeMap returns null for an unknown extension, and the check below rejects
                // that.
                var extension = Path.GetExtension(path);
                var mimeType = !string.IsNullOrWhiteSpace(extension) ? MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLower().Replace(".", "")) : null;

                // Only files whose extension maps to an image MIME type are accepted; anything
                // else ends as Canceled.
                if (mimeType == null || !mimeType.StartsWith("image/") || path == "")
                {
                    //Unable to save image
                    Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
                    imageActivity.SetResult(Result.Canceled, imageActivity.Intent);
                    imageActivity.Finish();
                    return;
                }
            
                // A null RetainImageAsAttachment reaches FileManager as an empty string.
                var retainImageQuality = imageMetadataOptions.RetainImageAsAttachment != null ? imageMetadataOptions.RetainImageAsAttachment : "";

                // The date text is read from EXIF only when a stamp is wanted. If that date does
                // not parse, the exception goes to the catch below, which finishes the activity as
                // Canceled with the Back action.
                var dateStampOptions = new DateStampOptions()
                {
                    DateStamp = imageMetadataOptions.IncludeDateStamp,
                    Text = imageMetadataOptions.IncludeDateStamp ? GetDateString(path) : "",
                    FontName = imageMetadataOptions.FontName,
                    FontSize = imageMetadataOptions.FontSize,
                    ForegroundColor = imageMetadataOptions.HexColorString
                }; 

                // Saving runs on a worker thread; the result is posted back on the UI thread by
                // ReturnFileToActivity.
                Threads.InvokeToWorkerThread(async () =>
                {
                    // Field width and height are truncated to int. The final flag is true when the
                    // result carried no data URI, which is the camera path.
                    var file = await Services.Get<FileManager>().HandleImageSelection(new FileFromPicker(path), imageMetadataOptions.FormId, fieldName, imageMetadataOptions.ImageQuality, retainImageQuality, (int)fieldWidth, (int)fieldHeight, dateStampOptions, data?.Data == null);
                    Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
                    // resultCode is always Ok here, because every other code returned earlier.
                    ReturnFileToActivity(imageActivity, file, resultCode);
                });
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
                Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
                // The catch reports Back, the same action that ReturnFileToActivity uses when no
                // file was saved.
                resultCode =  Result.Canceled;
                imageActivity.Intent.PutExtra(typeof(ImageActivity.ActionResult).FullName, 
                    (int)ImageActivity.ActionResult.Back);
                imageActivity.SetResult(resultCode, imageActivity.Intent);
                imageActivity.Finish();
            }
        }

        /// <summary>
        /// Called from the worker thread, so the extras, SetResult and Finish are all posted to the
        /// UI thread.
        /// </summary>
        private void ReturnFileToActivity(Activity imageActivity, File file, Result resultCode)
        {
            Threads.InvokeToUIThread(() =>
            {
                // A saved file goes back as Selected; with no saved file the activity still
                // finishes with the original result code and the Back action.
                if (file != null)
                {
                    // The extras go onto the activity's own incoming Intent, which is then
                    // returned as the result data.
                    imageActivity.Intent.PutExtra("attachmentId", file?.AttachmentId);
                    imageActivity.Intent.PutExtra("fileId", file?.Id);
                    // The type code is always Image here, whatever field type the activity was
                    // started with.
                    imageActivity.Intent.PutExtra("FieldTypeCode", Convert.ToInt32(FieldTypeCode.Image));
                }

                imageActivity.Intent.PutExtra(typeof(ImageActivity.ActionResult).FullName,
                    (int) (file != null ? ImageActivity.ActionResult.Selected : ImageActivity.ActionResult.Back));
                imageActivity.SetResult(resultCode, imageActivity.Intent);
                imageActivity.Finish();
            });
        }

        /// <summary>
        /// ExifInterface reads the tag straight from the file at path, so this needs a local file
        /// path; both branches of HandleImageSelection supply one.
        /// </summary>
        private static string GetDateString(string path)
        {
            var textString = string.Empty;
            var exif = new ExifInterface(path);
            var dateTimeString = exif.GetAttribute(ExifInterface.TagDatetime);

            if (string.IsNullOrWhiteSpace(dateTimeString))
            {
                textString = "No Date";
            }
            else
            {
                var pattern = "yyyy:MM:dd HH:mm:ss";
                textString = dateTimeString;
                // EXIF stores dates as "yyyy:MM:dd HH:mm:ss"; the parsed value is shown in the
                // long full date/time pattern. A date that does not match throws.
                textString = DateTime.ParseExact(dateTimeString, pattern, CultureInfo.InvariantCulture)
                    .ToString("F", DateTimeValueExtension.GetDateFormatter());
            }
           
            return textString;
        }

        /// <summary>
        /// A click on a list row calls OnOkClick with the row index. The chosen app's package,
        /// class and action can be read back through the adapter's GetItemByPosition.
        /// </summary>
        public AlertDialog CreateImageDialog(Activity currentActivity, EventHandler<DialogClickEventArgs> OnOkClick, EventHandler<DialogClickEventArgs> OnCancelClick, EventHandler<DialogClickEventArgs> OnClearClick)
        {
            var cameraIntent = new Intent(MediaStore.ActionImageCapture);
            
            var pickIntent2 = new Intent();
            pickIntent2.SetType("image/*");
            pickIntent2.SetAction(Intent.ActionGetContent);
            
            var packageManager = currentActivity.PackageManager;

            // Flag 0 applies no filtering. If no app matches either intent, the array is empty and
            // the dialog shows only its Cancel and Clear buttons.
            var listOfApps = packageManager.QueryIntentActivities(cameraIntent, 0);
            var listOfApps3 = packageManager.QueryIntentActivities(pickIntent2, 0);

            // The camera apps are listed before the gallery pickers, and each item keeps its
            // action so the click handler can launch the right intent.
            var array = new Item[listOfApps3.Count + listOfApps.Count];
            // i carries over from the camera loop into the gallery loop. With 2 camera apps and 3
            // pickers, the pickers take slots 2 to 4.
            var i = 0;

            foreach (var resolveInfo in listOfApps)
            {
                var text = resolveInfo.LoadLabel(packageManager);
                var icon = resolveInfo.LoadIcon(packageManager);
                // context holds the package name string, not an Android Context.
                var context = resolveInfo.ActivityInfo.PackageName;
                var packageClassName = resolveInfo.ActivityInfo.Name;

                array[i] = new Item(text, icon, context, packageClassName, MediaStore.ActionImageCapture);
                i++;
            }

            foreach (var resolveInfo in listOfApps3)
            {
                var text = resolveInfo.LoadLabel(packageManager);
                var icon = resolveInfo.LoadIcon(packageManager);
                var context = resolveInfo.ActivityInfo.PackageName;
                var packageClassName = resolveInfo.ActivityInfo.Name;

                array[i] = new Item(text, icon, context, packageClassName, Intent.ActionGetContent);
                i++;
            }

            // The adapter keeps the same array, so each row position matches the order built
            // above.
            var testtAdapter = new ImagePickerArrayAdapter<Item>(currentActivity, Android.Resource.Layout.SelectDialogItem,
                Android.Resource.Id.Text1, array);

            return new AlertDialog.Builder(currentActivity)
                       .SetTitle(JargonManager.IMAGE_SELECTSOURCE)
                       .SetNegativeButton(JargonManager.BUTTON_CANCEL, OnCancelClick)
                       .SetNeutralButton(JargonManager.BUTTON_CLEAR, OnClearClick)
                       .SetAdapter(testtAdapter, OnOkClick)
                       .Create();
        }

        /// <summary>
        /// Any exception is logged and becomes an empty string. HandleImageSelection then finds no
        /// extension in that path and ends with Canceled.
        /// </summary>
        public async Task<string> GetImagePathFromPicker(Context context, Intent data)
        {
            try
            {
                // A direct file path is preferred; otherwise the content is copied into app
                // storage under a new name that keeps the original extension.
                var path = IOUtil.GetPath(context, data.Data);
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }

                // The whole content is read into memory before it is saved, so a picked image is
                // held in full as a byte array.
                var stream = context.ContentResolver.OpenInputStream(data.Data);
                using var ms = new MemoryStream();
                
                stream.CopyTo(ms);
                var bytes = ms.ToArray();

                // Empty content is treated as a failed pick.
                if (bytes.Length == 0) return "";

                // If the provider gives no display name, the extension is empty and the new file
                // name is a bare GUID.
                var extension = Path.GetExtension(GetFileName(context, data.Data));
                
                // Two different GUIDs are made: one is the first argument and one is the new file
                // name. The id that comes back is then resolved to a full path in the Database
                // directory.
                var embeddedImgId = await Services.Get<FileManager>().SaveFileFromPicker(Guid.NewGuid().ToString(), new FileFromPicker($"{Guid.NewGuid()}{extension}", bytes));
                
                path = await Services.Get<FileManager>().GetFullFilePath(embeddedImgId, GfDirectory.Database);
                                
                if (string.IsNullOrEmpty(path)) return "";
                return path;
            }
            catch (Exception ex)
            {
                Logger.LogException("Unable to get embedded image path", ex);
            }

            return "";
        }
        
        /// <summary>
        /// Only the display name column is asked for, so column 0 is that name. A null cursor also
        /// gives an empty string.
        /// </summary>
        private static string GetFileName(Context context, Uri uri)
        {
            string[] projection = {IOpenableColumns.DisplayName};
            var cr = context.ContentResolver;
            var name = "";
            var metaCursor = cr.Query(uri, projection, null, null, null);
            
            if (metaCursor != null)
            {
                try
                {
                    // The display name is empty when the provider returns no row.
                    if (metaCursor.MoveToFirst())
                    {
                        name = metaCursor.GetString(0);
                    }
                }
                finally
                {
                    // Closing in finally releases the cursor even if reading the row throws.
                    metaCursor.Close();
                }
            }

            return name;
        }
    }
    /**
     * Custom adapter for alert dialog with image and text aligned left.
      **/
    public class ImagePickerArrayAdapter<T> : ArrayAdapter
    {
        /// <summary>
        /// The array is kept so that GetView and GetItemByPosition can reach the Item objects
        /// directly.
        /// </summary>
        private Item[] items;
        Context context;

        /// <summary>
        /// There is no bounds check, so position must lie within the array given to the
        /// constructor.
        /// </summary>
        public Item GetItemByPosition(int position)
        {
            return items[position];
        }
        
        public ImagePickerArrayAdapter(Context context, int resource, int textViewResourceId, Item[] items) : base(context, resource, textViewResourceId, items)
        {
            this.items = items;
            this.context = context;
        }

        /// <summary>
        /// Each call inflates a fresh row from the platform select-dialog layout and fills in its
        /// text and icon from the Item at position.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = LayoutInflater.From(this.Context).Inflate(Android.Resource.Layout.SelectDialogItem, parent, false);
            var textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);
            textView.Text = this.items[position].text;

            // 32 dp converted to pixels and rounded; at density 2 this gives 64 px.
            var resultIcon = (int)(32 * context.Resources.DisplayMetrics.Density + 0.5f);
            
            //resizing app icon
            this.items[position].icon.SetBounds(0, 0, resultIcon, resultIcon);
            //setting app icon
            textView.SetCompoundDrawables(this.items[position].icon, null, null, null);
            //add padding between icon and the text

            var resultPadding = (int)(5 * context.Resources.DisplayMetrics.Density + 0.5f);
            
            // The padding is 5 dp in pixels, rounded, so at density 2 it is 10 px.
            textView.CompoundDrawablePadding = resultPadding;

            return view;
        }
    }
    /// <summary>
    /// One launchable app in the source dialog: its label, its icon, its package name in context,
    /// its activity class name, and the intent action that found it.
    /// </summary>
    public class Item
    {
        public string text;
        public Android.Graphics.Drawables.Drawable icon;
        public string context;
        public string packageClassName;
        public string action;

        public Item(string text, Android.Graphics.Drawables.Drawable icon, string context, string packageClassName, string action)
        {
            this.text = text;
            this.icon = icon;
            this.context = context;
            this.packageClassName = packageClassName;
            this.action = action;
        }

        /// <summary>
        /// Returns the label, so any default ArrayAdapter text binding shows the app name.
        /// </summary>
        public override string ToString()
        {
            return this.text;
        }
    }
}
