// Stand-in for the FlowLayout Android binding (org.apmem.tools.layouts; no registry serves it):
// children are placed left to right, with their margins, wrapping to a new line at the width.
using Android.Content;
using Android.Views;

namespace Apmem
{
    public class FlowLayout : ViewGroup
    {
        public FlowLayout(Context context) : base(context) { }

        public FlowLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        /// <summary>
        /// This stub has no OnMeasure, so it never measures its children, unlike the library's
        /// FlowLayout, which measures them before layout.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int width = r - l - PaddingRight;
            int x = PaddingLeft, y = PaddingTop, lineHeight = 0;
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;
                var margins = child.LayoutParameters as MarginLayoutParams;
                int left = margins?.LeftMargin ?? 0, top = margins?.TopMargin ?? 0, right = margins?.RightMargin ?? 0, bottom = margins?.BottomMargin ?? 0;
                int w = child.MeasuredWidth, h = child.MeasuredHeight;
                if (x > PaddingLeft && x + left + w + right > width)
                {
                    x = PaddingLeft;
                    y += lineHeight;
                    lineHeight = 0;
                }
                child.Layout(x + left, y + top, x + left + w, y + top + h);
                x += left + w + right;
                lineHeight = System.Math.Max(lineHeight, top + h + bottom);
            }
        }
    }
}
