/*
 * Shows one page of a form as a layout whose first child is a background image view and whose
 * second child is a MegaView with id Id + 1, which holds the page's field positions. The page
 * itself is looked up in the host FormEditorActivity's template by PageNumber, and OnMeasure sizes
 * the layout to the available width at the page's aspect ratio. SetPageVisiblity moves the page
 * between three states: OffScreen removes every child, TempOnScreen adds a placeholder and
 * requests a downsampled background, and OnScreen requests the full background plus the positions
 * view. LoadView awaits the parent FormViewMainLayout's Cache away from the UI thread, then posts
 * to the UI thread, where it checks the weak reference and the current visibility again before
 * applying anything. The page number goes through instance state via SavedState.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.DataAccessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using MiroLor.UI.Controls.FormView;
using MiroLor.UI.Tools;
using Java.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MiroLor.UI.Layouts.FormView
{
    public class ImageAbsoluteLayout : AbsoluteLayout
    {
        /// <summary>
        /// A translucent white drawable (alpha 127) used as the placeholder while a background
        /// decodes, and as the fallback when the page has no background file or the decode yields
        /// null; being static, one instance is shared by every page's image view.
        /// </summary>
        public static ColorDrawable TempBG = new ColorDrawable(Color.Argb(127, 255, 255, 255));

        /// <summary>
        /// The fields must be read in the private Parcel constructor in the same order
        /// WriteToParcel writes them: page number, visibility, loaded status, then a one-element
        /// boolean array.
        /// </summary>
        public class SavedState : BaseSavedState
        {
            public int PageNumber { get; set; }
            public int PageVisibility { get; set; }
            public bool AddedAllViews { get; set; }
            public int ImageLoadedStatus { get; set; }


            public SavedState() : base((Parcel)null)
            {
            }

            public SavedState(IParcelable superState) : base(superState)
            {
            }

            /// <summary>
            /// Reads the flag back through a one-element array because WriteToParcel writes it as
            /// one; changing either side alone would misalign every later read.
            /// </summary>
            private SavedState(Parcel @in) : base(@in)
            {
                PageNumber = @in.ReadInt();
                PageVisibility = @in.ReadInt();
                ImageLoadedStatus = @in.ReadInt();
                var temp = new bool[1];
                @in.ReadBooleanArray(temp);
                AddedAllViews = temp[0];
            }

            public override void WriteToParcel(Parcel @out, ParcelableWriteFlags flags)
            {
                base.WriteToParcel(@out, flags);
                @out.WriteInt(PageNumber);
                @out.WriteInt(PageVisibility);
                @out.WriteInt(ImageLoadedStatus);
                @out.WriteBooleanArray(new bool[] { AddedAllViews });
            }

            /// <summary>
            /// Exported to Java as the static CREATOR field that Android looks up to rebuild this
            /// state from a Parcel; it returns the one shared creator, which calls the private
            /// Parcel constructor.
            /// </summary>
            [ExportField("CREATOR")]
            public static GenericParcelableCreator<SavedState> GetCreator()
            {
                return _creator;
            }


            private static readonly GenericParcelableCreator<SavedState> _creator
                = new GenericParcelableCreator<SavedState>((p) => { return new SavedState(p); });

        }

        /// <summary>
        /// Overwritten by every LoadView call with that call's downsample argument; IsBlurry reads
        /// it.
        /// </summary>
        public bool ForceDownsample = false;
        /// <summary>
        /// None after an off-screen teardown, Temp after a downsampled background is applied, Full
        /// after a full one; SetPageVisiblity reads it to decide whether to load again.
        /// </summary>
        private ImageLoadedStatusEnum _imageLoadedStatus;

        public ImageAbsoluteLayout(Context context) : base(context)
        {
            init();
        }

        public ImageAbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        public ImageAbsoluteLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            init();
        }

        /// <summary>
        /// Starting off screen means a first SetPageVisiblity call with OffScreen returns at once,
        /// while any other state does work.
        /// </summary>
        private void init()
        {
            PageVisibility = PageVisibilityStates.OffScreen;
        }

        public Dictionary<string, FieldValueViewModel> Values
        {
            get
            {
                // The cast throws if the layout's Context is not a FormEditorActivity; the same
                // holds for Page, PageBackground and the UI-thread posts in LoadView.
                return ((FormEditorActivity) Context).Form.ValuesMap;
            }
        }

        /// <summary>
        /// May be null; LoadView then shows TempBG instead of asking the cache for a decode.
        /// </summary>
        public File PageBackground
        {
            get
            {
                var c = Page;
                var t = ((FormEditorActivity) Context).Form.Template; 
                return Page.BackgroundImageFile;
            }
        }

        /// <summary>
        /// Key into the template's pages by Number; it is also the only value restored from saved
        /// state.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Truncated to int; OnMeasure uses it with PageScaledHeight only as the page's aspect
        /// ratio, not as the final size.
        /// </summary>
        public int PageScaledWidth
        {
            get
            {
                return (int)Page.ScaledWidth;
            }
        }

        public int PageScaledHeight
        {
            get
            {
                return (int)Page.ScaledHeight;
            }
        }

        /// <summary>
        /// Written by OnMeasure and read later as the placeholder's minimum size, which LoadView in
        /// turn uses as the decode size and AddMegaView as its fallback size.
        /// </summary>
        public int RenderWidth { get; set; }
        public int RenderHeight { get; set; }


        public PageViewModel Page
        {
            get
            {
                // Runs the search again on every access, and First throws
                // InvalidOperationException if no template page has Number equal to PageNumber.
                return (PageViewModel) ((FormEditorActivity)Context).Form.Template.Pages.First(x => x.Number == PageNumber);
            }
        }

        public FormViewMainLayout MainParent
        {
            // Assumes this layout sits two levels below a FormViewMainLayout, whose Cache supplies
            // the decoded backgrounds.
            get { return (FormViewMainLayout)Parent.Parent; }
        }

        public PageVisibilityStates PageVisibility { get; private set; }

        private enum ImageLoadedStatusEnum
        {
            None,
            Temp,
            Full
        }

        /// <summary>
        /// AddMegaView gives the positions view the id Id + 1, so a hit here keeps LoadView from
        /// adding a second one.
        /// </summary>
        private bool AddedAllViews
        {
            get
            {
                // after adding the megaview (positions), we're done
                return FindViewById(Id + 1) != null;
            }
        }

        private ImageLoadedStatusEnum ImageLoadedStatus
        {
            get
            {
                return _imageLoadedStatus;
            }
            set
            {
                _imageLoadedStatus = value;
            }
        }

        /// <summary>
        /// Sizes the layout from the page instead of from its children; for a page scaled to 800 by
        /// 1000 and an available width of 400, RenderHeight is 1000 * (400 / 800) = 500 and the
        /// measured size is 400 by 500 plus bottom padding.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            ImageView iv = null;

            int count = ChildCount;

            // Measurement will ultimately be computing these values.
            var pageScaledWidth = PageScaledWidth;
            var pageScaledHeight = PageScaledHeight;

            // Iterate through all children, measuring them and computing our dimensions
            // from their size.
            for (int i = 0; i < count; i++)
            {
                var child = GetChildAt(i);
                // Only the first child is taken as the background, and only when it is an
                // ImageView; it is measured again after the loop.
                if (i == 0) // backgroundbitmap
                    if (child is ImageView)
                        iv = (ImageView) child;

                if (child.Visibility != ViewStates.Gone)
                {
                    // Measure the child.
                    MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
                }
            }

            // Report our final dimensions.

            var wSize = MeasureSpec.GetSize(widthMeasureSpec);
            var hSize = MeasureSpec.GetSize(heightMeasureSpec);

            var w = pageScaledWidth;
            var h = pageScaledHeight;

            RenderWidth = wSize;
            RenderHeight = (int) (h * ((float) wSize / w));

            // A page whose Visible is null counts as visible; a hidden page measures 0 by 0 but
            // still updates RenderWidth and RenderHeight.
            if (Page.Visible ?? true)
                SetMeasuredDimension(RenderWidth, RenderHeight + PaddingBottom);
            else
                SetMeasuredDimension(0, 0);

            // The background is measured again at exactly RenderWidth by RenderHeight with the
            // incoming spec modes, so it covers the page area rather than keeping whatever size
            // the loop gave it.
            if (iv != null)
                iv.Measure(MeasureSpec.MakeMeasureSpec(RenderWidth, MeasureSpec.GetMode(widthMeasureSpec)),
                    MeasureSpec.MakeMeasureSpec(RenderHeight, MeasureSpec.GetMode(heightMeasureSpec)));
        }

        /// <summary>
        /// Holds the lock only while it changes children and starts tasks; the loads run later on
        /// the thread pool, outside it. Asking again for the current state returns with no work.
        /// </summary>
        public void SetPageVisiblity(PageVisibilityStates pv)
        {
            lock (this)
            {
                if (pv == PageVisibility)
                    return;

                PageVisibility = pv;

                var iv = this;

                switch (pv)
                {
                    case PageVisibilityStates.OffScreen:
                        // Runs the CancelLoad hook that LoadView set on the image view to stop a
                        // pending decode, then drops its drawable. Resetting the status to None
                        // makes the next on-screen call load again.
                        if (iv.ChildCount > 0)
                        {
                            if (iv.GetChildAt(0) is RecyclingImageView)
                            {
                                ((RecyclingImageView)iv.GetChildAt(0)).CancelLoad();
                                ((RecyclingImageView)iv.GetChildAt(0)).SetImageDrawable(null);
                            }
                        }
                        iv.RemoveAllViews();
                        iv.ImageLoadedStatus = ImageLoadedStatusEnum.None;
                        Log.Debug("IAL", "Removed all views for offscreen " + PageNumber);
                        break;
                    case PageVisibilityStates.TempOnScreen: // load bg only with downsampling?
                        // Returns when a Temp image is already loaded, and does nothing when a
                        // Full one is. A placeholder and a downsampled load are added only when
                        // the first child is not already a RecyclingImageView.
                        if (iv.ImageLoadedStatus != ImageLoadedStatusEnum.Full)
                        {
                            if (iv.ImageLoadedStatus == ImageLoadedStatusEnum.Temp)
                                return;
                            if (ChildCount == 0 || (ChildCount > 0 && !(GetChildAt(0) is RecyclingImageView)))
                            {
                                var riview = new RecyclingImageView(Context);
                                riview.SetImageDrawable(TempBG);
                                riview.SetScaleType(ImageView.ScaleType.FitXy);
                                // These minimums carry the last measured render size into LoadView
                                // as its decode size, so a page not yet measured requests 0 by 0.
                                riview.SetMinimumHeight(RenderHeight);
                                riview.SetMinimumWidth(RenderWidth);
                                // Index 0 keeps the background under everything else; -1 for width
                                // and height is MATCH_PARENT at offset 0, 0.
                                iv.AddView(riview, 0, new AbsoluteLayout.LayoutParams(-1, -1, 0, 0));
                                Log.Debug("IAL", "added blankbg for temponscreen " + PageNumber);
                                // The weak reference lets the image view be collected while the
                                // decode is pending; passing false for positions means no MegaView
                                // is added in this state.
                                Task.Run(async () => { await LoadView(new WeakReference<RecyclingImageView>(riview), false, riview.MinimumWidth, riview.MinimumHeight, true); });
                            }
                        }
                        break;
                    case PageVisibilityStates.OnScreen:
                        // Reuses the existing first child, which may still show the downsampled
                        // image, so the full image replaces it in place with no blank frame.
                        if (iv.ImageLoadedStatus != ImageLoadedStatusEnum.Full)
                        {
                            RecyclingImageView ivhq;
                            if (ChildCount == 0 || (ChildCount > 0 && !(GetChildAt(0) is RecyclingImageView)))
                            {
                                ivhq = new RecyclingImageView(Context);
                                ivhq.SetImageDrawable(TempBG);
                                ivhq.SetScaleType(ImageView.ScaleType.FitXy);
                                ivhq.SetMinimumHeight(RenderHeight);
                                ivhq.SetMinimumWidth(RenderWidth);
                                AddView(ivhq, 0, new LayoutParams(-1, -1, 0, 0));
                                Log.Debug("IAL", "added blankbg for temponscreen " + PageNumber);
                            }
                            else
                                ivhq = (RecyclingImageView)GetChildAt(0);
                            // Full resolution with positions, at the size recorded in the image
                            // view's minimum width and height.
                            Task.Run(async () => { await LoadView(new WeakReference<RecyclingImageView>(ivhq), true, ivhq.MinimumWidth, ivhq.MinimumHeight); });
                        }
                        else
                        {
                            Log.Debug("IAL", "!!! null load view " + Id + " " + ChildCount + " " + iv.ImageLoadedStatus);
                            // The background is already full, so a null reference tells LoadView
                            // to skip decoding and only add the positions view if it is missing;
                            // the sizes default to 0, which AddMegaView maps to the render size.
                            Task.Run(async () => { await LoadView(null, true); });
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Exported so Java can call it by name; returns "True" only when the page is on screen and
        /// the last LoadView requested downsampling, otherwise "False".
        /// </summary>
        [Export]
        public string IsBlurry()
        {
            return (PageVisibility == PageVisibilityStates.OnScreen && ForceDownsample).ToString();
        }

        /// <summary>
        /// Checks the weak reference three times: before the decode, after it, and on the UI
        /// thread. If the view is gone or the page has left the screen, the decoded drawable is not
        /// shown; instead its displayed flag is set to true and then to false.
        /// </summary>
        public async Task LoadView(WeakReference<RecyclingImageView> wiv, bool loadPositions, int minW = 0, int minH = 0, bool forceDownSample = false)
        {
            ForceDownsample = forceDownSample;
            var iv = this;
            // everything but null
            if (wiv != null)
            {
                Drawable newImage;
                RecyclingImageView r = null;

                wiv.TryGetTarget(out r);

                if (r != null)
                {
                    // This first hook lets an off-screen teardown cancel the decode that is about
                    // to start, using the same key of location, size and downsample flag.
                    r.CancelLoad = delegate
                    {
                        Log.Debug("IAL", "CancelLoad 1 ");
                        if (PageBackground != null)
                            MainParent.Cache.CancelDecode(PageBackground.Location, minW, minH, forceDownSample);
                    };
                }

                r = null;

                // With no background file there is nothing to decode, so the shared placeholder is
                // used and the later steps run as for a decoded image.
                if (PageBackground != null)
                {
                    newImage =
                        await MainParent.Cache.GetDrawable(PageBackground.Location, minW, minH, forceDownSample);
                }
                else
                {
                    newImage = TempBG;
                }

                var bd = newImage;
                wiv.TryGetTarget(out r);
                if ((r != null))
                {
                    if (PageVisibility == PageVisibilityStates.OnScreen ||
                        PageVisibility == PageVisibilityStates.TempOnScreen)
                    {
                        // Replaces the earlier hook once the decode has finished; this one passes
                        // false as the downsample flag.
                        r.CancelLoad = delegate
                        {
                            Log.Debug("IAL", "CancelLoad 2 ");
                            if (PageBackground != null)
                                MainParent.Cache.CancelDecode(PageBackground.Location, minW, minH, false);
                        };
                        r = null;

                        ((Activity) Context).RunOnUiThread(() =>
                        {
                            try
                            {
                                wiv.TryGetTarget(out r);
                                if (r != null)
                                {
                                    if (PageVisibility == PageVisibilityStates.OnScreen ||
                                        PageVisibility == PageVisibilityStates.TempOnScreen)
                                    {
                                        // A null result from the cache falls back to the
                                        // placeholder, so the view never ends up with no drawable.
                                        if (bd == null)
                                            bd = TempBG;
                                        r.SetImageDrawable(bd);
                                        // Set on the UI thread only after the drawable is applied,
                                        // so SetPageVisiblity never sees Temp or Full for an image
                                        // that is not yet shown.
                                        ImageLoadedStatus = forceDownSample
                                            ? ImageLoadedStatusEnum.Temp
                                            : ImageLoadedStatusEnum.Full;

                                        ((FormViewLayout) Parent).
                                            Invalidate();

                                        Log.Debug("IAL",
                                            "Added bd for " + PageVisibility + " " + PageNumber + " " + Id + " " +
                                            forceDownSample + " " + loadPositions + " " + AddedAllViews);
                                        // cant reuse positions if theyre already there!!! nullreference because it isnt there
                                        // but still onscreen
                                        if ((PageVisibility == PageVisibilityStates.OnScreen && loadPositions) &&
                                            !(AddedAllViews))
                                            try
                                            {
                                                // The positions view is added only for a page that
                                                // has at least one field position; a failure is
                                                // logged so that it does not stop the background
                                                // from showing.
                                                if (bd != null && iv.Page.FieldPositions != null &&
                                                    iv.Page.FieldPositions.Count > 0)
                                                    AddMegaView(minW, minH);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.LogException(ex);
                                            }
                                    }
                                    else
                                    {
                                        // The page left the screen while the post was queued, so
                                        // the drawable is not shown; its displayed flag is set to
                                        // true and then to false.
                                        if (bd != null && bd is RecyclingBitmapDrawable)
                                        {
                                            ((RecyclingBitmapDrawable)bd).SetIsDisplayed(true);
                                            ((RecyclingBitmapDrawable)bd).SetIsDisplayed(false);
                                        }
                                    }
                                }
                                else
                                {
                                    if (bd != null && bd is RecyclingBitmapDrawable)
                                    {
                                        ((RecyclingBitmapDrawable)bd).SetIsDisplayed(true);
                                        ((RecyclingBitmapDrawable)bd).SetIsDisplayed(false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException(ex);
                            }
                        });
                    }
                    else
                    {
                        if (bd != null && bd is RecyclingBitmapDrawable)
                        {
                            ((RecyclingBitmapDrawable)bd).SetIsDisplayed(true);
                            ((RecyclingBitmapDrawable)bd).SetIsDisplayed(false);
                        }
                    }
                }
                else
                {
                    // dereference this here because loading positions on android seems to remove the bd drawable? no idea why
                    if (bd != null && bd is RecyclingBitmapDrawable)
                    {
                        ((RecyclingBitmapDrawable)bd).SetIsDisplayed(true);
                        ((RecyclingBitmapDrawable)bd).SetIsDisplayed(false);
                    }
                }
            }
            else
            {
                ((Activity) Context).RunOnUiThread(() =>
                {
                    try
                    {
                        // Visibility is read on the UI thread when the post runs, not when it was
                        // queued, so a page that has gone off screen by then gets no positions
                        // view.
                        if (PageVisibility == PageVisibilityStates.OnScreen && loadPositions && !(AddedAllViews))
                            AddMegaView(minW, minH);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Inserts the positions view at index 1, above the background, with the id that
        /// AddedAllViews checks. A size of 0 falls back to the render size, or to -1 (MATCH_PARENT)
        /// if the layout is not yet measured: w 0 with RenderWidth 400 gives 400, and with
        /// RenderWidth 0 gives -1. An explicit -1 is kept.
        /// </summary>
        private void AddMegaView(int w = -1, int h = -1)
        {
            try
            {
                var pt = new MegaView(Context);
                pt.PageNumber = PageNumber;

                pt.Id = Id + 1;
                Log.Debug("IAL", "AddMegaView " + PageNumber + " " + w + " " + h + " " + RenderWidth + " " + RenderHeight);
                if (w == 0)
                {
                    w = (RenderWidth > 0 ? RenderWidth : -1);
                }
                if (h == 0)
                {
                    h = (RenderHeight > 0 ? RenderHeight : -1);
                }
                AddView(pt, 1, new LayoutParams(w, h, 0, 0));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            // Any other state type comes from a base class and is handed on unchanged.
            if (!(state is SavedState))
            {
                base.OnRestoreInstanceState(state);
                return;
            }

            var ss = (SavedState)state;
            base.OnRestoreInstanceState(ss.SuperState);
            // Only the page number is taken from the saved state; visibility, loaded status and
            // the views are not restored, so the page stays off screen until SetPageVisiblity is
            // called.
            PageNumber = ss.PageNumber;
        }

        protected override IParcelable OnSaveInstanceState()
        {
            var superState = base.OnSaveInstanceState();
            // Only PageNumber is set, so the other parcel fields are written with their default
            // values.
            var ss = new SavedState(superState) { PageNumber = PageNumber };

            return ss;
        }

    }

    /// <summary>
    /// Default zoom bounds from 1 to 3 with a middle step of 1.75, and a zoom duration of 200.
    /// </summary>
    public abstract class PhotoViewConstants
    {
        public const float DEFAULT_MAX_SCALE = 3.0f;
        public const float DEFAULT_MID_SCALE = 1.75f;
        public const float DEFAULT_MIN_SCALE = 1.0f;
        public const int DEFAULT_ZOOM_DURATION = 200;
    }
}
