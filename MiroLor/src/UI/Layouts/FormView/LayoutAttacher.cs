/*
 * Touches come in through OnTouch, which drops repeats, rewrites each event to screen coordinates
 * and passes it to the ScaledGestureDetector; this object is that detector's listener, so its
 * OnDrag, OnFling, OnScale and OnScaleEnd callbacks turn gestures into changes of suppMatrix.
 * Every change goes through CheckAndDisplayMatrix, which clamps the matrix to the page stack and
 * hands a copy to the layout's TransformMatrix. FlingRunnable and AnimatedZoomRunnable move the
 * pages through the IPhotoView members here, and run on the layout's message queue. CleanUp
 * releases the layout and the detector; OnTouch then returns false.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Layouts.FormView
{
    /// <summary>
    /// Zoom, scroll and taps for the page stack (FormViewLayout), after PhotoView's attacher: one
    /// finger drags the pages, two fingers zoom them, a fast release flings them, and a touch
    /// that is let go without moving is a tap, which goes to SingleTapHandler. The result is the
    /// stack's TransformMatrix, kept so the pages never leave the screen.
    /// </summary>
    public class LayoutAttacher : Java.Lang.Object, IPhotoView, IOnGestureListener, View.IOnTouchListener
    {
        private FormViewLayout layout;
        private ScaledGestureDetector scaleDragDetector;
        private FlingRunnable currentFlingRunnable;
        private readonly Matrix suppMatrix = new Matrix();
        /// <summary>
        /// GetDrawMatrix returns this same instance on each call, so any caller that keeps the
        /// result must copy it.
        /// </summary>
        private readonly Matrix drawMatrix = new Matrix();
        /// <summary>
        /// A reused buffer that GetScale reads the matrix into.
        /// </summary>
        private readonly float[] matrixValues = new float[9];
        /// <summary>
        /// In pixels; a move of more than this on either axis since Down means the touch is not a
        /// tap.
        /// </summary>
        private readonly float touchSlop;

        /// <summary>
        /// Together with lastAction, used to recognise an event that reaches OnTouch a second time.
        /// </summary>
        private MotionEvent lastEvent;
        private MotionEventActions lastAction;
        private float downX, downY;
        private bool movedSinceDown;

        public LayoutAttacher(FormViewLayout layout)
        {
            this.layout = layout;
            touchSlop = ViewConfiguration.Get(layout.Context).ScaledTouchSlop;
            scaleDragDetector = new ScaledGestureDetector(layout.Context, this);
            Interpolator = new AccelerateDecelerateInterpolator();
            layout.SetOnTouchListener(this);
        }

        public Func<MotionEvent, bool> SingleTapHandler { get; set; }

        public int ZoomDuration => PhotoViewConstants.DEFAULT_ZOOM_DURATION;

        public IInterpolator Interpolator { get; }

        public View.IOnLongClickListener OnLongClickListener { get; set; }

        public Matrix SuppMatrix => suppMatrix;

        public View GetView() => layout;

        /// <summary>
        /// The touches the stack's children let through reach this listener.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            // With false, a Down keeps the parent from intercepting the rest of the gesture.
            return OnTouch(v, e, false);
        }

        /// <summary>
        /// Every touch of the stack, from its intercept and from its own touch listener; an event
        /// seen twice is handled once. Positions are taken in screen space (ScreenMotionXY), so
        /// drags follow the finger at any zoom.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e, bool allowParentInterceptOnEdge)
        {
            if (layout == null || scaleDragDetector == null)
                return false;
            var action = e.ActionMasked;
            // The same event object can arrive from the stack's intercept and from its touch
            // listener. The second arrival is reported as handled and does nothing.
            if (ReferenceEquals(e, lastEvent) && action == lastAction)
                return true;
            lastEvent = e;
            lastAction = action;

            // When the layout gives no screen position, the event's own view coordinates are used.
            var screen = layout.ScreenMotionXY ?? new[] { e.GetX(), e.GetY() };
            // A copy, so moving its location leaves e unchanged; it is recycled in the finally
            // block.
            var screenEvent = MotionEvent.Obtain(e);
            try
            {
                screenEvent.SetLocation(screen[0], screen[1]);
                switch (action)
                {
                    case MotionEventActions.Down:
                        v.Parent?.RequestDisallowInterceptTouchEvent(!allowParentInterceptOnEdge);
                        // A new finger stops a running fling and clears IsFling.
                        CancelFling();
                        downX = screen[0];
                        downY = screen[1];
                        movedSinceDown = false;
                        break;
                    case MotionEventActions.Move:
                        // Example: with a slop of 8, a finger 10 px right of its Down point sets
                        // movedSinceDown, which stays set until the next Down.
                        if (Math.Abs(screen[0] - downX) > touchSlop || Math.Abs(screen[1] - downY) > touchSlop)
                            movedSinceDown = true;
                        break;
                }

                scaleDragDetector.onTouchEvent(screenEvent);

                // A tap is an Up with no move past the slop and no pinch in progress; the handler
                // gets the original event, not the screen-space copy.
                if (action == MotionEventActions.Up && !movedSinceDown && !scaleDragDetector.IsScaling)
                {
                    SingleTapHandler?.Invoke(e);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                screenEvent.Recycle();
            }
            // The event counts as handled even when handling it threw.
            return true;
        }

        public void OnDrag(float dx, float dy)
        {
            // During a pinch the detector may still report drags; they are ignored.
            if (scaleDragDetector.IsScaling)
                return;
            suppMatrix.PostTranslate(dx, dy);
            CheckAndDisplayMatrix();
        }

        public void OnFling(float startX, float startY, float velocityX, float velocityY)
        {
            currentFlingRunnable = new FlingRunnable(this, layout.Context);
            currentFlingRunnable.fling(VisibleWidth, VisibleHeight, (int)velocityX, (int)velocityY);
            // IsFling stays set until FlingRunnable finds its scroller finished or CancelFling
            // runs.
            layout.IsFling = true;
            layout.Post(currentFlingRunnable);
        }

        public void OnScale(float scaleFactor, float focusX, float focusY)
        {
            var scale = GetScale();
            // At or above the largest zoom only shrinking is let through, and at or below the
            // smallest only growing. One step can still carry the scale past a limit, after which
            // further steps can only move it back.
            if ((scale < PhotoViewConstants.DEFAULT_MAX_SCALE || scaleFactor < 1f)
                && (scale > PhotoViewConstants.DEFAULT_MIN_SCALE || scaleFactor > 1f))
            {
                suppMatrix.PostScale(scaleFactor, scaleFactor, focusX, focusY);
                CheckAndDisplayMatrix();
            }
        }

        /// <summary>
        /// A pinch that ends below the smallest zoom springs back to it.
        /// </summary>
        public void OnScaleEnd()
        {
            var scale = GetScale();
            if (scale < PhotoViewConstants.DEFAULT_MIN_SCALE)
            {
                var rect = GetDisplayRect();
                // Animates from the current scale back to the smallest, around the centre of the
                // displayed stack.
                layout.Post(new AnimatedZoomRunnable(this, scale, PhotoViewConstants.DEFAULT_MIN_SCALE, rect.CenterX(), rect.CenterY()));
            }
        }

        private void CancelFling()
        {
            currentFlingRunnable?.cancelFling();
            currentFlingRunnable = null;
            if (layout != null)
                layout.IsFling = false;
        }

        /// <summary>
        /// The parent's size once it is laid out, otherwise the layout's MinScale size.
        /// </summary>
        private int VisibleWidth => (layout.Parent as View)?.Width > 0 ? ((View)layout.Parent).Width : layout.MinScaleWidth;

        private int VisibleHeight => (layout.Parent as View)?.Height > 0 ? ((View)layout.Parent).Height : layout.MinScaleHeight;

        public float GetScale()
        {
            suppMatrix.GetValues(matrixValues);
            // Only the X scale is read; PostScale here always uses one factor for both axes.
            return matrixValues[Matrix.MscaleX];
        }

        public Matrix GetDrawMatrix()
        {
            drawMatrix.Set(suppMatrix);
            return drawMatrix;
        }

        /// <summary>
        /// The whole page stack in screen coordinates.
        /// </summary>
        public RectF GetDisplayRect()
        {
            // The stack counts as at least the layout's own size, or its MaxScale size where that
            // is larger.
            var rect = new RectF(0, 0, Math.Max(layout.MaxScaleWidth, layout.Width), Math.Max(layout.MaxScaleHeight, layout.Height));
            GetDrawMatrix().MapRect(rect);
            return rect;
        }

        public void SetViewMatrix(Matrix matrix)
        {
            // Copied, because GetDrawMatrix returns a shared instance.
            layout.TransformMatrix = new Matrix(matrix);
        }

        public Matrix GetDisplayMatrix()
        {
            return new Matrix(GetDrawMatrix());
        }

        public void SetDisplayMatrix(Matrix matrix)
        {
            suppMatrix.Set(matrix);
            CheckAndDisplayMatrix();
        }

        public void CheckAndDisplayMatrix()
        {
            CheckMatrixBounds();
            SetViewMatrix(GetDrawMatrix());
        }

        /// <summary>
        /// Content smaller than the screen sits at its top left; larger content may not be pulled
        /// away from an edge.
        /// </summary>
        private void CheckMatrixBounds()
        {
            var rect = GetDisplayRect();
            float deltaX = 0, deltaY = 0;
            int viewWidth = VisibleWidth, viewHeight = VisibleHeight;

            // Example: a view 800 high with content 600 high at top 50 gives -50, pinning the top;
            // content 2000 high whose bottom is at 700 gives 100, pulling the bottom down to the
            // edge.
            if (rect.Height() <= viewHeight || rect.Top > 0)
                deltaY = -rect.Top;
            else if (rect.Bottom < viewHeight)
                deltaY = viewHeight - rect.Bottom;

            if (rect.Width() <= viewWidth || rect.Left > 0)
                deltaX = -rect.Left;
            else if (rect.Right < viewWidth)
                deltaX = viewWidth - rect.Right;

            // The correction goes into suppMatrix itself, so later gestures start from the clamped
            // state.
            suppMatrix.PostTranslate(deltaX, deltaY);
        }

        public void CleanUp()
        {
            CancelFling();
            layout?.SetOnTouchListener(null);
            scaleDragDetector?.Dispose();
            scaleDragDetector = null;
            SingleTapHandler = null;
            layout = null;
        }

        protected override void Dispose(bool disposing)
        {
            // CleanUp runs only on the managed dispose path.
            if (disposing)
                CleanUp();
            base.Dispose(disposing);
        }
    }
}
