/*
 * Frame layout that drops keyboard focus when the user touches outside the focused child, hiding
 * the soft keyboard and taking focus onto itself. ClearFocusFromChildren does the same on demand.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace MiroLor.UI.Fragments
{
    public class FieldViewUnderLay : FrameLayout
    {
        public FieldViewUnderLay(Context context) : base(context)
        {
        }

        public FieldViewUnderLay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FieldViewUnderLay(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Checks only the Down of each gesture and still passes every event on, so the touched
        /// view handles the touch as usual.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                var focused = FindFocus();
                if (focused != null)
                {
                    var bounds = new Rect();
                    focused.GetGlobalVisibleRect(bounds);
                    // Raw screen coordinates are compared with the focused view's on-screen
                    // visible rectangle.
                    if (!bounds.Contains((int)e.RawX, (int)e.RawY))
                        ReleaseFocus(focused);
                }
            }

            return base.DispatchTouchEvent(e);
        }

        public void ClearFocusFromChildren()
        {
            var focused = FindFocus();
            if (focused != null)
                ReleaseFocus(focused);
        }

        /// <summary>
        /// After clearing the focus and hiding the keyboard, the layout requests focus for itself.
        /// </summary>
        private void ReleaseFocus(View focused)
        {
            focused.ClearFocus();
            var inputManager = Context.GetSystemService(Context.InputMethodService).JavaCast<InputMethodManager>();
            inputManager.HideSoftInputFromWindow(WindowToken, HideSoftInputFlags.None);
            RequestFocus();
        }
    }
}
