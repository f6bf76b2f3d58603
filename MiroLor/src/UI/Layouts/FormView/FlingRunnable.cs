/*
 * Drives a fling of a zoomed page view by feeding a scroller's positions into the view's
 * supplementary matrix, one animation frame at a time. fling derives the scroll bounds from the
 * displayed rectangle and starts the scroller. Run translates by the change since the previous
 * frame and posts itself again while the scroller is still moving. cancelFling forces the scroller
 * to finish, so the next Run ends the fling.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using System;

namespace MiroLor.UI.Layouts.FormView
{
    public class FlingRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        private ScrollerProxy scroller;
        IPhotoView pva;
        /// <summary>
        /// Last scroller position applied, so each frame translates only by the difference.
        /// </summary>
        private int mCurrentX, mCurrentY;

        public FlingRunnable(IPhotoView pva, Context context)
        {
            this.pva = pva;
            scroller = ScrollerProxy.GetScroller(context);
        }

        internal void fling(int viewWidth, int viewHeight, int velocityX, int velocityY)
        {
            RectF rect = pva.GetDisplayRect();
            if (null == rect)
            {
                return;
            }

            // The scroll offset is the negated left edge: content whose rect starts at -300 is
            // scrolled 300 px.
            int startX = (int)Math.Round(-rect.Left);

            int minX, maxX;
            // Content wider than the view can scroll from 0 to the overflow, e.g. 1500 px in a
            // 1000 px view gives 0 to 500; otherwise min and max equal the start, which locks that
            // axis.
            if (viewWidth < rect.Width())
            {
                minX = 0;
                maxX = (int)Math.Round(rect.Width() - viewWidth);
            }
            else
            {
                minX = maxX = startX;
            }

            int startY = (int)Math.Round(-rect.Top);

            int minY, maxY;
            if (viewHeight < rect.Height())
            {
                minY = 0;
                maxY = (int)Math.Round(rect.Height() - viewHeight);
            }
            else
            {
                minY = maxY = startY;
            }

            mCurrentX = startX;
            mCurrentY = startY;

            // No fling is started when both axes already sit at their maximum offset.
            if (startX != maxX || startY != maxY)
            {
                scroller.Fling(startX, startY, velocityX, velocityY, minX, maxX, minY, maxY, 0, 0);
            }
        }

        public void Run()
        {
            if (scroller.IsFinished)
            {
                // Posts still queued after a finish or cancelFling return here; the pages the fling
                // stopped on are on screen again, and take taps.
                if (pva.GetView() is IMatrixSettable layout && layout.IsFling)
                {
                    layout.IsFling = false;
                    pva.SetViewMatrix(pva.GetDrawMatrix());
                }
                return; // remaining post that should not be handled
            }

            View view = pva.GetView();

            if (null != view)
            {
                // A false result means the scroll is done; the runnable then stops reposting, and
                // the IsFinished branch does the cleanup on a later post.
                if (scroller.ComputeScrollOffset())
                {
                    int newX = scroller.CurrX;
                    int newY = scroller.CurrY;

                    // The translation is old minus new because scroller positions are offsets, the
                    // negation of where the content sits.
                    pva.SuppMatrix.PostTranslate((float)(mCurrentX - newX), (float)(mCurrentY - newY));
                    pva.SetViewMatrix(pva.GetDrawMatrix());

                    mCurrentX = newX;
                    mCurrentY = newY;

                    // Post On animation
                    Compat.PostOnAnimation(view, this);
                }
            }
        }

        internal void cancelFling()
        {
            scroller.ForceFinished(true);
        }
    }
}
