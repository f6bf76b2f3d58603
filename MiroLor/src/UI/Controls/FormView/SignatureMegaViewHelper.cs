/*
 * Draws and edits signature fields on a MegaView form canvas. A field value is one of three kinds:
 * whitespace-separated line-segment coordinates, JSON starting with "{" that resolves to an image
 * file, or an e-signature field whose image path is looked up. ValueUpdateHandler turns the value
 * into either segment points or decoded bitmaps on the DrawPosition, and Draw renders whichever
 * applies. Draw uses the stroke paint that PositionUpdateHandler sets up. Click stores the view
 * and position in static fields, and both dialog launchers read those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.Common;
using MiroLor.UI.Activities;
using MiroLor.UI.Fragments;
using MiroLor.UI.Layouts.FormView;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.FormView
{
    public static class SignatureMegaViewHelper
    {
        /// <summary>
        /// Shared state that Click sets and the dialog launchers read, so only one field is tracked
        /// at a time; LaunchSignatureDialog clears both after showing the coordinate-based dialog.
        /// </summary>
        static MegaView megaview = null;
        static DrawPosition drawPosition = null;
        /// <summary>
        /// Runs the base drawing first, then draws the signature on top as either a bitmap or line
        /// segments.
        /// </summary>
        public static async void Draw(MegaView mv, DrawPosition dp, Canvas c)         
        {
            BaseMegaViewHelper.Draw(mv, dp, c);
            // Non-Signature types, including the e-signature types, and Signature values whose
            // JSON has a FileId use the bitmap path. A plain Signature value without a FileId is
            // drawn from segment points.
            if (dp.value.Field.Type != FieldType.Signature || dp.value.GetSignatureJson()?.FileId != null)
            {
                if (dp.Images != null && dp.Images.Length > 0)
                {
                    // Only the first image is drawn, placed at the top-left of its destination
                    // rect and not stretched.
                    c.DrawBitmap(dp.Images[0], dp.ImageDst[0].Left, dp.ImageDst[0].Top, dp.fgPaint);
                }
                else if (!string.IsNullOrWhiteSpace(dp.value.Value))
                {
                    // With no image loaded yet, the value is resolved here. GetBitmap later posts
                    // an Invalidate, so the image appears on a following draw rather than this
                    // one.
                    await ValueUpdateHandler(new System.WeakReference<MegaView>(mv), dp.value, dp, null);
                }
            }
            else
            {
                if (dp.sigPoints != null && dp.sigPoints.Count > 0)
                {
                    foreach(Tuple<PointF, PointF> item in dp.sigPoints)             
                    {
                        // Points are stored in form units and scaled at draw time, e.g. (10, 20)
                        // with FormScaleRatio 2 is drawn at (20, 40).
                        DrawLine(c, dp.fgPaint, mv.FormScaleRatio, item.Item1, item.Item2);
                    }
                }
            }
        }
        private static void DrawLine(Canvas c, Paint fgPaint, float ratio, PointF startPoint, PointF endingPoint)        
        {
            Path path = new Path();
            path.MoveTo(startPoint.X * ratio, startPoint.Y * ratio);
            path.LineTo(endingPoint.X * ratio, endingPoint.Y * ratio);
            c.DrawPath(path, fgPaint);
        }


        /// <summary>
        /// Runs the base position update first, then sets up the paint that Draw uses for both
        /// bitmaps and strokes: black, antialiased, round joins and caps, width 3.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> PositionUpdateHandler(System.WeakReference<MegaView> megaView, Client.Core.ViewModels.FieldPositionViewModel position, DrawPosition dp, System.ComponentModel.PropertyChangedEventArgs e)
        {            
            await BaseMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);            

            // An existing paint is reused and only its settings are overwritten.
            if (dp.fgPaint == null)
            {
                dp.fgPaint = new Paint();
            }
            dp.fgPaint.Color = Android.Graphics.Color.Black;
            dp.fgPaint.AntiAlias = true;
            dp.fgPaint.SetStyle(Paint.Style.Stroke);
            dp.fgPaint.StrokeJoin = Paint.Join.Round;              
            dp.fgPaint.StrokeCap = Paint.Cap.Round;                
            dp.fgPaint.StrokeWidth = 3;
            return true;
        }

        /// <summary>
        /// Picks one of four representations for the value and always returns true.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> ValueUpdateHandler(System.WeakReference<MegaView> megaView, Client.Core.ViewModels.FieldValueViewModel value, DrawPosition dp, System.ComponentModel.PropertyChangedEventArgs e)
        {
            await BaseMegaViewHelper.ValueUpdateHandler(megaView, value, dp, e);
            bool triggerDefaultRefresh = true;            
            // E-signature types are resolved through their own file path whatever the value text
            // holds.
            if (dp.value.Field.Type == FieldType.eSignature || dp.value.Field.Type == FieldType.eSignatureInitials)
            {
                dp.sigPoints = null;                
                string pathToImgFile = await dp.value.GetESignFilePath();
                await GetBitmap(megaView, dp, pathToImgFile);
            }
            else if (!string.IsNullOrWhiteSpace(dp.value.Value) && dp.value.Value.IndexOf("{") == 0)
            {
                // A value starting with "{" is treated as JSON and shown as an image. The old
                // points are dropped so they don't remain alongside it.
                dp.sigPoints = null;   
                string pathToImgFile = await dp.value.GetSignatureFilePath();
                await GetBitmap(megaView, dp, pathToImgFile);
            }
            else if (!string.IsNullOrWhiteSpace(dp.value.Value))
            {
                // Old bitmaps are freed before switching to point data.
                dp.DisposeAllImages();
                dp.sigPoints = new System.Collections.Generic.List<Tuple<PointF, PointF>>();
                // Newlines become spaces so the whole value is one stream of tokens, read in
                // groups of four as x1 y1 x2 y2.
                string[] coors = dp.value.Value.Replace('\n', ' ').Split(' ');
                float[] floatArray = new float[4];
                // The loop stops when fewer than four tokens remain, so "1 2 3 4 5" gives one
                // segment and drops the 5. An empty token from two adjacent spaces fails TryParse,
                // and its whole group is skipped.
                for (int i = 0; i + 3 < coors.Length; i += 4)
                {
                    if (float.TryParse(coors[i].Trim(), out floatArray[0]) && float.TryParse(coors[i + 1].Trim(), out floatArray[1]) &&
                         float.TryParse(coors[i + 2].Trim(), out floatArray[2]) && float.TryParse(coors[i + 3].Trim(), out floatArray[3]))
                    {
                        MegaView view;
                        megaView.TryGetTarget(out view);
                        // Each coordinate must be non-negative and within the field size in form
                        // units. For example, dp.w 300 with FormScaleRatio 1.5 allows x up to 200.
                        // When the view is gone, only the non-negative test applies.
                        if (floatArray[0] >= 0 && (view == null || floatArray[0] <= (dp.w / view.FormScaleRatio))
                             && floatArray[1] >= 0 && (view == null || floatArray[1] <= (dp.h / view.FormScaleRatio))
                             && floatArray[2] >= 0 && (view == null || floatArray[2] <= (dp.w / view.FormScaleRatio))
                             && floatArray[3] >= 0 && (view == null || floatArray[3] <= (dp.h / view.FormScaleRatio)))
                        {
                            dp.sigPoints.Add(new Tuple<PointF, PointF>(new PointF(floatArray[0], (floatArray[1])), new PointF(floatArray[2], floatArray[3])));
                        }
                    }
                }
            }
            else
            {
                // An empty or whitespace value clears both points and images.
                dp.sigPoints = null;
                dp.DisposeAllImages();
            }
            return triggerDefaultRefresh;            
        }

        /// <summary>
        /// Records the view and position for the dialogs, then picks the dialog by field type.
        /// </summary>
        public static async void Click(MegaView megaView, DrawPosition dp)
        {
            megaview = megaView;
            drawPosition = dp;

            // E-signature fields hand the tap to the value model, which may call back to open the
            // v2 dialog.
            if (dp.value.Field.Type == FieldType.eSignature || dp.value.Field.Type == FieldType.eSignatureInitials)
            {
                await dp.value.TapESignField(() => { LaunchSignatureV2Dialog(); });
            }
            else if (dp.value.ParentForm.TemplateId.ToString() == Services.Get<OnboardingManager>().GetDemoTemplateId() || AndroidPermissions.HasPermissions(
                GFApp.CurrentActivity, AndroidPermissions.Signature_Group,
                12, true))
            {
                // Reached for the demo template, or when the signature permission group is granted
                // (request code 12). Otherwise nothing opens here.
                await LaunchSignatureDialog();
            }
        }

        /// <summary>
        /// Passes only the field name. The tag lookup keeps a second copy from opening, and errors
        /// are logged instead of thrown.
        /// </summary>
        private static void LaunchSignatureV2Dialog()
        {
            try
            {
                Bundle b = new Bundle();
                b.PutString("FIELD_NAME", drawPosition.value.Field.Name);                
                if (((Activity)megaview.Context).FragmentManager.FindFragmentByTag("SignatureV2DialogFragment") == null)
                {
                    SignatureV2DialogFragment.NewInstance(b).Show(((Activity)megaview.Context).FragmentManager, "SignatureV2DialogFragment");
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);                
            }
        } 

        /// <summary>
        /// Values that are non-empty and don't start with "{" open the coordinate dialog. Empty and
        /// JSON values go to the v2 dialog.
        /// </summary>
        public static async System.Threading.Tasks.Task LaunchSignatureDialog()
        {
            try
            {
                if (!string.IsNullOrEmpty(drawPosition.value.Value) && drawPosition.value.Value.IndexOf("{") != 0)
                {//signature v1                    
                    Bundle arguments = new Bundle();
                    var _ = GFApp.ServiceManager;
                    AndroidFileManager fileManager = Services.Get<FileManager>() as AndroidFileManager;
                    // The dialog background is a clipping of the field's area, stored in the Files
                    // directory.
                    var filename = await fileManager.getSignatureClipping(drawPosition.value.ParentForm, drawPosition.position.Field);
                    var newBackground = await fileManager.GetFullFilePath(filename, GfDirectory.Files);

                    // If no page matches the crop's page number, newPageView is null and the later
                    // size math throws into the catch below.
                    var newPageView = drawPosition.value.ParentForm.Template.Pages.FirstOrDefault(x => x.Number == drawPosition.position.Field.BackgroundCropDimensions.PageNumber) as PageViewModel;

                    arguments.PutInt(ImageActivity.SUBID_EXTRA, drawPosition.Id);
                    arguments.PutInt(SignatureDialogFragment.IdExtra, megaview.Id);
                    arguments.PutBoolean(SignatureDialogFragment.EDITABLE_EXTRA, true);
                    arguments.PutBoolean(SignatureDialogFragment.SHOWHELPLINE_EXTRA, false);
                    arguments.PutDouble(SignatureDialogFragment.SCALE_EXTRA, 0.21);
                    arguments.PutString("strokeStyle", "#000000");
                    arguments.PutBoolean("drawExact", true);
                    arguments.PutString(SignatureDialogFragment.FIELD_NAME, drawPosition.value.Field.Name);
                    arguments.PutString(SignatureDialogFragment.BACKGROUNDSOURCE_EXTRA, newBackground);
                    // FIELDW/FIELDH are the crop size in scaled-page pixels. For example, crop W
                    // 100 with ScaleRatio 1.5 gives 150.
                    arguments.PutInt(SignatureDialogFragment.FIELDW_EXTRA, (int)(drawPosition.position.Field.BackgroundCropDimensions.W * newPageView.ScaleRatio));
                    arguments.PutInt(SignatureDialogFragment.FIELDH_EXTRA, (int)(drawPosition.position.Field.BackgroundCropDimensions.H * newPageView.ScaleRatio));

                    DisplayMetrics metrics = new DisplayMetrics();
                    ((Activity)megaview.Context).WindowManager.DefaultDisplay.GetMetrics(metrics);

                    // Ratio of screen width to scaled page width. For example, 1080 / 540 = 2,
                    // which turns the 150 above into a WIDTH of 300.
                    float backgroundScaledToScreenSizeRatio = metrics.WidthPixels / (float)newPageView.ScaledWidth;


                    if (!string.IsNullOrWhiteSpace(drawPosition.value.Value))
                    {
                        // Existing points are passed in so the dialog opens with the current
                        // strokes.
                        arguments.PutString(SignatureDialogFragment.POINTS_RESULTS_EXTRA, drawPosition.value.Value);
                    }
                    arguments.PutBoolean(SignatureDialogFragment.ROTATE_EXTRA, false);
                    arguments.PutBoolean(SignatureDialogFragment.ENABLEPHOTO_EXTRA, false);
                    arguments.PutInt(SignatureDialogFragment.WIDTH_EXTRA, (int)(drawPosition.position.Field.BackgroundCropDimensions.W * newPageView.ScaleRatio * backgroundScaledToScreenSizeRatio));
                    arguments.PutInt(SignatureDialogFragment.HEIGHT_EXTRA, (int)(drawPosition.position.Field.BackgroundCropDimensions.H * newPageView.ScaleRatio * backgroundScaledToScreenSizeRatio));
                    // Pixel size of the clipping file, so the dialog can map it against the field
                    // size.
                    var dimens =
                        await (Services.Get<FileManager>() as AndroidFileManager).GetImageDimensions(newBackground);
                    arguments.PutInt(SignatureDialogFragment.ImageWidth, dimens.Item1);
                    arguments.PutInt(SignatureDialogFragment.ImageHeight, dimens.Item2);

                    // The static fields are cleared only when a new dialog is shown. If one is
                    // already open, they keep their values.
                    if (((Activity)megaview.Context).FragmentManager.FindFragmentByTag("SignatureDialogFragment") == null)
                    {
                        SignatureDialogFragment.NewInstance(arguments).Show(((Activity)megaview.Context).FragmentManager, "SignatureDialogFragment");
                        megaview = null;
                        drawPosition = null;
                    }
                }
                else
                {//signature v2                   
                    LaunchSignatureV2Dialog();
                }
            }
            catch (Exception e)
            {
                // After logging, a garbage collection is requested, and any error from it is
                // ignored.
                Logger.LogException(e);
                try
                {
                    System.GC.Collect();
                }
                catch { }
            }
        }

        /// <summary>
        /// Resolves the signature clipping for a position and returns its full path in the Files
        /// directory.
        /// </summary>
        async static System.Threading.Tasks.Task<string> setBackgroundFilePath(Client.Core.ViewModels.FieldPositionViewModel position)
        {
            var _ = GFApp.ServiceManager;
            AndroidFileManager fm = Services.Get<FileManager>() as AndroidFileManager;
            var filename = await fm.getSignatureClipping(position);
            return await fm.GetFullFilePath(filename, GfDirectory.Files);
        }
        /// <summary>
        /// Decoding and scaling run off the UI thread. The bitmaps are swapped in only if the view
        /// is still alive, on the UI thread with the redraw posted there.
        /// </summary>
        public static async System.Threading.Tasks.Task GetBitmap(System.WeakReference<MegaView> megaView, DrawPosition dp, string path)
        {
            // Decoding and scaling run on a pool thread; only the swap below runs on the UI
            // thread.
            await System.Threading.Tasks.Task.Run(async () => 
            {
                try
                {

                    List<Bitmap> bitmaps = new List<Bitmap>();
                    List<RectF> rects = new List<RectF>();
                    // Decoded at the field's size. A null result leaves the lists empty, so the
                    // swap removes any previous image.
                    Bitmap img = SketchMegaViewHelper.GetBitmapsHelper(path, (int)dp.w, (int)dp.h);
                    if (img != null)
                    {
                        // Scaled to fit the field, with its destination offset computed for Draw.
                        img = ImageMegaViewHelper.ScaleImageToView(img, dp.w, dp.h);
                        bitmaps.Add(img);
                        rects.Add(ImageMegaViewHelper.GetImageOffset(dp, img));
                    }
                    MegaView mv = null;
                    // The view is held weakly, so a closed form is not kept alive by this task.
                    if (megaView.TryGetTarget(out mv))
                    {
                        mv.Post(() =>
                        {
                            try
                            {
                                // Old bitmaps are disposed and the arrays replaced on the UI thread,
                                // so a draw never uses a freed bitmap.
                                dp.DisposeAllImages();
                                dp.Images = bitmaps.ToArray();
                                dp.ImageDst = rects.ToArray();
                                mv.Invalidate();
                                var layout = mv.ScalingParent;
                                // Assigning the parent's transform matrix to itself runs its
                                // setter again with the current value.
                                layout.TransformMatrix = layout.TransformMatrix;
                            }
                            catch (Exception e) { Logger.LogException(e); }
                        });
                    }
                    else
                    {

                        // With the view gone, both the position's images and the newly decoded
                        // bitmap are freed so nothing holds them.
                        dp.DisposeAllImages();
                        if (img != null)
                        {
                            img.Dispose();
                        }
                    }
                }
                catch (Exception e) { Logger.LogException(e); }
            });
        }
        /// <summary>
        /// The body is empty, so any result passed here has no effect.
        /// </summary>
        public async static void ActivityResultFunc(System.WeakReference<MegaView> megaView, DrawPosition position, Result result, Intent data)
        {

        }
    }
}
