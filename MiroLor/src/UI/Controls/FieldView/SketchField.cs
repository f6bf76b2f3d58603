/*
 * A button field that opens SketchDialogFragment for an enabled field. It hands the dialog the
 * form and field identifiers, the crop size, the current sketch as JSON, the background clipping
 * path and the image metadata options. setBackgroundFilePath resolves the background, and the
 * caption comes from the two JargonManager sketch strings.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Activities;
using MiroLor.UI.Controls.Image;
using Newtonsoft.Json;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.FieldView
{
	public class SketchField:BaseTextFieldWithButton
	{
		public SketchField(DataLayoutPosition position):base(position)
		{

		}

		public override void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		protected override async void button_Click(object sender, EventArgs e)
		{
			// Taps on a field in any other state are ignored without feedback.
			if (value.FieldState == FieldStates.Enabled)
			{
				try
				{
                    //We do this because the image will be dumped as a temp file - and the attachments after no longer point to meaningful data
                    //this way the background is baked into the image, and is all that is shown in future - which is correct, the sketch 
                    //was never supposed to be shown without its background.
					var filepath = await setBackgroundFilePath(value.ParentForm, @field);

                    Bundle intentData = new Bundle();
                    intentData.PutString("formId", value.ParentForm.Id.ToString());
                    // Crop sizes are truncated to whole numbers, with no page or screen scaling
                    // applied.
                    intentData.PutInt("fieldW", (int)@field.BackgroundCropDimensions.W);
                    intentData.PutInt("fieldH", (int)@field.BackgroundCropDimensions.H);
                    intentData.PutInt("fieldTempId", this.Id);
                    var fv = value.GetSketchValue ();
                    // A missing sketch value is sent as a null string rather than as serialized
                    // JSON.
                    intentData.PutString("fieldValue", fv != null ? JsonConvert.SerializeObject(fv) : null);                   
					intentData.PutString("backgroundImageUrl", filepath);
					intentData.PutString("fieldAlign",@field.Align);
					intentData.PutString("FIELD_ID", @field.Id.ToString());

					intentData.PutString("FIELD_NAME", @field.Name);
				    // An unset DateStamp counts as false.
				    bool dateStamp = @field.DateStamp.HasValue && @field.DateStamp.Value;
                    var imageOptions = new ImageMetadataOptions(dateStamp, @field.FontSize, @field.FontName, @field.Color, @field.RetainImageAsAttachment, value.ParentForm.Id.ToString(), @field.ImageQuality);
                    intentData.PutString(ImageActivityHelper.IMAGE_METADATA_OPTIONS, JsonConvert.SerializeObject(imageOptions));
					var fragment = SketchDialogFragment.NewInstance(intentData);
					// The view's context must be an Activity, whose FragmentManager hosts the
					// dialog.
					fragment.Show (((Activity)_view.Context).FragmentManager, "SketchDialogFragment");
				}
				catch (Exception ex)
				{
					// Failures while resolving the background or showing the dialog are logged,
					// not rethrown.
					Logger.LogException (ex);
				}
			}
		}

		/// <summary>
		/// Returns null when the field has no signature clipping, and otherwise the clipping's full
		/// path under GfDirectory.Files.
		/// </summary>
		private async static Task<string> setBackgroundFilePath(FormViewModel form, Field field)
		{
            var x = GFApp.ServiceManager;
            var fm = (Client.Core.Helpers.Services.Get<FileManager>()) as AndroidFileManager;
			var filepath = await fm.getSignatureClipping (form, field);
			if (string.IsNullOrEmpty (filepath)) {
				return null;
			}
            return await fm.GetFullFilePath(filepath, GfDirectory.Files);

		}

	    protected override string GetButtonTextWithValue()
	    {
	        return JargonManager.SKETCH_BUTTONHASVALUE;
	    }

	    protected override string GetButtonTextWithNoValue()
	    {
	        return JargonManager.SKETCH_BUTTONNOVALUE;
	    }
	}
}
