using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace MiroLor.UI.Tools
{
    /// <summary>
    /// A bitmap drawable that counts how many views show it and whether a cache keeps it, and
    /// frees the bitmap once neither holds it any more.
    /// </summary>
    public class RecyclingBitmapDrawable : BitmapDrawable
    {
        private int cacheRefCount;
        private int displayRefCount;
        private bool hasBeenDisplayed;

        public RecyclingBitmapDrawable(Resources res, Bitmap bitmap) : base(res, bitmap)
        {
        }

        public void SetIsDisplayed(bool isDisplayed)
        {
            lock (this)
            {
                if (isDisplayed)
                {
                    displayRefCount++;
                    hasBeenDisplayed = true;
                }
                else
                {
                    displayRefCount--;
                }
            }
            CheckState();
        }

        public void SetIsCached(bool isCached)
        {
            lock (this)
            {
                if (isCached)
                    cacheRefCount++;
                else
                    cacheRefCount--;
            }
            CheckState();
        }

        private void CheckState()
        {
            lock (this)
            {
                // A bitmap that was never shown is kept, so a picture decoded ahead is not lost.
                if (cacheRefCount <= 0 && displayRefCount <= 0 && hasBeenDisplayed && Bitmap != null && !Bitmap.IsRecycled)
                {
                    Bitmap.Recycle();
                }
            }
        }
    }
}
