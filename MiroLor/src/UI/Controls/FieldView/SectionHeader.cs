/*
 * A TextView styled as a section divider, with fixed text and background colours, a 14sp text size
 * and padding. It is made non-focusable, non-clickable and disabled. Each of its three
 * constructors runs the same init.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace MiroLor.UI.Controls.FieldView
{
    public class SectionHeader : TextView
    {
        public SectionHeader(Context context) : base(context)
        {
            init();
        }

        public SectionHeader(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        public SectionHeader(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            init();
        }

        private void init()
        {
            SetTextColor(Android.Graphics.Color.ParseColor("#767676"));
            SetBackgroundColor(Android.Graphics.Color.ParseColor("#F6F6F6"));

            // GetDimension already returns pixels, so the size is set in Px to avoid converting it
            // a second time.
            SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TEXT_SIZE_14sp));

            Clickable = false;

            // Padding is in raw pixels: 20 left and right, 30 above and below.
            SetPadding(20, 30, 20, 30);
            Focusable = false;
            Enabled = false;
            // The view is disabled, so a tap does not reach this empty handler.
            this.Click += (s, e) => { };
        }
    }
}
