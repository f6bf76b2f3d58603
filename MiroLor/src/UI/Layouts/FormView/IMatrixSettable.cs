using Android.Graphics;

namespace MiroLor.UI.Layouts.FormView
{
	public interface IMatrixSettable
	{
		/// <summary>
		/// Gets a value indicating whether the current view has been flung
		/// </summary>
		/// <value><c>true</c> if this instance is fling; otherwise, <c>false</c>.</value>
		bool IsFling { get; set; }

		/// <summary>
		/// Transform applied to the content; scale limits are kept separately for width and height.
		/// </summary>
		Matrix TransformMatrix { get; set; }

		int MaxScaleWidth { get; set; }

		int MinScaleWidth { get; set; }

		int MaxScaleHeight { get; set; }

		int MinScaleHeight { get; set; }
	}
}
