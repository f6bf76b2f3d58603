/*
 * Receives a detector's gestures: drag deltas, fling start and velocity, and scale factor with its
 * focus point.
 */
namespace MiroLor.UI.Layouts.FormView
{
	/// <summary>
	/// The interface for IndicateGestureDetector.
	/// </summary>
	public interface IOnGestureListener
	{
		void OnDrag(float dx, float dy);
		void OnFling(float startX, float startY, float velocityX, float velocityY);
		void OnScale(float scaleFactor, float focusX, float focusY);

		void OnScaleEnd();
	}
}
