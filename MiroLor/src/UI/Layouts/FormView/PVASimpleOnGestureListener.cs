/*
 * Passes a detected long press to the photo view's long-click listener, if one is set, handing it
 * the view itself; PV is dereferenced, so it must be set first.
 */
using Android.Views;

namespace MiroLor.UI.Layouts.FormView
{
    public class PVASimpleOnGestureListener : Android.Views.GestureDetector.SimpleOnGestureListener
    {
        public IPhotoView PV { get; set; }
        public override void OnLongPress(MotionEvent e)
        {
            if (PV.OnLongClickListener != null)
            {
                PV.OnLongClickListener.OnLongClick(PV.GetView());
            }
        }
    }
}
