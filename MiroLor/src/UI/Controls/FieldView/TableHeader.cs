/*
 * A TextView styled as a table heading, with bold black text at 13sp and vertical padding. It is
 * made non-focusable, non-clickable and disabled. Each of its three constructors runs the same
 * init.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace MiroLor.UI.Controls.FieldView
{
    public class TableHeader : TextView
    {
        public TableHeader(Context context) : base(context)
        {
            init();
        }

        public TableHeader(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        public TableHeader(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            init();
        }

        void init()
        {
            // GetDimension already returns pixels, so the size is set in Px.
            SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TEXT_SIZE_13sp));
            // Raw pixels: 20 above and 10 below, with none at the sides.
            SetPadding(0, 20, 0, 10);

            Clickable = false;
            SetTextColor(Color.ParseColor("#000000"));
            Focusable = false;
            Enabled = false;
            // The view is disabled, so a tap does not reach this empty handler.
            this.Click += (s, e) => { };
            SetTypeface(this.Typeface, TypefaceStyle.Bold);
        }
    }
}
