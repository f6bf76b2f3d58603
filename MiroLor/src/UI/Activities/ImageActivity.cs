using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Controls.Image;
using Newtonsoft.Json;

namespace MiroLor.UI.Activities
{
    /// <summary>
    /// Gets a picture for an image or sketch field: it offers the device's cameras and picture
    /// pickers (ImageActivityHelper's dialog), and hands the chosen picture to
    /// ImageActivityHelper.HandleImageSelection, which saves it and returns its attachment to
    /// the caller. Clear returns ActionResult.Clear; cancelling returns ActionResult.Back.
    /// </summary>
    [Activity(Theme = "@style/DrabeRiaTheme.Dialog")]
    public class ImageActivity : Activity
    {
        public const string TYPE_EXTRA = "TYPE_EXTRA";
        public const string FIELD_TYPE_CODE_EXTRA = "FIELD_TYPE_CODE_EXTRA";
        public const string HEIGHT_EXTRA = "HEIGHT_EXTRA";
        public const string WIDTH_EXTRA = "WIDTH_EXTRA";
        public const string SUBID_EXTRA = "SUBID_EXTRA";
        public const string FIELD_NAME = "FIELD_NAME";

        public enum ActionResult
        {
            Selected,
            Clear,
            Back
        }

        private const int PickImageRequest = 1;

        private readonly ImageActivityHelper helper = new ImageActivityHelper();
        private ImageMetadataOptions metadataOptions;
        private float fieldHeight;
        private float fieldWidth;
        private string fieldName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Both sizes are 0 when the caller sends no extra.
            fieldHeight = Intent.GetFloatExtra(HEIGHT_EXTRA, 0);
            fieldWidth = Intent.GetFloatExtra(WIDTH_EXTRA, 0);
            fieldName = Intent.GetStringExtra(FIELD_NAME);
            var options = Intent.GetStringExtra(ImageActivityHelper.IMAGE_METADATA_OPTIONS);
            // With no options extra, default ImageMetadataOptions are used.
            metadataOptions = options != null ? JsonConvert.DeserializeObject<ImageMetadataOptions>(options) : new ImageMetadataOptions();

            // The dialog is only built on the first creation. A recreated activity does not show
            // it again, and a picker already started still reports to OnActivityResult.
            if (savedInstanceState == null)
            {
                var dialog = helper.CreateImageDialog(this, OnSourceChosen, OnCancelClick, OnClearClick);
                // The dialog can't be dismissed from outside, so it only closes through a source,
                // Cancel or Clear.
                dialog.SetCancelable(false);
                dialog.Show();
            }
        }

        private void OnSourceChosen(object sender, DialogClickEventArgs e)
        {
            try
            {
                var adapter = (ImagePickerArrayAdapter<Item>)((AlertDialog)sender).ListView.Adapter;
                var item = adapter.GetItemByPosition(e.Which);
                var intent = new Intent(item.action);
                intent.SetComponent(new ComponentName(item.context, item.packageClassName));
                if (item.action == MediaStore.ActionImageCapture)
                {
                    // The camera writes to a file of the app's own; its result carries no data.
                    ImageActivityHelper.ImageFile = new Java.IO.File(CacheDir, Guid.NewGuid() + ".jpg");
                    intent.PutExtra(MediaStore.ExtraOutput, AndroidFileProvider.GetFileUri(ImageActivityHelper.ImageFile.AbsolutePath));
                    // Without this grant the camera app could not write to the app's file URI.
                    intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
                }
                else
                {
                    // With no TYPE_EXTRA, the picker is offered any image type.
                    intent.SetType(Intent.GetStringExtra(TYPE_EXTRA) ?? "image/*");
                }
                StartActivityForResult(intent, PickImageRequest);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                // Any failure in starting the picker ends the activity as if the user had
                // cancelled.
                Finish(Result.Canceled, ActionResult.Back);
            }
        }

        private void OnCancelClick(object sender, DialogClickEventArgs e)
        {
            Finish(Result.Canceled, ActionResult.Back);
        }

        private void OnClearClick(object sender, DialogClickEventArgs e)
        {
            Finish(Result.Ok, ActionResult.Clear);
        }

        private void Finish(Result result, ActionResult actionResult)
        {
            // The result goes on the intent that started this activity, so the caller gets back
            // the extras it sent (SUBID_EXTRA among them) together with the ActionResult. The
            // ActionResult is stored as an int under its type's full name.
            Intent.PutExtra(typeof(ActionResult).FullName, (int)actionResult);
            SetResult(result, Intent);
            Finish();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only the request started here is passed on; other request codes are ignored.
            if (requestCode == PickImageRequest)
            {
                helper.HandleImageSelection(this, requestCode, resultCode, data, fieldHeight, fieldWidth, fieldName, metadataOptions);
            }
        }
    }
}
