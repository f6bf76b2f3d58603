using Android.Views;

namespace MiroLor.UI.Layouts.FormView
{
    public static class Compat
    {
        private const int SIXTY_FPS_INTERVAL = 1000 / 60;

        /// <summary>
        /// Runs the step of an animation with the next frame.
        /// </summary>
        public static void PostOnAnimation(View view, Java.Lang.IRunnable runnable)
        {
            view.PostDelayed(runnable, SIXTY_FPS_INTERVAL);
        }
    }
}
