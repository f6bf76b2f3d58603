/*
 * Extends EclairGestureDetector with a platform ScaleGestureDetector so that pinch gestures reach
 * the same listener as other gestures. Each touch event goes to the scale detector first and then
 * to the base detector. Scale steps are passed on as a factor with a focus point. Any access to a
 * disposed detector is logged and rethrown.
 */
using Android.Views;
using Android.Content;
using MiroLor.UI.Tools;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Layouts.FormView
{
    public class ScaledGestureDetector : EclairGestureDetector, ScaleGestureDetector.IOnScaleGestureListener
    {
        ScaleGestureDetector detector;

        public ScaledGestureDetector(Context context, IOnGestureListener listener) : base(context)
        {
            detector = new ScaleGestureDetector(context, this);
            SetOnGestureListener(listener);
        }
        /// <summary>
        /// Rejects NaN or infinite factors by returning false; Android then keeps accumulating the
        /// scale until a step is reported as handled.
        /// </summary>
        public bool OnScale(ScaleGestureDetector detector)
        {
            try
            {
                if (detector == null)
                {
                    return false;
                }
                var scaleFactor = detector?.ScaleFactor ?? 1;
                if (float.IsNaN(scaleFactor) || float.IsInfinity(scaleFactor))
                    return false;
                listener.OnScale(scaleFactor, detector.FocusX, detector.FocusY);
                return true;
            }
            catch (System.ObjectDisposedException ex)
            {
                Logger.LogException("GestureDetector attempted to access disposed detector in OnScale.   Android lifecycle issue.", ex);
                throw;
            }
        }
        /// <summary>
        /// Returning true lets the scale detector continue with the gesture.
        /// </summary>
        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            return true;
        }
        public void OnScaleEnd(ScaleGestureDetector detector)
        {
            listener.OnScaleEnd();
        }
        /// <summary>
        /// False when there is no detector, as after Dispose.
        /// </summary>
        public override bool IsScaling
        {
            get
            {
                try
                {
                    return (detector?.IsInProgress) ?? false;
                }
                catch (System.ObjectDisposedException ex)
                {
                    Logger.LogException("GestureDetector attempted to access disposed detector in IsScaling.   Android lifecycle issue.", ex);
                    throw;
                }
            }
        }
        public override bool onTouchEvent(MotionEvent ev)
        {
            try
            {
                detector?.OnTouchEvent(ev);
            }
            catch (System.ObjectDisposedException ex)
            {
                Logger.LogException("GestureDetector attempted to access disposed detector in onTouchEvent.   Android lifecycle issue.", ex);
                throw;
            }

            //this needs to be at the bottom or else it cuts off TouchEvents
            return base.onTouchEvent(ev);
        }

        /// <summary>
        /// The scale detector is released whatever the value of the disposing flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            detector?.Dispose();
            detector = null;
            base.Dispose(disposing);
        }
    }
}
