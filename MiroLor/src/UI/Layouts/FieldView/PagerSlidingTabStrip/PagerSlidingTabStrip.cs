using System;
using Android.Content;
using Android.Widget;

namespace MiroLor.UI.Layouts.FieldView.PagerSlidingTabStrip
{
    /// <summary>
    /// The strip of tabs over a pager that an ITabProvider builds its tab views for.
    /// </summary>
    public class PagerSlidingTabStrip : HorizontalScrollView
    {
        public PagerSlidingTabStrip(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Tells which tab of the strip changed or must be rebuilt.
    /// </summary>
    public class TabUpdateEventArgs : EventArgs
    {
        public TabUpdateEventArgs(int position)
        {
            Position = position;
        }

        public int Position { get; }
    }
}
