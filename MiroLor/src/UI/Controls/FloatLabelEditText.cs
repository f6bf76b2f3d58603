using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI.Tools
{
    /// <summary>
    /// An EditText with its hint as a label above it: the label shows once the box holds text,
    /// so the field's name stays visible after it is filled in.
    /// </summary>
    public class FloatLabelEditText : LinearLayout
    {
        public FloatLabelEditText(Context context) : base(context)
        {
            // All three constructors go through Init, so the view is complete whether it is built
            // in code or inflated from a layout.
            Init(context);
        }

        public FloatLabelEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public FloatLabelEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context);
        }

        public TextView HintText { get; private set; }

        public EditText EditText { get; private set; }

        private void Init(Context context)
        {
            Orientation = Orientation.Vertical;
            HintText = new TextView(context);
            EditText = new EditText(context);
            AddView(HintText, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            AddView(EditText, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            // The label follows every change to the text, including typing.
            EditText.TextChanged += (s, e) => UpdateLabel();
            // Run once here, so an empty box starts without the label.
            UpdateLabel();
        }

        public string Hint
        {
            get { return HintText.Text; }
            set
            {
                HintText.Text = value;
                // The text is set on both views: the box shows it as a placeholder while empty,
                // and the label shows it once there is text.
                EditText.Hint = value;
            }
        }

        public string Text
        {
            get { return EditText.Text; }
            set
            {
                EditText.Text = value;
                UpdateLabel();
            }
        }

        private void UpdateLabel()
        {
            // Invisible, not Gone, keeps the label's space, so the box does not move when the
            // label appears.
            HintText.Visibility = string.IsNullOrEmpty(EditText.Text) ? ViewStates.Invisible : ViewStates.Visible;
        }
    }
}
