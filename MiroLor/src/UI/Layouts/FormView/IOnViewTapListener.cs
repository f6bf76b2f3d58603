using Android.Views;

namespace MiroLor.UI.Layouts.FormView
{
	/// <summary>
	/// A callback to be invoked when the ImageView is tapped with a single
	/// tap.
	/// </summary>
	public interface IOnViewTapListener
	{
		/// <summary>
		/// A callback to receive where the user taps on a ImageView. You will only receive a callback if
		/// the user taps on the actual ImageView, tapping on 'whitespace' will be ignored.
		/// </summary>
		/// <param name="view">- View the user tapped.</param>
		/// <param name="x">where the user tapped from the left of the View.</param>
		/// <param name="y"> where the user tapped from the top of the View.</param>
		void OnViewTap(View view, float x, float y);
	}
}
