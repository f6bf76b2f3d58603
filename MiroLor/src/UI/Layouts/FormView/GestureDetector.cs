using Android.Content;
using Android.Views;

namespace MiroLor.UI.Layouts.FormView
{
	/// <summary>
	/// Detects drag, fling and scale gestures and reports them to a listener.
	/// </summary>
	public interface GestureDetector
	{
		/// <summary>
		/// Pass each touch event here; true means the event was handled, as in Android.
		/// </summary>
		bool onTouchEvent(MotionEvent ev);

		/// <summary>
		/// Return whether the user is currently in the process of scaling.
		/// </summary>
		/// <returns>true if currently scaling; false if not</returns>
		bool IsScaling { get; }

		void SetOnGestureListener(IOnGestureListener listener);
	}
}
