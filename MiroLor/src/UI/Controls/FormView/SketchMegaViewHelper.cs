using Android.Graphics;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using MiroLor.UI.Activities;
using MiroLor.UI.Layouts.FormView;
using MiroLor.UI.Tools;
using Newtonsoft.Json;
using MiroLor.UI.Controls.Image;
using Android.OS;
using Android.Content;
using Android.App;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.FormView
{
    /// <summary>
    /// Static Helper to handle all FormView Needs for any field of type sketch
    /// </summary>
    public static class SketchMegaViewHelper
    {
        /// <summary>
        /// Draw a sketch
        /// </summary>
        /// <param name="mv"></param>
        /// <param name="dp"></param>
        /// <param name="c"></param>
        public static async void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            // Runs as async void, so any exception would otherwise escape to the UI thread;
            // everything is caught and logged here instead.
            try
            {
                BaseMegaViewHelper.Draw(mv, dp, c);

                // Once bitmaps exist they are drawn directly; loading only happens when none are
                // cached yet.
                if (dp.Images != null && dp.Images.Length > 0)
                {

                    for (int i = 0; i < dp.Images.Length; i++)
                    {
                        // An entry may be null, so each slot is checked before drawing; ImageDst
                        // is indexed in step with Images.
                        if (dp.Images[i] != null)
                        {
                            c.DrawBitmap(dp.Images[i], (float)dp.ImageDst[i].Left, (float)dp.ImageDst[i].Top, dp.fgPaint);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(dp.value.Value))
                    {
                        // Starts a background load; the bitmaps appear on a later draw after
                        // GetBitmaps posts an Invalidate.
                        await ValueUpdateHandler(new WeakReference<MegaView>(mv), dp.value, dp, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Handle Updates to properties off the main position model
        /// </summary>
        /// <param name="megaView"></param>
        /// <param name="position"></param>
        /// <param name="dp"></param>
        /// <param name="e"></param>
        public static async Task<bool> PositionUpdateHandler(WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await BaseMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);
        }

        /// <summary>
        /// Handle Updates to propeties on the value view model
        /// </summary>
        /// <param name="megaView"></param>
        /// <param name="value"></param>
        /// <param name="dp"></param>
        /// <param name="e"></param>
        public static async Task<bool> ValueUpdateHandler(WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            // A blank value clears the cached images so the field shows only its background.
            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                SketchFilePaths paths = await value.GetSketchFilePaths();
                await GetBitmaps(megaView, dp, paths);
            }
            else
            {
                dp.DisposeAllImages();
            }
            return true;
        }

        /// <summary>
        /// Handle Click on control 
        /// </summary>
        /// <param name="megaView"></param>
        /// <param name="dp"></param>
        public static async void Click(MegaView megaView, DrawPosition dp)
        {
            try
            {
                // Only an open field opens the dialog; taps on other states are ignored.
                if (dp.position.FieldValue.FieldState == FieldStates.Enabled)
                {
                    string backgroundImageUrl = await setBackgroundFilePath(dp);

                    Bundle args = new Bundle();
                    args.PutString("formId", dp.position.FormId);
                    args.PutString("formId", dp.position.FormId);
                    // W and H are read with .Value, so a missing crop dimension throws and is
                    // caught and logged below.
                    args.PutInt("fieldW", dp.position.Field.BackgroundCropDimensions.W.Value);
                    args.PutInt("fieldH", dp.position.Field.BackgroundCropDimensions.H.Value);

                    args.PutInt(ImageActivity.SUBID_EXTRA, dp.Id);
                    args.PutInt("fieldTempId", megaView.Id);
                    var sketchValue = dp.value.GetSketchValue();
                    // A null sketch value is passed as a null string rather than serialized JSON.
                    args.PutString("fieldValue", sketchValue != null ? JsonConvert.SerializeObject(sketchValue) : null);
                    args.PutString("backgroundImageUrl", backgroundImageUrl);
                    args.PutString("fieldAlign", dp.position.Field.Align);
                    args.PutString("FIELD_ID", dp.value.Field.Id.ToString());
                    args.PutString("FIELD_NAME", dp.value.Field.Name);
                    args.PutString("FIELD_DISPLAY_NAME", dp.value.Field.DisplayName);
                    var imageMetadataOptions = new ImageMetadataOptions(dp.value.Field.DateStamp == true, dp.value.Field.FontSize, dp.value.Field.FontName, dp.value.Field.Color, dp.position.Field.RetainImageAsAttachment, dp.position.FormId, dp.value.Field.ImageQuality);


                    args.PutString(ImageActivityHelper.IMAGE_METADATA_OPTIONS, JsonConvert.SerializeObject(imageMetadataOptions));

                    // Checking for an existing fragment by tag stops a double tap from showing two
                    // dialogs.
                    if (((Activity)megaView.Context).FragmentManager.FindFragmentByTag("SketchDialogFragment") == null)
                    {
                        var draw = SketchDialogFragment.NewInstance(args);
                        draw.Show(((Activity)megaView.Context).FragmentManager, "SketchDialogFragment");
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static async void ActivityResultFunc(WeakReference<MegaView> megaView, DrawPosition position, Result result, Intent data)
        {

        }

        /// <summary>
        /// This will setup and return a file path to use for the background image of the signature control
        /// </summary>
        /// <param name="dp"></param>
        /// <returns></returns>
        static async Task<string> setBackgroundFilePath(DrawPosition dp)
        {
            AndroidFileManager fm = Services.Get<FileManager>() as AndroidFileManager;
            // The field's clipping image is saved under FormsData and its full path handed to the
            // dialog.
            string filename = await fm.getSignatureClipping(dp.position);
            string fullpath = await fm.GetFullFilePath(filename, GfDirectory.Files);

            return fullpath;
        }

        /// <summary>
        /// This will create the bitmaps from the file names on the drawposition
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="megaView"></param>
        /// <returns></returns>
        public static async Task GetBitmaps(WeakReference<MegaView> megaView, DrawPosition dp, SketchFilePaths paths)
        {
            // Decoding and scaling run off the UI thread; the swap of the bitmaps and the
            // invalidate are posted back to the view.
            await Task.Run(async () =>
            {
                try
                {
                    var bitmaps = new List<Bitmap>();
                    var bitmapOffsets = new List<RectF>();
                    //create the bitmap for the inserted image
                    Bitmap bitmap = SketchMegaViewHelper.GetBitmapsHelper(paths.AttachmentFullFilePath, (int)dp.w, (int)dp.h);
                    if (bitmap != null)
                    {
                        bitmap = ImageMegaViewHelper.ScaleImageToView(bitmap, dp.w, dp.h);
                        bitmaps.Add(bitmap);
                        bitmapOffsets.Add(ImageMegaViewHelper.GetImageOffset(dp, bitmap));
                    }

                    //create the bitmap for the image that was drawn
                    Bitmap drawbitmap = SketchMegaViewHelper.GetBitmapsHelper(paths.DrawAttachmentFullFilePath, (int)dp.w, (int)dp.h);
                    if (drawbitmap != null)
                    {
                        drawbitmap = ImageMegaViewHelper.ScaleImageToView(drawbitmap, dp.w, dp.h);
                        bitmaps.Add(drawbitmap);
                        bitmapOffsets.Add(ImageMegaViewHelper.GetImageOffset(dp, drawbitmap));
                    }

                    //set the bitmaps on the drawposition and invalidate the megaview
                    MegaView mv = null;
                    // The view is held weakly; if it has been collected, the new bitmaps are
                    // released instead of stored.
                    if (megaView.TryGetTarget(out mv))
                    {
                        mv.Post(() => {
                            try
                            {
                                // Old bitmaps are disposed before the new arrays are assigned, so they
                                // are not leaked on reload; on the UI thread, so a draw never uses a
                                // freed bitmap.
                                dp.DisposeAllImages();
                                dp.Images = bitmaps.ToArray();
                                dp.ImageDst = bitmapOffsets.ToArray();
                                mv.Invalidate();
                                var parent = mv.ScalingParent;
                                // Reassigning the same matrix to the scaling parent is done for
                                // its setter's side effects after the redraw.
                                parent.TransformMatrix = parent.TransformMatrix;
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e);
                            }
                        });

                    }
                    else
                    {
                        dp.DisposeAllImages();
                        bitmap?.Dispose();
                        drawbitmap?.Dispose();
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        public static Bitmap GetBitmapsHelper(string path, int w, int h)
        {
            BitmapFactory.Options optionsObj = new BitmapFactory.Options();
            // The first pass reads only the image size so a sample size can be picked before the
            // full decode.
            optionsObj.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(path, optionsObj);

            // A zero or negative target size would make sampling meaningless, so the image is
            // decoded at full size.
            if (w > 0 && h > 0)
            {
                optionsObj.InSampleSize = BitmapCache.calculateInSampleSize(optionsObj, w, h, false);
            }
            else
            {
                optionsObj.InSampleSize = 1;
            }
            // Turned back off so the second call returns real pixel data.
            optionsObj.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(path, optionsObj);
        }
    }
}
