using System;
using System.Collections.Generic;
using Android.Media;
using Android.Graphics;
using System.IO;
using Android.Graphics.Drawables;
using Android.App;
using Android.Content;
using MiroLor.UI.Activities;
using DrabeRia.Common.Contracts.Shared;
using Client.Core.ViewModels;
using Client.Core.Enums;
using MiroLor.UI.Controls.Image;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Tools;
using Client.Core.DataLayer;
using Client.Core.DataAccessLayer;
using System.Threading.Tasks;
using System.ComponentModel;
using Newtonsoft.Json;
using File = Client.Core.DataAccessLayer.File;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.FormView
{
    /// <summary>
    /// Draws image fields and handles taking or picking a photo and saving it.
    /// </summary>
    public static class ImageMegaViewHelper
    {
        /// <summary>
        /// The method is async void because it is called from drawing. An image that is not loaded
        /// yet starts a load, and a later redraw paints it.
        /// </summary>
        public static async void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            try
            {

                BaseMegaViewHelper.Draw(mv, dp, c);
                if (dp.Images != null && dp.Images.Length > 0)
                {
                    // Only the first image is drawn, at the offset GetImageOffset worked out.
                    c.DrawBitmap(dp.Images[0], dp.ImageDst[0].Left, dp.ImageDst[0].Top, dp.fgPaint);

                }
                else
                {
                    // The load is started only when the field has a value, so an empty field just
                    // draws its base appearance.
                    if (!string.IsNullOrWhiteSpace(dp.value.Value))
                    {
                        // force image to load
                        await ValueUpdateHandler(new WeakReference<MegaView>(mv), dp.value, dp, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static async Task<bool> PositionUpdateHandler(WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await BaseMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);
        }

        public static async Task<bool> ValueUpdateHandler(WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            File imageFile = await value.GetImageFile();
            // A file record without a location counts as no image, and the shown images are
            // disposed.
            if (imageFile != null && imageFile.Location != null)
            {
                string fullPath = await Services.Get<FileManager>().GetFullFilePath(imageFile.Location);
                await SetImage(megaView, dp, fullPath);
            }
            else
                dp.DisposeAllImages();

            return true;
        }

        public static void Click(MegaView megaView, DrawPosition dp)
        {
            Field field = dp.position.Field;

            // A null DateStamp counts as false.
            var applyExifData = dp.position.Field.DateStamp.HasValue && dp.position.Field.DateStamp.Value;
            var ImageMetadataOptions = new ImageMetadataOptions(applyExifData,
                                                                dp.position.Field.FontSize,
                                                                dp.position.Field.FontName,
                                                                dp.position.Field.Color,
                                                                dp.position.Field.RetainImageAsAttachment,
                                                                dp.position.FormId,
                                                                dp.position.Field.ImageQuality);

            // Set up the Navigation and Callback functions to open up the correct activity
            var iah = new Controls.Image.ImageActivityHelper();
            iah.StartImageActivity((Activity)megaView.Context,
                                    FieldTypeCode.Image,
                                    field.BackgroundCropDimensions.H.Value,                                      //The Crop Hieght and Width
                                    field.BackgroundCropDimensions.W.Value,   //Specified in the formstructure
                                    megaView.Id,                      //Identifier the form view that contains the image field
                                    dp.Id,                            //Identifier the image field GUI in the form view (so we know how to display it when we return)
                                    field.DisplayName,                //The name of the field
                                    ImageMetadataOptions);             //A way to specify and config options 
        }

        /// <summary>
        /// Loads and updates the image for the megaview for mv when it finishes or the photo clicked button will do its thing on the inset image.
        /// This method will handle scaling the image using BitmapCache. It also adds it to the cache.
        /// </summary>
        /// <param name="megaView">A weak reference to the mv megaview</param>
        /// <param name="drawPosition">The image FieldPosition to set the image on</param>
        /// <param name="filePath">The path of the image to draw</param>
        public static async Task SetImage(WeakReference<MegaView> megaView, DrawPosition drawPosition, string filePath)
        {
            // The decode and scaling run on a worker thread, and the swap of the images and
            // Invalidate are posted to the view's thread.
            await Task.Run(async () =>
            {
                try
                {
                    string path = await ((AndroidFileManager)Services.Get<FileManager>()).GetFullFilePath(filePath);
                    // Pull up the image file
                    var options = new BitmapFactory.Options();
                    // The first pass reads only the size, so InSampleSize can shrink large photos
                    // before the full decode.
                    options.InJustDecodeBounds = true;
                    BitmapFactory.DecodeFile(path, options);
                    // A zero or negative field size means it has not been laid out yet, so the
                    // image is decoded at full size.
                    if (drawPosition.w > 0 && drawPosition.h > 0)
                    {
                        options.InSampleSize = BitmapCache.calculateInSampleSize(options, (int)drawPosition.w, (int)drawPosition.h);
                    }
                    else
                    {
                        options.InSampleSize = 1;
                    }
                    options.InJustDecodeBounds = false;
                    var bitmap = BitmapFactory.DecodeFile(path, options);
                    if (bitmap == null)
                    {
                        Logger.Log(LogLevel.Warning,
                                   "Bitmap was null " + path + " fieldid:" + drawPosition.value.FieldId + " formid:" +
                                   drawPosition.value.ParentForm.Id + " fileExists:" + System.IO.File.Exists(path));
                        return;
                    }
                    MegaView mv = null;
                    // If the view has already been collected, the decoded bitmap is freed and
                    // nothing is drawn.
                    if (megaView.TryGetTarget(out mv))
                    {
                        var scaledBitmap = ScaleImageToView(bitmap, drawPosition.w, drawPosition.h);
                        mv.Post(() =>
                        {
                            try
                            {
                                // Old images are disposed before the new ones are set, so the previous
                                // bitmap memory is released; on the UI thread, so a draw never uses a
                                // freed bitmap.
                                drawPosition.DisposeAllImages();
                                drawPosition.ImageDst = new[] { GetImageOffset(drawPosition, scaledBitmap) };
                                drawPosition.Images = new[] { scaledBitmap };
                                mv.Invalidate();
                                var parent = mv.ScalingParent;
                                if (parent != null)
                                {
                                    // Setting the matrix to itself makes the parent apply it
                                    // again, so the new image shows at the current zoom.
                                    parent.TransformMatrix = parent.TransformMatrix; // force apply   
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException(ex);
                            }
                        });

                        // The unscaled decode is recycled once the scaled copy exists; only the
                        // scaled bitmap is kept in Images.
                        if (bitmap != null && !ReferenceEquals(bitmap, scaledBitmap))
                        {
                            if (!bitmap.IsRecycled)
                            {
                                bitmap.Recycle();
                            }
                            bitmap.Dispose();
                        }
                    }
                    else
                    {
                        drawPosition.DisposeAllImages();
                        if (bitmap != null)
                        {
                            if (!bitmap.IsRecycled)
                            {
                                bitmap.Recycle();
                            }
                            bitmap.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            });
        }

        /// <summary>
        /// Fits the bitmap inside width by height and keeps its aspect ratio. Example: 4000x3000
        /// into 400x400 gives 400x300.
        /// </summary>
        public static Bitmap ScaleImageToView(Bitmap bitmap, float width, float height)
        {
            float finalW = bitmap.Width;
            float finalH = bitmap.Height;
            float ratioBitmap = (float)bitmap.Width / (float)bitmap.Height;
            float ratio = width / height;

            // Scale down the image to match the frame
            if (ratioBitmap > ratio)
            {
                finalW = width;
                // The rounded height comes from the scale factor, for example 3000 / (4000 / 400)
                // = 300.
                finalH = Convert.ToInt32(bitmap.Height / (bitmap.Width / width));
            }
            else
            {
                finalH = height;
                finalW = Convert.ToInt32(bitmap.Width / (bitmap.Height / height));
            }
            return Bitmap.CreateScaledBitmap(bitmap, (int)finalW, (int)finalH, false);
        }

        public static RectF GetImageDst(Bitmap b, string align, float w, float h)
        {
            FieldAlignment anAlign = FieldAlignment.Left;
            if (align == "Center") anAlign = FieldAlignment.Center;
            else if (align == "Right") anAlign = FieldAlignment.Right;

            // Both values are divided as floats, so a zero w or h gives Infinity or NaN sizes.
            float widthScale = b.Width / w;
            float heightScale = b.Height / h;

            // Scale down the image to match the frame
            float finalH = widthScale > heightScale ? b.Height / widthScale : h;
            float finalW = widthScale > heightScale ? w : b.Width / heightScale;

            // Right alignment is treated as Left, with x equal to 0.
            return new RectF(anAlign == FieldAlignment.Center ? (w / 2f) - (finalW / 2f) : 0, 0, finalW, finalH);
        }

        public static RectF GetImageOffset(DrawPosition drawPosition, Bitmap bitmap)
        {
            FieldAlignment anAlign = FieldAlignment.Left;

            if (drawPosition.position.Align == "Center") anAlign = FieldAlignment.Center;
            else if (drawPosition.position.Align == "Right") anAlign = FieldAlignment.Right;

            var xOffset = 0f;
            var yOffset = 0f;

            // Note: There is no ability to have images be right aligned due to a bug that would happen when rotating the device
            // causing the right alignment to set a negative to the offset. Need to make sure that later is not negative.

            if (anAlign == FieldAlignment.Center)
            {
                // Only Center moves the image. Left and Right keep it at 0,0, and a bitmap larger
                // than the field would make the offset negative.
                xOffset = (drawPosition.w / 2f) - (bitmap.Width / 2);
                yOffset = (drawPosition.h / 2f) - (bitmap.Height / 2);
            }
            // Only Left and Top are used by Draw; the width and height of 0 are never read.
            return new RectF(xOffset, yOffset, 0, 0);
        }

        public static async Task SaveImage(FieldValueViewModel fieldValue, string filePath, string originalFileId, string metadata)
        {
            if (filePath == null)
            {
                Logger.Log(LogLevel.Warning,
                           "Trying to save a null file " + fieldValue.FieldId + " " + fieldValue.ParentForm.Id);
            }
            else
            {
                // The metadata must be a JSON object of string values. Null metadata gives a null
                // dictionary, and bad JSON throws.
                var file = Services.Get<Database>().SaveFile(filePath, fieldValue.ParentForm.Id.ToString(), null, JsonConvert.DeserializeObject<Dictionary<string, string>>(metadata), originalFileId, "", null);
                await fieldValue.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(file.AttachmentId));
            }
        }

        public static async void ActivityResultFunc(WeakReference<MegaView> megaView, FieldValueViewModel fieldValue, Result result, Intent data)
        {
            try
            {
                var AttachmentId = data.GetStringExtra("attachmentId");
                var FileId = data.GetStringExtra("fileId");

                var actionresult = ImageActivity.ActionResult.Selected;

                // An intent without the result code is treated as Selected.
                var intActionresult = data.GetIntExtra(typeof(ImageActivity.ActionResult).FullName, -1);
                if (intActionresult != -1)
                {
                    actionresult = (ImageActivity.ActionResult)intActionresult;
                }

                if (actionresult == ImageActivity.ActionResult.Selected)
                {
                    await fieldValue.SetImageValue(AttachmentId, FileId);
                }
                else if (actionresult == ImageActivity.ActionResult.Clear)
                {
                    // Clear sends an empty value to calculation instead of an attachment id.
                    await fieldValue.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static async void ActivityResultFunc(WeakReference<MegaView> megaView, DrawPosition position, Result result, Intent data)
        {
            // The call is not awaited, since the overload is async void. It just forwards the
            // position's value.
            ActivityResultFunc(megaView, position.value, result, data);
        }
    }
}
