using Android.Views;

namespace MiroLor.UI.Layouts.FormView
{
	/// <summary>
	/// A callback to be invoked when the Photo is tapped with a single
	/// tap.
	/// </summary>
	public interface IOnPhotoTapListener
	{
		/// <summary>
		/// A callback to receive where the user taps on a photo. You will only receive a callback if
		/// the user taps on the actual photo, tapping on 'whitespace' will be ignored.
		/// </summary>
		/// <param name="view">- ImageView the user tapped.</param>
		/// <param name="x">where the user tapped from the of the Drawable, as percentage of the Drawable width.</param>
		/// <param name="y">where the user tapped from the top of the Drawable, as percentage of the Drawable height.</param>
		void OnPhotoTap(View view, float x, float y);
	}
}
