// Stand-in for the MaterialChipView Android binding (com.robertlevonyan.views.chip; no registry
// serves it): a chip shows its text and, when closable, a close icon whose tap raises Close.
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MaterialChipView
{
    public class Chip : LinearLayout
    {
        private readonly TextView text;
        private readonly ImageButton closeIcon;

        public Chip(Context context) : base(context)
        {
            text = new TextView(context);
            closeIcon = new ImageButton(context) { Visibility = ViewStates.Gone };
            closeIcon.Click += (sender, e) => Close?.Invoke(this, EventArgs.Empty);
            AddView(text);
            AddView(closeIcon);
        }

        public event EventHandler Close;

        public string ChipText
        {
            get => text.Text;
            set => text.Text = value;
        }

        public bool Closable
        {
            get => closeIcon.Visibility == ViewStates.Visible;
            set => closeIcon.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>The chip's colour as 0xAARRGGBB.</summary>
        public int BackgroundColor
        {
            get => (Background as Android.Graphics.Drawables.ColorDrawable)?.Color ?? 0;
            set => SetBackgroundColor(new Android.Graphics.Color(value));
        }
    }
}
