using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace MiroLor.UI.Tools
{
    /// <summary>
    /// An ImageView that tells a RecyclingBitmapDrawable when it starts and stops showing it, and
    /// holds the way to cancel the decode of the picture it waits for.
    /// </summary>
    public class RecyclingImageView : ImageView
    {
        public RecyclingImageView(Context context) : base(context)
        {
        }

        public RecyclingImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Stops the load of the picture this view waits for; set by whoever starts the load.
        /// </summary>
        public Action CancelLoad { get; set; } = () => { };

        public override void SetImageDrawable(Drawable drawable)
        {
            var previous = Drawable;
            base.SetImageDrawable(drawable);
            NotifyDrawable(drawable, true);
            NotifyDrawable(previous, false);
        }

        protected override void OnDetachedFromWindow()
        {
            SetImageDrawable(null);
            base.OnDetachedFromWindow();
        }

        private static void NotifyDrawable(Drawable drawable, bool isDisplayed)
        {
            if (drawable is RecyclingBitmapDrawable recycling)
            {
                recycling.SetIsDisplayed(isDisplayed);
            }
            else if (drawable is LayerDrawable layers)
            {
                for (int i = 0; i < layers.NumberOfLayers; i++)
                    NotifyDrawable(layers.GetDrawable(i), isDisplayed);
            }
        }
    }
}
