using Android.Graphics;

namespace MiroLor.UI.Layouts.FormView
{
	/// <summary>
	/// Callback for when the matrix has changed
	/// </summary>
	public interface IOnMatrixChangedListener
	{
		/// <summary>
		/// Callback for when the matrix has changed
		/// </summary>
		/// <param name="rect"></param>
		void OnMatrixChanged(RectF rect);
	}
}
