/*
 * Lets the user take or choose a photo and turns it into an image for a form field on Android.
 * ShowImagePicker shows an action sheet and calls CapturePhotoAsync or PickPhotoAsync. It then
 * hands the file to a callback, with a flag saying whether it came from the camera. Camera shots
 * are geotagged when their EXIF has no GPS, and are copied into the device gallery.
 * OnSelectImageFieldFile later processes the chosen file on a worker thread and adds the EXIF date
 * when the field asks for it.
 */
using System.Globalization;

using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Client.Core.ViewModels.Helpers;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;

using Microsoft.Maui.Media;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Common;

public static class ImagePickerHelper
{
    /// <summary>
    /// Takes a photo with the devices camera
    /// </summary>
    public static async Task<FileFromPicker?> CapturePhotoAsync()
    {
        // Only PermissionException is caught; any other failure from the picker or the gallery
        // copy propagates to the caller.
        try
        {
            var photoFile = await MediaPicker.CapturePhotoAsync();
            if (photoFile != null)
            {
					#pragma warning disable CA1861
					
                //3. Try to get the GPS info from the image.
                if (Services.Get<FileManager>().GetFileExtension(photoFile.FullPath) == FileExtension.Jpeg)
                {
                    try
                    {
                        var exif = new Android.Media.ExifInterface(photoFile.FullPath);
                        var latitudeFromExif = exif.GetAttribute(Android.Media.ExifInterface.TagGpsLatitude);
                        var longitudeFromExif = exif.GetAttribute(Android.Media.ExifInterface.TagGpsLongitude);

                        // Location is written only when either GPS tag is missing or blank. The
                        // permission is only checked here, so without an earlier grant the photo
                        // stays untagged.
                        if (String.IsNullOrWhiteSpace(latitudeFromExif) || String.IsNullOrWhiteSpace(longitudeFromExif))
                        {
                            // No GPS Because Android cannot access the camera location.
                            // Just add our current phone location.
                            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
                            {
                                var location = await Services.Get<LocationManager>().GetCurrentLocation();
                                if (location != null)
                                {
                                    if (location.Latitude != null && location.Longitude != null)
                                    {
                                        // EXIF keeps each coordinate as a value plus a separate
                                        // reference tag, so both are written for latitude and
                                        // longitude.
                                        exif.SetAttribute(Android.Media.ExifInterface.TagGpsLatitude, GPS.ConvertToGPSCoordinates(location.Latitude.Value));
                                        exif.SetAttribute(Android.Media.ExifInterface.TagGpsLatitudeRef, GPS.GetLatitudeRef(location.Latitude.Value));
                                        exif.SetAttribute(Android.Media.ExifInterface.TagGpsLongitude, GPS.ConvertToGPSCoordinates(location.Longitude.Value));
                                        exif.SetAttribute(Android.Media.ExifInterface.TagGpsLongitudeRef, GPS.GetLongitudeRef(location.Longitude.Value));
                                        exif.SaveAttributes();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Geotagging is best effort: errors are logged, and the photo is still
                        // copied and returned.
                        Logger.LogException("Error adding location to image", e);
                    }
                }

                using Stream stream = await photoFile.OpenReadAsync();
                //4. Create a folder in the device gallery and save a copy of the
                //Captured photos there
                SaveToGallery(stream);
					 
					 #pragma warning restore CA1861

                // Returns the capture's own path; the gallery copy is separate and is not
                // referenced again.
                return new FileFromPicker(photoFile.FullPath);
            }
        }
        catch (PermissionException pEx)
        {
            // The permission error is shown with the exception's message and an empty title, and
            // the method returns null.
            EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(string.Empty, pEx.Message);
        }

        return null;
    }

    public static async Task<FileFromPicker?> PickPhotoAsync()
    {
        try
        {
            // Library picks are returned as they are, with no geotagging and no gallery copy.
            var photoFile = await MediaPicker.PickPhotoAsync();
            if (photoFile != null)
            {
                return new FileFromPicker(photoFile.FullPath);
            }
        }
        catch (PermissionException pEx)
        {
            EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(string.Empty, pEx.Message);
        }

        return null;
    }

    /// <summary>
    /// Reads the EXIF capture date and formats it for display; the work is synchronous and the Task
    /// is already completed.
    /// </summary>
    public static Task<String> GetImageDate(FileFromPicker fileFromPicker){
		#pragma warning disable CA1861
		var exif = new Android.Media.ExifInterface(fileFromPicker.Path);

      var imageDateAsString = exif.GetAttribute(Android.Media.ExifInterface.TagDatetime);

      string date;

      // A file with no EXIF date gets the fixed text No Date instead of throwing.
      if (string.IsNullOrWhiteSpace(imageDateAsString))
      {
         date = "No Date";
      }
      else
      {
         // EXIF dates have the shape yyyy:MM:dd HH:mm:ss; any other shape makes ParseExact throw
         // FormatException, which is not caught here. F is the full long date and time pattern.
         date = DateTime.ParseExact(imageDateAsString, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture)
                        .ToString("F", DateTimeValueExtension.GetDateFormatter());
      }
		
		#pragma warning restore CA1861
		
		return Task.FromResult(date);
	}

	/// <summary>
	/// Copies the stream into the public Pictures folder, in a subfolder named after the app, using
	/// a MediaStore path chosen by Android version.
	/// </summary>
	static void SaveToGallery(Stream stream)
	{
		var context = Android.App.Application.Context;

      // The s format gives yyyy-MM-ddTHH:mm:ss, and stripping dashes and colons leaves
      // yyyyMMddTHHmmss, so names are unique only per second.
      var filename = AppInfo.Current.Name + DateTime.Now.ToString("s")
                                                        .Replace("-", "")
                                                        .Replace(":", "") + ".jpg";

      var contentValues = new Android.Content.ContentValues();

		// DateAdded holds whole seconds since the Unix epoch, from TimeSeconds.
		contentValues.Put(Android.Provider.MediaStore.Images.Media.InterfaceConsts.DateAdded, TimeSeconds(DateTime.Now));
		contentValues.Put(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Title, filename);
		contentValues.Put(Android.Provider.MediaStore.Images.Media.InterfaceConsts.DisplayName, filename);
		contentValues.Put(Android.Provider.MediaStore.Images.Media.InterfaceConsts.MimeType, "image/jpeg");

		// From API 29 the item is inserted through MediaStore with a relative path; older versions
		// write the file directly and register it afterwards.
		if (OperatingSystem.IsAndroidVersionAtLeast(29))
		{
			SaveToGalleryApi29AndLater(stream, context, contentValues);
		}
		else
		{
			SaveToGalleryBeforeAPI29(stream, context, filename, contentValues);
		}
	}

	static void SaveToGalleryApi29AndLater(Stream stream, Android.Content.Context context, Android.Content.ContentValues values)
	{
		values.Put(Android.Provider.MediaStore.Images.Media.InterfaceConsts.RelativePath, System.IO.Path.Combine(Android.OS.Environment.DirectoryPictures, AppInfo.Name));
		// Marking the row pending hides it from other apps until the bytes are written and the
		// flag is cleared below.
		values.Put(Android.Provider.MediaStore.MediaColumns.IsPending, true);

		//Specify a pending URI using the values provided
		var uri = context.ContentResolver?.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, values);

		//Write to the file
		using var outputStream = context.ContentResolver?.OpenOutputStream(uri);
		stream.CopyTo(outputStream);
		outputStream.Close();

		values.Put(Android.Provider.MediaStore.MediaColumns.IsPending, false);
		context.ContentResolver.Update(uri, values, null, null);
	}

	/// <summary>
	/// Writes the JPEG into the public Pictures directory, records its path in MediaStore and asks
	/// the media scanner to index it.
	/// </summary>
	static void SaveToGalleryBeforeAPI29(Stream stream, Android.Content.Context context, string newFileName, Android.Content.ContentValues values)
	{
		var storePath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;

		var myDir = new Java.IO.File(storePath, AppInfo.Name);

		//Create a new subfolder for the app
		myDir.Mkdirs();

		var file = new Java.IO.File(myDir, newFileName);

		using var outputStream = System.IO.File.Create(file.AbsolutePath);
		stream.CopyTo(outputStream);
		outputStream.Close();

		// _data carries the absolute path, so the MediaStore row points at the file just written.
		values.Put("_data", file.AbsolutePath);
		context.ContentResolver?.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, values);

		//Send out an App broadcast message to let our Photos app know that a new image is available
		var mediaScannerIntent = new Android.Content.Intent(Android.Content.Intent.ActionMediaScannerScanFile);
		mediaScannerIntent.SetData(Android.Net.Uri.FromFile(file));
		context.SendBroadcast(mediaScannerIntent);
	}

	static long TimeSeconds(DateTime current)
	{
		// The cast truncates toward zero, so 90.7 seconds after the epoch gives 90.
		return (long)CalcTimeDifference(current).TotalSeconds;
	}

	static TimeSpan CalcTimeDifference(DateTime current)
	{
		// Converting to UTC first makes the result independent of the device time zone.
		return current.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}

	/// <summary>
	/// Returns true if MediaPicker is supported on this device
	/// </summary>
	public static bool IsCaptureSupported
	{
		get { return MediaPicker.IsCaptureSupported; }
	}

   /// <summary>
	/// Show capture image/select image action sheet,
	/// and executes code supplied in lambda expression.
	/// </summary>
	public static async Task ShowImagePicker(Action<FileFromPicker, bool> doneAction, bool showClearButton = false, Action? clearAction = null)
   {
      // The clear button is passed as the destructive button only when requested; null leaves it
      // out.
      var destructiveButton = (string?)null;

      if (showClearButton)
      {
         destructiveButton = JargonManager.BUTTON_CLEAR;
      }

		List<string> buttonChoices = new List<string>();
		// The camera choice is listed only when the device supports capture; the photo library is
		// always offered.
		if (ImagePickerHelper.IsCaptureSupported)
		{
			buttonChoices.Add(JargonManager.BUTTON_CAMERA);
		}

		buttonChoices.Add(JargonManager.BUTTON_PHOTOLIBRARY);

		// The sheet returns the chosen button's text, so the branches below compare it with the
		// same JargonManager labels.
		string result = await Application.Current.MainPage.DisplayActionSheet(null, JargonManager.BUTTON_CANCEL, destructiveButton, buttonChoices.ToArray());

		if (result == JargonManager.BUTTON_CLEAR)
      {
         if (clearAction != null)
            clearAction();

         return;
      }

      if (result == JargonManager.BUTTON_CANCEL){
			return;
		}

      // imageFromCamera stays false for the library path, which lets doneAction tell the two
      // sources apart.
      FileFromPicker? file = null;
      var imageFromCamera = false;

		#pragma warning disable CA1860
		
      if (result == JargonManager.BUTTON_CAMERA)
      {
         file = await ImagePickerHelper.CapturePhotoAsync();
         imageFromCamera = true;
      }else if (result == JargonManager.BUTTON_PHOTOLIBRARY){
         file = await ImagePickerHelper.PickPhotoAsync();
      }

		#pragma warning restore CA1860

      // A cancelled or failed pick leaves file null, and then doneAction is not called.
      if (file != null)
         doneAction?.Invoke(file, imageFromCamera);
   }

	/// <summary>
	/// Builds date stamp options from the field, passes the file and the field's settings to
	/// FileManager.HandleImageSelection, then hands the resulting file to OnSelectImage.
	/// </summary>
	public static void OnSelectImageFieldFile(FieldValueViewModel fieldValue, FileFromPicker sourceFile, Action<Client.Core.DataAccessLayer.File> OnSelectImage, bool imageFromCamera)
	{
		// Runs on a worker thread with a waiting overlay. The overlay is hidden even if anything
		// throws.
		Threads.InvokeToWorkerThread(async () =>
		{
			var deviceManager = Services.Get<DeviceManager>();
			deviceManager.ShowOverlayWaitingIndicator();
			try
			{

			// The EXIF date is read only when DateStamp is true, otherwise the text is empty; the
			// font size falls back to 14.
			var dateStampOptions = new DateStampOptions()
			{
				DateStamp = fieldValue.Field.DateStamp.GetValueOrDefault(),
				Text = fieldValue.Field.DateStamp.GetValueOrDefault() ? await ImagePickerHelper.GetImageDate(sourceFile) : "",
				FontName = fieldValue.Field.FontName,
				FontSize = fieldValue.Field.FontSize.GetValueOrDefault(14),
				ForegroundColor = fieldValue.Field.Color,
			};

			//Format and save the image to the device and build a Thumbnail for the UI.
			//Android calls the image stored in our app local storage the FullPath.
			var newImageFile = await Services.Get<FileManager>().HandleImageSelection(
				sourceFile,
				fieldValue.ParentForm.Id.ToString(),
				fieldValue.Field.Name,
				fieldValue.Field.ImageQuality,
				fieldValue.Field.RetainImageAsAttachment,
				fieldValue.Field.BackgroundCropDimensions.W.Value,
				fieldValue.Field.BackgroundCropDimensions.H.Value,
				dateStampOptions,
				imageFromCamera
			);

			OnSelectImage?.Invoke(newImageFile);
			}
			finally
			{
			#pragma warning disable CA1416 // Analyze device compatibility

			Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
			#pragma warning restore CA1416 // Analyze device compatibility
			}
		});
	}
}
