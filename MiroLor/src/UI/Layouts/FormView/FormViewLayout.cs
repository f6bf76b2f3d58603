/*
 * Lays out numbered page views in a vertical stack and draws them through one transform matrix,
 * giving a pannable, zoomable view of a form. A LayoutAttacher handles the gestures and hands back
 * a display matrix. Each time TransformMatrix is set, the visible window is mapped into page
 * coordinates and each page is marked on screen, temporarily on screen or off screen. The hosting
 * layout must set ScaledMotionXY before touches reach this view, because touch dispatch and tap
 * handling read it. On save, the pan is stored as a fraction of the view size along with the zoom
 * scale, and the next changed layout rebuilds a fresh matrix from them.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Activities;
using MiroLor.UI.Adapters;
using MiroLor.UI.Controls;
using MiroLor.UI.Controls.FormView;
using MiroLor.UI.Tools;
using Java.Interop;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace MiroLor.UI.Layouts.FormView
{
    public class FormViewLayout : LinearLayout, IMatrixSettable
    {
        private LayoutAttacher _layoutAttacher;

        /// <summary>
        /// Maps page coordinates to screen coordinates. DispatchDraw applies it to the canvas, and
        /// the two point-mapping helpers use it or its inverse.
        /// </summary>
        private Matrix _transformMatrix = new Matrix();//where the magic happens

        public FormViewLayout(Context context) : base(context)
        {
            init();
        }

        /// <summary>
        /// Set by PageVisibleUpdated so that the next changed layout reapplies the current matrix
        /// instead of rebuilding it from the saved translate and zoom values.
        /// </summary>
        bool keepMatrixOnNextLayoutChange = false;


        void init()
        {

        }


        internal void Initialize()
        {

        }

        public LayoutAttacher LayoutAttacher
        {
            get
            {
                return _layoutAttacher;
            }
            set
            {
                _layoutAttacher = value;
            }
        }

        /// <summary>
        /// Position of the current touch in page coordinates, as a two-element x,y array written by
        /// the hosting layout before each dispatch.
        /// </summary>
        public float[] ScaledMotionXY
        {
            get;
            set;
        }

        /// <summary>
        /// Raw touch position for the same event, in this view's screen coordinates.
        /// </summary>
        public float[] ScreenMotionXY
        {
            get;
            set;
        }

        /// <summary>
        /// Set in OnMeasure. The Min values are the sizes offered by the parent, and the Max values
        /// are the stacked page size, never smaller than the Min values.
        /// </summary>
        public int MaxScaleWidth
        {
            get;
            set;
        }
        public int MinScaleWidth
        {
            get;
            set;
        }
        public int MaxScaleHeight
        {
            get;
            set;
        }
        public int MinScaleHeight
        {
            get;
            set;
        }

        /// <summary>
        /// When true, pages that come into view are marked InitialLoadFling instead of OnScreen.
        /// </summary>
        public bool IsFling
        {
            get;
            set;
        }

        /// <summary>
        /// Restored from SavedState and read only in OnLayout. A ZoomScale of 0 means no scale is
        /// applied there.
        /// </summary>
        float TranslateXPercent
        {
            get;
            set;
        }
        float TranslateYPercent
        {
            get;
            set;
        }
        float ZoomScale
        {
            get;
            set;
        }


        /// <summary>
        /// Setting the matrix re-marks page visibility for the new viewport and forces a redraw, so
        /// every pan or zoom goes through here.
        /// </summary>
        public Matrix TransformMatrix
        {
            get
            {
                return _transformMatrix;
            }
            set
            {
                _transformMatrix = value;
                RecomputeChildren();
                Invalidate();
            }
        }


        /// <summary>
        /// Forwards a tap, at the page-space touch point, to the MegaView of each page currently
        /// OnScreen. The MegaView is looked up by the page Id plus one: page 3 has Id 30000, so its
        /// MegaView is expected at 30001. Returns false.
        /// </summary>
        public bool SingleTapHandler(MotionEvent ev)
        {
            var numChildren = ChildCount;
            for (int i = 0; i < numChildren; i++)
            {
                var child = GetPageAt(i);
                if (child.PageVisibility == PageVisibilityStates.OnScreen)
                {
                    var megaView = child.FindViewById<MegaView>(child.Id + 1);
                    if (megaView != null)
                    {
                        megaView.DoTap(ev, ScaledMotionXY[0], ScaledMotionXY[1]);
                    }
                    else
                    {
                        Logger.Log(LogLevel.Critical, "Tried to send a tap event to an onscreen view without a megaView.  ImageAbsoluteLayout Id: " + child.Id.ToString());
                    }

                }
            }
            return false;
        }


        /// <summary>
        /// Disposes every page child and the attacher before the base view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                var numChildren = ChildCount;
                for (int i = 0; i < numChildren; i++)
                {
                    var child = GetPageAt(i);
                    if (child != null)
                    {
                        child.Dispose();
                    }
                }
                if (_layoutAttacher != null)
                {
                    _layoutAttacher.Dispose();
                    _layoutAttacher = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Page views are identified by Id pageNumber * 10000. The 20-pixel bottom padding is the
        /// gap between pages and is counted into the stacked height in OnMeasure.
        /// </summary>
        public void AddPage(int pageNumber)
        {
            ImageAbsoluteLayout iab = new ImageAbsoluteLayout(Context);
            iab.PageNumber = pageNumber;
            iab.SetPadding(0, 0, 0, 20);
            iab.Id = pageNumber * 10000;
            AddView(iab, LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>
        /// Linear search by PageNumber rather than by index; returns null when no page matches.
        /// </summary>
        public ImageAbsoluteLayout GetPage(int pageNumber)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                ImageAbsoluteLayout iab = GetPageAt(i);
                if (iab != null && iab.PageNumber == pageNumber)
                {
                    return iab;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for an index past the end or for a child that is not a page.
        /// </summary>
        public ImageAbsoluteLayout GetPageAt(int index)
        {
            return GetChildAt(index) as ImageAbsoluteLayout;
        }


        /// <summary>
        /// Called after a page's Visible flag changes. The flag set here makes the resulting
        /// relayout keep the user's current pan and zoom.
        /// </summary>
        public void PageVisibleUpdated(int pageNumber)
        {
            ImageAbsoluteLayout child = GetPage(pageNumber);
            keepMatrixOnNextLayoutChange = true;
            child.RequestLayout();

        }


        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {

            base.OnLayout(changed, l, t, r, b);
            // Only a size or position change touches the matrix; layouts that change nothing keep
            // it.
            if (changed)
            {
                if (keepMatrixOnNextLayoutChange)
                {
                    //This is just for page visibility changes.  We don't want to adjust for changes in the height of the individual pages.
                    keepMatrixOnNextLayoutChange = false;
                    // The attacher receives a copy rather than the current matrix object. Its
                    // display matrix then becomes the new TransformMatrix, which also re-marks the
                    // pages.
                    Android.Graphics.Matrix m = new Android.Graphics.Matrix(TransformMatrix);
                    _layoutAttacher.SetDisplayMatrix(m);
                    TransformMatrix = _layoutAttacher.GetDisplayMatrix();
                }
                else
                {
                    // Rebuilds the view from saved values. With Width 1000, Height 2000, ZoomScale
                    // 1.5 and percents -0.2 and -0.1, the matrix scales by 1.5 about the origin
                    // and then moves by (-200, -200).
                    var newMatrix = new Android.Graphics.Matrix();
                    if (ZoomScale != 0)
                    {
                        newMatrix.SetScale(ZoomScale, ZoomScale, 0f, 0f);
                    }
                    newMatrix.PostTranslate(Width * TranslateXPercent, Height * TranslateYPercent);
                    _layoutAttacher.SetDisplayMatrix(newMatrix);
                    TransformMatrix = _layoutAttacher.GetDisplayMatrix();
                }

            }
        }


        /// <summary>
        /// Marks each page's visibility for the current viewport. A page overlapping the viewport
        /// becomes OnScreen (InitialLoadFling during a fling) and resets a counter to 2. Each
        /// following page that is not in view becomes TempOnScreen while the counter is above zero.
        /// For pages 0 to 5 with 1 and 2 in view, the forward walk gives Off, On, On, Temp, Temp,
        /// Off.
        /// </summary>
        private void RecomputeChildren()
        {
            int numPagesRecomputed = 0;
            float[] topLeft = new float[2];
            float[] bottomRight = new float[2];
            int NUMTOBEVISIBLE = 2;
            int childVisibleCounter = 0;
            bool forceInvisible = false;


            // The viewport runs from y 20 to the parent's height in screen coordinates;
            // IsChildVisible does not use x.
            topLeft[0] = 0;
            topLeft[1] = 20;
            bottomRight[0] = 0;
            bottomRight[1] = ((View)Parent).Height;

            // Mapping through the inverse matrix puts the viewport edges into the same unscaled
            // coordinates as the pages' GetY values.
            screenPointsToScaledPoints(topLeft);
            screenPointsToScaledPoints(bottomRight);

            int highestPageVisible = 0;

            // Walks backward from index numPagesRecomputed down to 0, using the same marking rule
            // as the forward walk.
            for (int i = numPagesRecomputed; i >= 0; i--)
            {
                forceInvisible = false;
                ImageAbsoluteLayout child = GetPageAt(i);
                if (child != null)
                {
                    bool childVisible = IsChildVisible(topLeft, bottomRight, child);
                    if (forceInvisible || !childVisible || (childVisibleCounter > 0 && !childVisible))
                    {
                        if (childVisibleCounter > 0)
                        {
                            child.SetPageVisiblity(PageVisibilityStates.TempOnScreen);
                        }
                        else
                        {
                            child.SetPageVisiblity(PageVisibilityStates.OffScreen);
                        }
                        childVisibleCounter--;
                    }
                    else
                    {
                        child.SetPageVisiblity(IsFling ? PageVisibilityStates.InitialLoadFling : PageVisibilityStates.OnScreen);
                        if (i > highestPageVisible)
                        {
                            highestPageVisible = i;
                        }
                        childVisibleCounter = NUMTOBEVISIBLE;
                    }
                }
            }


            childVisibleCounter = 0;
            // Forward walk over all pages. The counter restarts at 0, so only pages after a
            // visible one become TempOnScreen.
            for (int i = numPagesRecomputed; i < ChildCount; i++)
            {
                forceInvisible = false;
                ImageAbsoluteLayout child = GetPageAt(i);
                if (child != null)
                {
                    bool childVisible = IsChildVisible(topLeft, bottomRight, child);
                    if (forceInvisible || !childVisible || (childVisibleCounter > 0 && !childVisible))
                    {
                        if (childVisibleCounter > 0)
                        {
                            child.SetPageVisiblity(PageVisibilityStates.TempOnScreen);
                        }
                        else
                        {
                            child.SetPageVisiblity(PageVisibilityStates.OffScreen);
                        }
                        childVisibleCounter--;
                    }
                    else
                    {
                        child.SetPageVisiblity(IsFling ? PageVisibilityStates.InitialLoadFling : PageVisibilityStates.OnScreen);
                        if (i > highestPageVisible)
                        {
                            highestPageVisible = i;
                        }
                        childVisibleCounter = NUMTOBEVISIBLE;
                    }
                }
            }

            numPagesRecomputed = highestPageVisible;

        }

        /// <summary>
        /// Children are drawn through the transform, so pages appear panned and zoomed without
        /// being relaid out. Save and Restore keep the matrix from affecting later drawing on the
        /// canvas.
        /// </summary>
        protected override void DispatchDraw(Canvas canvas)
        {

            canvas.Save();
            if (TransformMatrix != null)
            {
                canvas.Concat(TransformMatrix);
            }
            base.DispatchDraw(canvas);
            canvas.Restore();
        }



        /// <summary>
        /// Compares the page's vertical span in layout coordinates with the viewport edges in the
        /// same space; only entry [1] of each array is read. A page counts as visible when its top
        /// or bottom edge lies within the viewport, or when it covers the whole viewport. A page
        /// whose Visible flag is false is never visible; null counts as visible.
        /// </summary>
        public bool IsChildVisible(float[] topLeft, float[] bottomLeft, ImageAbsoluteLayout v)
        {
            float yTopFloat, yBottomFloat;

            if (!(v.Page.Visible ?? true))
            {
                //The whole page is not visible.
                return false;
            }

            yTopFloat = v.GetY();
            yBottomFloat = v.GetY() + v.Height;


            //if top half falls anywhere inside top and bottom of layout
            if ((yTopFloat <= bottomLeft[1] && yTopFloat >= topLeft[1])
                || (yBottomFloat <= bottomLeft[1] && yBottomFloat >= topLeft[1])
                || (yTopFloat <= topLeft[1] && yBottomFloat >= bottomLeft[1]))
            {
                return true;
            }

            return false;

        }



        /// <summary>
        /// Maps the array in place through the inverse of TransformMatrix and returns the same
        /// array. With a scale of 2 and a translate of (-100, 0), the screen point (300, 50)
        /// becomes (200, 25). If TransformMatrix cannot be inverted, m stays the identity and the
        /// points come back unchanged.
        /// </summary>
        public float[] screenPointsToScaledPoints(float[] a)
        {
            Matrix m = new Matrix();
            TransformMatrix.Invert(m);

            m.MapPoints(a);
            return a;
        }

        /// <summary>
        /// Maps the array in place with the matrix itself, the reverse of
        /// screenPointsToScaledPoints.
        /// </summary>
        public float[] scaledPointsToScreenPoints(float[] a)
        {
            TransformMatrix.MapPoints(a);
            return a;
        }



        /// <summary>
        /// Children receive the event at the page-space point computed by the hosting layout, so
        /// their hit tests match where the pages are drawn.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {

            e.SetLocation(ScaledMotionXY[0], ScaledMotionXY[1]);

            return base.DispatchTouchEvent(e);

        }

        /// <summary>
        /// Every event is passed to the attacher for pan and zoom, and its location is then set to
        /// the page-space point; any exception is logged. Returning false means this layout never
        /// takes the gesture away from its pages.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent e)
        {

            try
            {
                _layoutAttacher.OnTouch(this, e, false);
                e.SetLocation(ScaledMotionXY[0], ScaledMotionXY[1]);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Left empty so that children cannot switch off OnInterceptTouchEvent, which keeps the
        /// attacher seeing every event.
        /// </summary>
        public override void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {

        }



        /// <summary>
        /// Measures each page that is not Gone; pages whose Visible flag is false are measured but
        /// add no size. Width is the widest RenderWidth, and height is the sum of RenderHeight plus
        /// bottom padding, each at least the offered size. With an 800 by 1200 spec and two 1000 by
        /// 1400 pages, the result is 1000 by 2840.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var widthTemp = 0;
            var heightTemp = 0;

            var count = ChildCount;
            for (var i = 0; i < count; i++)
            {
                var child = GetPageAt(i);
                if (child.Visibility != ViewStates.Gone)
                {
                    MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
                    if ((child.Page.Visible ?? true))
                    {
                        widthTemp = Math.Max(widthTemp, child.RenderWidth);
                        heightTemp += child.RenderHeight + child.PaddingBottom;
                    }
                }
            }

            MinScaleWidth = MeasureSpec.GetSize(widthMeasureSpec);
            MinScaleHeight = MeasureSpec.GetSize(heightMeasureSpec);
            MaxScaleHeight = Math.Max(heightTemp, MinScaleHeight);
            MaxScaleWidth = Math.Max(widthTemp, MinScaleWidth);

            SetMeasuredDimension(MaxScaleWidth, MaxScaleHeight);

        }


        /// <summary>
        /// Keeps the saved values so OnLayout can rebuild the matrix. A state that is not this
        /// SavedState goes straight to the base class.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            var ss = state as SavedState;
            if (ss == null)
            {
                base.OnRestoreInstanceState(state);
                return;
            }
            base.OnRestoreInstanceState(ss.SuperState);
            TranslateXPercent = ss.TranslateXPercent;
            TranslateYPercent = ss.TranslateYPercent;
            ZoomScale = ss.Scale;
        }

        /// <summary>
        /// Matrix values 2 and 5 are the x and y translation. Dividing them by the view size stores
        /// them as fractions, so the position carries over if the size changes. The scale comes
        /// from the attacher.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            var returnState = new SavedState(base.OnSaveInstanceState());
            float[] values = new float[9];
            TransformMatrix.GetValues(values);
            float translateXPercent = values[2] / Width;
            float translateYPercent = values[5] / Height;
            returnState.TranslateXPercent = translateXPercent;
            returnState.TranslateYPercent = translateYPercent;
            returnState.Scale = _layoutAttacher.GetScale();
            return returnState;
        }


        /// <summary>
        /// Parcelable state holding the pan as fractions of the view size plus the zoom scale.
        /// </summary>
        public class SavedState : View.BaseSavedState
        {
            public float TranslateXPercent
            {
                get;
                set;
            }
            public float TranslateYPercent
            {
                get;
                set;
            }

            public float Scale
            {
                get;
                set;
            }

            public SavedState() : base((Parcel)null)
            {

            }

            public SavedState(IParcelable superState) : base(superState)
            {

            }

            /// <summary>
            /// Reads the three floats in the same order WriteToParcel writes them; changing one
            /// side alone would misread the parcel.
            /// </summary>
            SavedState(Parcel @in) : base(@in)
            {
                TranslateXPercent = @in.ReadFloat();
                TranslateYPercent = @in.ReadFloat();
                Scale = @in.ReadFloat();

            }

            public override void WriteToParcel(Parcel @out, ParcelableWriteFlags flags)
            {
                base.WriteToParcel(@out, flags);

                //Write it all out
                @out.WriteFloat(TranslateXPercent);
                @out.WriteFloat(TranslateYPercent);
                @out.WriteFloat(Scale);

            }


            /// <summary>
            /// Exposed to Java as the CREATOR field that Android uses to rebuild this state from a
            /// parcel.
            /// </summary>
            [ExportField("CREATOR")]
            public static GenericParcelableCreator<SavedState> GetCreator()
            {
                return _creator;
            }

            static readonly GenericParcelableCreator<SavedState> _creator = new GenericParcelableCreator<SavedState>((p) => { return new SavedState(p); });


        }

    }
}
