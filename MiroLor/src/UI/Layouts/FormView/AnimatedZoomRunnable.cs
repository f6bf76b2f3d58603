/*
 * Animates a zoom from the current scale to a target scale around a focal point, one animation
 * frame per run. Each Run works out the eased scale for the elapsed time and applies only its
 * ratio to the view's current scale through PostScale, then posts itself again until the
 * interpolation reaches 1.
 */
using Android.Views;
using System;
using System.Linq;

namespace MiroLor.UI.Layouts.FormView
{
    public class AnimatedZoomRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        // These are 'postScale' values, means they're compounded each iteration
        float mZoomStart, mZoomEnd;
        float focalX, focalY;
        long mStartTime;
        IPhotoView pva;

        public AnimatedZoomRunnable(IPhotoView pva, float currentZoom, float targetZoom, float focalX, float focalY)
        {
            mZoomStart = currentZoom;
            mZoomEnd = targetZoom;
            this.focalX = focalX;
            this.focalY = focalY;
            // Start time in milliseconds, measured on the same clock that interpolate reads.
            mStartTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            this.pva = pva;
        }

        public void Run()
        {
            View imageView = pva.GetView();

            if (imageView == null)
            {
                return;
            }

            float t = interpolate();
            float scale = mZoomStart + (t * (mZoomEnd - mZoomStart));
            // Dividing by the current scale turns the absolute target into a relative step: from 1
            // to 2 at t=0.5 the scale is 1.5, and a view at 1.2 gets deltaScale 1.25.
            float deltaScale = scale / pva.GetScale();
            pva.SuppMatrix.PostScale(deltaScale, deltaScale, focalX, focalY);
            pva.CheckAndDisplayMatrix();

            // We haven't hit our target scale yet, so post ourselves again
            if (t < 1f)
                Compat.PostOnAnimation(imageView, this);
        }

        private float interpolate()
        {
            // Elapsed fraction of ZoomDuration, capped at 1 so later frames do not overshoot and
            // the reposting can stop.
            float t = 1f * ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - mStartTime) / pva.ZoomDuration;
            t = Math.Min(1f, t);
            t = pva.Interpolator.GetInterpolation(t);
            return t;
        }
    }
}
