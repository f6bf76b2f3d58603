/*
 * A button field that opens a signature dialog when the field is enabled. Electronic-signature
 * field types go through the value's TapESignField, with a callback that opens the V2 dialog. A
 * stored value that does not begin with "{" opens the editable SignatureDialogFragment, preloaded
 * with that value, the field's background clipping, and sizes scaled to the page and screen. Every
 * other case opens the V2 dialog. The button caption comes from the two JargonManager signature
 * strings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Activities;
using MiroLor.UI.Fragments;
using Newtonsoft.Json;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.FieldView
{
	public class SignatureField : BaseTextFieldWithButton
	{
		public SignatureField (DataLayoutPosition position) : base (position)
		{
		}

        /// <summary>
        /// Passes only the field name, and any exception while building or showing the dialog is
        /// logged and swallowed.
        /// </summary>
        void LaunchSignatureV2Dialog()
        {
            try
            {
                Bundle intentData = new Bundle();
                intentData.PutString("FIELD_NAME", @field.Name);
                var fragment = SignatureV2DialogFragment.NewInstance(intentData);
                // The view's context must be an Activity, since its FragmentManager hosts the
                // dialog.
                fragment.Show(((Activity)_view.Context).FragmentManager, "SignatureV2DialogFragment");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        protected override async void button_Click (object sender, EventArgs e)
		{
            // Any state other than Enabled ignores the tap.
            if (value.FieldState != FieldStates.Enabled)
            {
                return;
            }

            if (value.Field.Type == FieldType.eSignature || value.Field.Type == FieldType.eSignatureInitials)
            {
                await value.TapESignField(() =>
                {
                    LaunchSignatureV2Dialog();
                });
            }
            else if (!string.IsNullOrEmpty(value.Value) && value.Value.IndexOf("{") != 0)
            {
                //this is the edit existing signature case
                Bundle intentData = new Bundle();

                _ = GFApp.ServiceManager;
                var fileManager = (Client.Core.Helpers.Services.Get<FileManager>()) as AndroidFileManager;



                // The clipping path may be empty. In that case no background image is passed and
                // the image size extras are skipped.
                var filepath = await fileManager.getSignatureClipping(value.ParentForm, @field);
                string backgroundimagepath = null;
                if (!string.IsNullOrEmpty(filepath))
                {
                    backgroundimagepath = await fileManager.GetFullFilePath(filepath, GfDirectory.Files);
                }

                // The page is matched by the crop's page number, and when none is found both scale
                // factors fall back to 1.
                var page = (PageViewModel)value.ParentForm.Template.Pages.FirstOrDefault(x => x.Number == @field.BackgroundCropDimensions.PageNumber);



                float scaleRatio = page?.ScaleRatio ?? 1;
                intentData.PutInt(ImageActivity.SUBID_EXTRA, Id);
                intentData.PutInt(SignatureDialogFragment.IdExtra, _view.Id);
                intentData.PutBoolean(SignatureDialogFragment.EDITABLE_EXTRA, true);
                intentData.PutBoolean(SignatureDialogFragment.SHOWHELPLINE_EXTRA, false); // The helpline spoils the transparency of the signature
                intentData.PutDouble(SignatureDialogFragment.SCALE_EXTRA, 0.21);
                intentData.PutString("strokeStyle", "#000000");
                intentData.PutBoolean("drawExact", true);
                intentData.PutString(SignatureDialogFragment.FIELD_NAME, value.Field.Name);
                intentData.PutString(SignatureDialogFragment.BACKGROUNDSOURCE_EXTRA, backgroundimagepath);
                // Field size scaled to the page: for example, a crop 200 wide with a ScaleRatio of
                // 1.5 gives a FIELDW of 300.
                intentData.PutInt(SignatureDialogFragment.FIELDW_EXTRA, (int)(@field.BackgroundCropDimensions.W * scaleRatio));
                intentData.PutInt(SignatureDialogFragment.FIELDH_EXTRA, (int)(@field.BackgroundCropDimensions.H * scaleRatio));

                var displayMetrics = new DisplayMetrics();
                ((Activity)_view.Context).WindowManager.DefaultDisplay.GetMetrics(displayMetrics);

                // Screen width divided by the page's scaled width: for example, a 1080-pixel
                // screen and a page 720 wide give 1.5.
                float scaleMultiplier = page != null ? displayMetrics.WidthPixels / (float)page.ScaledWidth : 1;

                if (!string.IsNullOrWhiteSpace(value.Value))
                {
                    intentData.PutString(SignatureDialogFragment.POINTS_RESULTS_EXTRA, value.Value);
                }

                intentData.PutBoolean(SignatureDialogFragment.ROTATE_EXTRA, false);
                intentData.PutBoolean(SignatureDialogFragment.ENABLEPHOTO_EXTRA, false);
                // The dialog size adds the screen factor. With the numbers above, 200 × 1.5 × 1.5
                // = 450, and the casts drop any fraction.
                intentData.PutInt(SignatureDialogFragment.WIDTH_EXTRA, (int)(@field.BackgroundCropDimensions.W * scaleRatio * scaleMultiplier));
                intentData.PutInt(SignatureDialogFragment.HEIGHT_EXTRA, (int)(@field.BackgroundCropDimensions.H * scaleRatio * scaleMultiplier));

                // Image dimensions are read only when a background path was resolved, with Item1
                // sent as the width and Item2 as the height.
                if (backgroundimagepath!=null)
                {
                    var imagedim = await (Client.Core.Helpers.Services.Get<FileManager>() as AndroidFileManager).GetImageDimensions(backgroundimagepath);

                    intentData.PutInt(SignatureDialogFragment.ImageWidth, imagedim.Item1);
                    intentData.PutInt(SignatureDialogFragment.ImageHeight, imagedim.Item2);
                }
                var fragment = SignatureDialogFragment.NewInstance(intentData);
                fragment.Show(((Activity)_view.Context).FragmentManager, "SignatureDialogFragment");
            }
            else
            {
                LaunchSignatureV2Dialog();
            }
		}

        /// <summary>
        /// Resolves the field's signature clipping to a full path under GfDirectory.Files.
        /// </summary>
        async Task<string> getBackgroundFilePath()
        {
            var x = GFApp.ServiceManager;
            var fm = (Client.Core.Helpers.Services.Get<FileManager>()) as AndroidFileManager;
            var filepath = await fm.getSignatureClipping(value.ParentForm, @field);
            return await fm.GetFullFilePath(filepath, GfDirectory.Files);

        }

        public override async void HandleActivityResult (int requestCode, Result resultCode, Intent data)
		{
			try
			{
                if (data != null)
                {
                }
			}
			catch (Exception ex)
			{
				Logger.LogException (ex);
			}
		}

        protected override string GetButtonTextWithValue()
        {
            return JargonManager.SIGNATURE_BUTTONHASVALUE;
        }

        protected override string GetButtonTextWithNoValue()
        {
            return JargonManager.SIGNATURE_BUTTONNOVALUE;
        }
    }
}
