using Android.Graphics;
using Android.Views;
using Android.Views.Animations;

namespace MiroLor.UI.Layouts.FormView
{
    /// <summary>
    /// What the zoom and fling animations need of the view they move: its drawn bounds, its
    /// zoom, and the matrix they change.
    /// </summary>
    public interface IPhotoView
    {
        RectF GetDisplayRect();

        View GetView();

        /// <summary>
        /// The user's zoom and scroll on top of the view's base matrix.
        /// </summary>
        Matrix SuppMatrix { get; }

        Matrix GetDrawMatrix();

        void SetViewMatrix(Matrix matrix);

        float GetScale();

        /// <summary>
        /// Keeps the zoom and scroll within the content, then shows the result.
        /// </summary>
        void CheckAndDisplayMatrix();

        int ZoomDuration { get; }

        IInterpolator Interpolator { get; }

        View.IOnLongClickListener OnLongClickListener { get; }
    }
}
