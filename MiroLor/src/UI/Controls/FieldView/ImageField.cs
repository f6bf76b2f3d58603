/*
 * Shows an image field as a button that, while the field is Enabled, launches the image activity
 * through ImageActivityHelper. The launch passes the field's crop size, view id, name and stamping
 * options. The activity's answer returns through HandleActivityResult: Selected stores the
 * returned attachment and file ids with SetImageValue, and Clear sends an empty value to the
 * calculation. SaveImage offers another route: it writes a file to the Database service and sends
 * the new attachment id to the calculation.
 */
using Android.App;
using Android.Content;
using View = Android.Views.View;
using Android.Widget;
using MiroLor.UI.Fragments;
using MiroLor.UI.Activities;
using MiroLor.UI.Controls.Image;
using System;
using Client.Core.ViewModels;
using Client.Core.BusinessLayer;
using System.Threading.Tasks;
using Client.Core.Helpers;
using Client.Core.DataLayer;
using Client.Core.ServiceAccessLayer;
using Newtonsoft.Json;
using System.Collections.Generic;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.FieldView
{
    public class ImageField : BaseTextFieldWithButton
    {
        public ImageField(DataLayoutPosition position) : base(position)
        {
        }

        protected async override void button_Click(object sender, EventArgs e)
        {
            if (value.FieldState == FieldStates.Enabled)
            {
                // DateStamp is nullable, and null counts as no stamp.
                var stampImage = field.DateStamp != null && field.DateStamp.Value == true;
                // The options carry the field's stamp formatting, retention flag and image
                // quality, together with the parent form id.
                var imageOptions = new ImageMetadataOptions(stampImage, field.FontSize, field.FontName, field.Color,
                    field.RetainImageAsAttachment, value.ParentForm.Id.ToString(), field.ImageQuality);

                var imageActivityHelper = new ImageActivityHelper();
                // H and W are read through Value, so a crop size with either part null throws
                // here. Height is passed before width.
                imageActivityHelper.StartImageActivity((Activity)_view.Context, FieldTypeCode.Image,
                    field.BackgroundCropDimensions.H.Value,
                    field.BackgroundCropDimensions.W.Value, _view.Id, 0, value.Field.Name, imageOptions);
            }
        }

        public async Task SaveImage(string filePath, string originalFileId, string metadata)
        {
            // A null path is logged as an error and nothing is saved.
            if (filePath == null)
            {
                Logger.Log(LogLevel.Error, "Trying to save a null file: UI.Controls.FieldView.ImageField: SaveImage()");
                return;
            }

            // metadata must be a JSON object whose values are strings. Malformed JSON throws
            // before anything is saved.
            var meta = JsonConvert.DeserializeObject<Dictionary<string, string>>(metadata);
            var saveFilePath = Services.Get<Database>().SaveFile(filePath, value.ParentForm.Id.ToString(), null, meta, originalFileId);
            var attachmentId = saveFilePath.AttachmentId;
            // Only the attachment id of the saved file is sent on as the field's value.
            await value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(attachmentId));
        }

        public override async void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
		    try
		    {
		        // The async void handler catches and logs every exception itself. A null data
		        // intent ends here with a logged error.
		        var attachmentId = data.GetStringExtra("attachmentId");
                var fileId = data.GetStringExtra("fileId");
		        // The action is read under the enum type's full name. If the extra is missing, the
		        // -1 default keeps Selected; for example, an intent carrying only attachmentId and
		        // fileId is treated as a selection.
		        var intActionResult = data.GetIntExtra(typeof(ImageActivity.ActionResult).FullName, -1);
                var actionResult = ImageActivity.ActionResult.Selected;
                if (intActionResult != -1)
                    actionResult = (ImageActivity.ActionResult)intActionResult;

                if (actionResult == ImageActivity.ActionResult.Selected)
                {
                    await value.SetImageValue(attachmentId, fileId);
                    return;
                }

                // Any action other than Selected or Clear leaves the value unchanged.
                if (actionResult == ImageActivity.ActionResult.Clear)
                {
                    await value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Error in FieldView ImageField HandleActivityResult", e);
            }
        }

        protected override string GetButtonTextWithValue()
        {
            return JargonManager.IMAGE_BUTTONHASVALUE;
        }

        protected override string GetButtonTextWithNoValue()
        {
            return JargonManager.IMAGE_BUTTONNOVALUE;
        }
    }
}
