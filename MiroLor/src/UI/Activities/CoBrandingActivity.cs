/*
 * Shows a stored branding image in portrait. It reads the image bytes through the file manager,
 * decodes them into a bitmap and places it in the layout's image view. Any failure, such as a
 * missing file or bytes that do not decode, is logged and the activity finishes itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Activities
{
	[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		Theme = "@style/DrabeRiaMaterialWithGradient",
		WindowSoftInputMode = SoftInput.AdjustPan)]
	public class CoBrandingActivity: AppCompatActivity
	{
		protected async override void OnCreate(Bundle savedInstanceState)
		{
			try
			{
				base.OnCreate(savedInstanceState);
				GFApp.CurrentActivity = this;

				SetContentView(Resource.Layout.PassThroughActivity);
				RequestedOrientation = ScreenOrientation.Portrait;

				var imageFilePath = Services.Get<FileManager>().BrandingImageFilePath;
				// OnCreate is async, so the layout is shown first and the image appears once the
				// bytes arrive.
				var bytes = await Services.Get<FileManager>().GetFileBytes(imageFilePath, GfDirectory.Files);

				var bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
				var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, bitmap.Width, bitmap.Height, false);

				FindViewById<ImageView>(Resource.Id.coBrand_Image).SetImageBitmap(resizedBitmap);
			}
			catch(Exception ex)
			{
				Logger.LogException(ex);
				Finish();
			}
		}
	}
}
