/*
 * A spacer view at least 15 pixels tall, set neither clickable nor enabled, with all three
 * constructors sharing the same setup in init.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI.Controls.FieldView
{
    public class MarginView:View
    {
        public MarginView(Context context):base(context)
        {
            init();
        }

        public MarginView(Context context, IAttributeSet attrs):base(context,attrs)
        {
            init();
        }

        public MarginView (Context context, IAttributeSet attrs, int defStyle):base(context,attrs,defStyle)
        {
            init();
        }

        private void init()
        {
            // SetMinimumHeight takes pixels, so the gap's physical size varies with screen
            // density.
            SetMinimumHeight(15);

            Clickable = false;
            Enabled = false;

            Click+=MarginView_Click;
        }

        void MarginView_Click(object sender, EventArgs e)
        {

        }
    }
}
