// Stand-in for the Android.Widget binding of Mono.Android: text views that keep their text and
// raise the text-change events, buttons, check boxes, images, the layouts, adapters and the list
// views that make their item views through their adapter (MakeItemViews, which a host calls for
// the items it shows), pickers and toasts. No look and feel: what a widget shows is its state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        private readonly Drawable[] compoundDrawables = new Drawable[4];
        private string text = "";
        private IInputFilter[] filters = Array.Empty<IInputFilter>();

        public TextView(Context context) : base(context) { }

        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public TextView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public class EditorActionEventArgs : EventArgs, IHandled
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public Android.Views.InputMethods.ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// Setting the text (the user's typing goes through here too) passes the input filters,
        /// then raises before/on/after text change for the watchers and the events.
        /// </summary>
        public virtual string Text
        {
            get => text;
            set => SetText(value);
        }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new SpannableString(text);
            set => SetText(value?.ToString());
        }

        public void SetText(string value)
        {
            value ??= "";
            foreach (var filter in filters)
            {
                var filtered = filter.FilterFormatted(new Java.Lang.String(value), 0, value.Length, new SpannableString(""), 0, 0);
                if (filtered != null)
                    value = filtered.ToString();
            }
            string old = text;
            var before = new TextChangedEventArgs(new Java.Lang.String(old), 0, old.Length, value.Length);
            foreach (var watcher in watchers.ToList())
                watcher.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, value.Length);
            BeforeTextChanged?.Invoke(this, before);
            text = value;
            foreach (var watcher in watchers.ToList())
                watcher.OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(value), 0, old.Length, value.Length));
            var editable = new SpannableStringBuilder(value);
            foreach (var watcher in watchers.ToList())
                watcher.AfterTextChanged(editable);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
        }

        public void SetText(int resid) => SetText(Resources.GetString(resid));

        public void SetText(Java.Lang.ICharSequence value, BufferType type) => SetText(value?.ToString());

        public void Append(string value) => SetText(text + value);

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        /// <summary>The user's press of the keyboard's action key (Next, Done…).</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            return Events.RaiseHandled(EditorAction, this, new EditorActionEventArgs(true, actionCode, null));
        }

        public string Hint { get; set; }

        public Java.Lang.ICharSequence HintFormatted
        {
            get => Hint == null ? null : new Java.Lang.String(Hint);
            set => Hint = value?.ToString();
        }

        public string Error { get; set; }

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public Color CurrentHintTextColor { get; private set; } = Color.Gray;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;

        public float TextSize { get; set; } = 14f;

        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
            TextSize = Android.Util.TypedValue.ApplyDimension(unit, size, Resources?.DisplayMetrics ?? new Android.Util.DisplayMetrics());
        }

        public Typeface Typeface { get; set; }

        public TypefaceStyle TypefaceStyle { get; private set; }

        public void SetTypeface(Typeface tf) => Typeface = tf;

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public PaintFlags PaintFlags { get; set; }

        public TextPaint Paint { get; } = new TextPaint();

        public int MaxLines { get; set; } = int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

        public void SetSingleLine() => SetSingleLine(true);

        public int LineCount => MaxLines == 1 || string.IsNullOrEmpty(text) ? 1 : text.Split('\n').Length;

        public float LineSpacingExtra { get; private set; }

        public float LineSpacingMultiplier { get; private set; } = 1f;

        public void SetLineSpacing(float add, float mult)
        {
            LineSpacingExtra = add;
            LineSpacingMultiplier = mult;
        }

        /// <summary>
        /// Only the maximum is set here, unlike Android, where SetLines fixes both the minimum and
        /// the maximum line count.
        /// </summary>
        public void SetLines(int lines) => MaxLines = lines;

        public void SetHeight(int pixels)
        {
            SetMinimumHeight(pixels);
            MaxHeight = pixels;
        }

        public int MaxHeight { get; private set; } = int.MaxValue;

        public int Length() => text.Length;

        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public void SetFilters(IInputFilter[] inputFilters) => filters = inputFilters ?? Array.Empty<IInputFilter>();

        public IInputFilter[] GetFilters() => filters;

        public int CompoundDrawablePadding { get; set; }

        public Drawable[] GetCompoundDrawables() => (Drawable[])compoundDrawables.Clone();

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            compoundDrawables[0] = left;
            compoundDrawables[1] = top;
            compoundDrawables[2] = right;
            compoundDrawables[3] = bottom;
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            // Only the resource ids are kept here and the four drawables become null, so
            // GetCompoundDrawables then gives nulls. Android loads each drawable from its resource
            // instead.
            SetCompoundDrawables(null, null, null, null);
            CompoundDrawableResources = new[] { left, top, right, bottom };
        }

        /// <summary>The drawable resources last set on the four sides (left, top, right, bottom).</summary>
        internal int[] CompoundDrawableResources { get; private set; } = new int[4];

        public bool Editable { get; protected set; }

        /// <summary>As Android: as the spec allows, the text's (else the hint's) width and its lines' height (one at least), with the padding.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            string shown = text.Length == 0 ? Hint ?? "" : text;
            Paint.TextSize = TextSize;
            int width = ResolveSize(Math.Max(MinimumWidth, (int)Math.Ceiling(Paint.MeasureText(shown)) + PaddingLeft + PaddingRight), widthMeasureSpec);
            var layout = new StaticLayout(shown, Paint, Math.Max(1, width - PaddingLeft - PaddingRight), Android.Text.Layout.Alignment.AlignNormal, LineSpacingMultiplier, LineSpacingExtra, false);
            int lines = Math.Max(layout.Height, (int)Math.Ceiling(Paint.FontSpacing));
            SetMeasuredDimension(width, ResolveSize(Math.Max(MinimumHeight, lines + PaddingTop + PaddingBottom), heightMeasureSpec));
        }

        /// <summary>The text (else the hint, in the hint colour) in lines within the padding, from the top.</summary>
        protected override void OnDraw(Canvas canvas)
        {
            bool hint = text.Length == 0;
            string shown = TransformationMethod is Android.Text.Method.PasswordTransformationMethod ? new string('•', text.Length) : hint ? Hint ?? "" : text;
            if (shown.Length == 0)
                return;
            Paint.TextSize = TextSize;
            Paint.Color = hint ? CurrentHintTextColor : CurrentTextColor;
            Paint.SetTypeface(Typeface);
            var alignment = (Gravity & GravityFlags.CenterHorizontal) == GravityFlags.CenterHorizontal ? Android.Text.Layout.Alignment.AlignCenter : Android.Text.Layout.Alignment.AlignNormal;
            var layout = new StaticLayout(shown, Paint, Math.Max(1, Width - PaddingLeft - PaddingRight), alignment, LineSpacingMultiplier, LineSpacingExtra, false);
            canvas.Save();
            canvas.Translate(PaddingLeft, PaddingTop);
            layout.Draw(canvas);
            canvas.Restore();
        }

        public override string ToString() => text;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Init();
        }

        public EditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public EditText(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        protected EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            Editable = true;
            Focusable = true;
            FocusableInTouchMode = true;
        }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > Text.Length)
                throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({start} ... {stop}) ends beyond length {Text.Length}");
            SelectionStart = start;
            SelectionEnd = stop;
        }

        public void SelectAll() => SetSelection(0, Text.Length);
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }

        public AutoCompleteTextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
        }

        public Button(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            Focusable = true;
        }

        public Button(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Clickable = true;
            Focusable = true;
        }

        protected Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public CompoundButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public CompoundButton(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected CompoundButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        private IOnCheckedChangeListener checkedChangeListener;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => checkedChangeListener = listener;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                checkedChangeListener?.OnCheckedChanged(this, value);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this, value);
            }
        }

        public void SetChecked(bool value) => Checked = value;

        public virtual void Toggle() => Checked = !Checked;

        public Android.Content.Res.ColorStateList ButtonTintList { get; set; }

        /// <summary>As Android: a click toggles the button, then the click handlers run.</summary>
        public override bool PerformClick()
        {
            if (!Enabled)
                return false;
            Toggle();
            base.PerformClick();
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }

        public CheckBox(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public CheckBox(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected CheckBox(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }

        public Switch(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        public RadioButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A radio button is checked by a click, never unchecked by one.</summary>
        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public ImageView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected ImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Matrix = new ScaleType("MATRIX");
            public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
            public static readonly ScaleType FitStart = new ScaleType("FIT_START");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType FitEnd = new ScaleType("FIT_END");
            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");

            private readonly string name;

            private ScaleType(string name)
            {
                this.name = name;
            }

            public override string ToString() => name;
        }

        public Drawable Drawable { get; private set; }

        /// <summary>The drawable resource last set, 0 when the image came from elsewhere.</summary>
        internal int ImageResource { get; private set; }

        public ScaleType GetScaleType() => scaleType;

        private ScaleType scaleType = ScaleType.FitCenter;

        public virtual void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;

        public Android.Graphics.Matrix ImageMatrix { get; set; } = new Android.Graphics.Matrix();

        public virtual void SetImageResource(int resId)
        {
            ImageResource = resId;
            // The drawable is not loaded from the resource here, so Drawable stays null and OnDraw
            // draws nothing. Android loads it and shows it.
            Drawable = null;
            Invalidate();
        }

        public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm));

        public virtual void SetImageDrawable(Drawable drawable)
        {
            ImageResource = 0;
            Drawable = drawable;
            Invalidate();
        }

        public void SetImageURI(Android.Net.Uri uri) => SetImageBitmap(BitmapFactory.DecodeFile(new System.Uri(uri.ToString()).LocalPath));

        protected override void OnDraw(Canvas canvas) => Drawable?.Draw(canvas);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
        }

        public ImageButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            Focusable = true;
        }

        protected ImageButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public ProgressBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>
        /// Any value is kept as given here. Android clamps the progress to the range 0 to Max.
        /// </summary>
        public int Progress { get; set; }

        public int Max { get; set; } = 100;

        public bool Indeterminate { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public FrameLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected FrameLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        /// <summary>As large as its largest child (with padding), unless the spec is exact.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            var shown = Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => c.Visibility != ViewStates.Gone).ToList();
            SetMeasuredDimension(ResolveSize(shown.Select(c => c.MeasuredWidth).DefaultIfEmpty(0).Max() + PaddingLeft + PaddingRight, widthMeasureSpec),
                ResolveSize(shown.Select(c => c.MeasuredHeight).DefaultIfEmpty(0).Max() + PaddingTop + PaddingBottom, heightMeasureSpec));
        }

        /// <summary>Each child at the top left inside the padding, at its measured size.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Every child goes at the top left here, so the gravity in LayoutParams and any
            // margins are ignored. Android places each child by its gravity and margins.
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility != ViewStates.Gone)
                    child.Layout(PaddingLeft, PaddingTop, PaddingLeft + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
            }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public LinearLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected LinearLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const int Horizontal = 0;
        public const int Vertical = 1;

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public GravityFlags Gravity { get; set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public float WeightSum { get; set; } = -1f;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public LayoutParams(Context c, Android.Util.IAttributeSet attrs) : base(c, attrs) { }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }

        /// <summary>
        /// The children one after another (in the orientation) at the size they ask for; then the
        /// space left is shared among the children with a layout weight, as their weights part it.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            bool vertical = Orientation == Orientation.Vertical;
            var (mainSpec, crossSpec) = vertical ? (heightMeasureSpec, widthMeasureSpec) : (widthMeasureSpec, heightMeasureSpec);
            int mainPadding = vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight, crossPadding = vertical ? PaddingLeft + PaddingRight : PaddingTop + PaddingBottom;
            var shown = Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => c.Visibility != ViewStates.Gone).ToList();
            int used = 0;
            float weights = 0;
            foreach (var child in shown)
            {
                var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
                weights += (lp as LayoutParams)?.Weight ?? 0;
                int main = vertical ? lp.Height : lp.Width;
                if (main == 0 && (lp as LayoutParams)?.Weight > 0)
                    continue;
                // An exact size along stays (Android's rule); else the child takes the size it asks for.
                MeasureAlong(child, vertical, main >= 0 ? MeasureSpec.MakeMeasureSpec(main, MeasureSpecMode.Exactly) : MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), GetChildMeasureSpec(crossSpec, crossPadding, vertical ? lp.Width : lp.Height));
                used += vertical ? child.MeasuredHeight : child.MeasuredWidth;
            }
            int left = Math.Max(0, MeasureSpec.GetSize(mainSpec) - mainPadding - used);
            if (weights > 0 && MeasureSpec.GetMode(mainSpec) != MeasureSpecMode.Unspecified)
            {
                foreach (var child in shown.Where(c => (c.LayoutParameters as LayoutParams)?.Weight > 0))
                {
                    var lp = (LayoutParams)child.LayoutParameters;
                    int share = (int)(left * lp.Weight / (WeightSum > 0 ? WeightSum : weights));
                    int main = vertical ? lp.Height : lp.Width, before = main == 0 ? 0 : vertical ? child.MeasuredHeight : child.MeasuredWidth;
                    MeasureAlong(child, vertical, MeasureSpec.MakeMeasureSpec(before + share, MeasureSpecMode.Exactly), GetChildMeasureSpec(crossSpec, crossPadding, vertical ? lp.Width : lp.Height));
                    used += share;
                }
            }
            int across = shown.Select(c => vertical ? c.MeasuredWidth : c.MeasuredHeight).DefaultIfEmpty(0).Max() + crossPadding;
            int along = used + mainPadding;
            SetMeasuredDimension(ResolveSize(vertical ? across : along, widthMeasureSpec), ResolveSize(vertical ? along : across, heightMeasureSpec));
        }

        static void MeasureAlong(View child, bool vertical, int mainSpec, int crossSpec)
        {
            if (vertical)
                child.Measure(crossSpec, mainSpec);
            else
                child.Measure(mainSpec, crossSpec);
        }

        /// <summary>The children one after another from the padding on, each at its measured size.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Children are packed from the padding here, ignoring the layout's gravity, each
            // child's gravity and margins, all of which Android applies.
            int x = PaddingLeft, y = PaddingTop;
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
                if (Orientation == Orientation.Vertical)
                    y += child.MeasuredHeight;
                else
                    x += child.MeasuredWidth;
            }
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return Orientation == Orientation.Horizontal
                ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
    }

    public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public RelativeLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected RelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            /// <summary>The rules set, with the anchor view's id (-1 for a rule without anchor).</summary>
            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();

            public void AddRule(LayoutRules verb) => Rules[verb] = -1;

            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;

            public void RemoveRule(LayoutRules verb) => Rules.Remove(verb);
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }

        public AbsoluteLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public AbsoluteLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected AbsoluteLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, int x, int y) : base(width, height)
            {
                X = x;
                Y = y;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public int X { get; set; }

            public int Y { get; set; }
        }

        /// <summary>The children as they ask; the layout takes the spec's size.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            // The layout always takes the spec's size here, whatever the children measure.
            // Android's AbsoluteLayout sizes itself to hold its children's right and bottom edges,
            // within the spec.
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        }

        /// <summary>Each child at its own x and y, at its measured size.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;
                var lp = child.LayoutParameters as LayoutParams;
                int x = PaddingLeft + (lp?.X ?? 0), y = PaddingTop + (lp?.Y ?? 0);
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
            }
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 0, 0);
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }

        public ScrollView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// This jumps straight to the position here, unlike Android, which animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

        public bool FullScroll(FocusSearchDirection direction)
        {
            ScrollTo(0, direction == FocusSearchDirection.Down ? Math.Max(0, (GetChildAt(0)?.Height ?? 0) - Height) : 0);
            return true;
        }
    }

    public enum FocusSearchDirection { Up = 33, Down = 130 }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }

        public HorizontalScrollView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// This jumps straight to the position here, unlike Android, which animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public TableLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }

        public TableRow(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float initWeight) : base(width, height, initWeight) { }
        }
    }

    /// <summary>A frame that shows one child at a time; ShowNext goes on to the next.</summary>
    public class ViewAnimator : FrameLayout
    {
        private int displayedChild;

        public ViewAnimator(Context context) : base(context) { }

        public ViewAnimator(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public int DisplayedChild
        {
            get => displayedChild;
            set
            {
                displayedChild = ChildCount == 0 ? 0 : ((value % ChildCount) + ChildCount) % ChildCount;
                for (int i = 0; i < ChildCount; i++)
                    GetChildAt(i).Visibility = i == displayedChild ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public View CurrentView => GetChildAt(displayedChild);

        public Android.Views.Animations.Animation InAnimation { get; set; }

        public Android.Views.Animations.Animation OutAnimation { get; set; }

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            child.Visibility = ChildCount == 1 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The switch is immediate here and InAnimation and OutAnimation are not played, unlike
        /// Android, which animates the change.
        /// </summary>
        public virtual void ShowNext() => DisplayedChild = displayedChild + 1;

        public virtual void ShowPrevious() => DisplayedChild = displayedChild - 1;
    }

    public class ViewSwitcher : ViewAnimator
    {
        public ViewSwitcher(Context context) : base(context) { }

        public ViewSwitcher(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ViewFlipper : ViewAnimator
    {
        public ViewFlipper(Context context) : base(context) { }

        public ViewFlipper(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    // Adapters

    public interface IAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        int GetItemViewType(int position);

        int ViewTypeCount { get; }

        View GetView(int position, View convertView, ViewGroup parent);

        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);

        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();

        protected BaseAdapter() { }

        protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        public virtual int GetItemViewType(int position) => 0;

        public virtual int ViewTypeCount => 1;

        public virtual bool HasStableIds => false;

        public virtual bool IsEmpty => Count == 0;

        public virtual bool IsEnabled(int position) => true;

        public virtual void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Add(observer);

        public virtual void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Remove(observer);

        public virtual void NotifyDataSetChanged()
        {
            foreach (var observer in observers.ToList())
                observer.OnChanged();
        }

        public virtual void NotifyDataSetInvalidated()
        {
            foreach (var observer in observers.ToList())
                observer.OnInvalidated();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }

        protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            object item = this[position];
            return item as Java.Lang.Object ?? (item == null ? null : new Java.Lang.String(item.ToString()));
        }
    }

    /// <summary>
    /// Items shown as text: each item view is the layout resource inflated, with the item's text
    /// (its ToString) in the TextView given by id, or in the layout itself.
    /// </summary>
    public class ArrayAdapter<T> : BaseAdapter<T>, IFilterable
    {
        private readonly List<T> objects;
        private readonly int resource;
        private readonly int dropDownResource;
        private readonly int fieldId;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, 0, new List<T>()) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, new List<T>()) { }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, 0, objects) { }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, 0, objects) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : this(context, resource, textViewResourceId, (IList<T>)objects) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            Context = context;
            this.resource = resource;
            dropDownResource = resource;
            fieldId = textViewResourceId;
            this.objects = new List<T>(objects);
        }

        protected ArrayAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            objects = new List<T>();
        }

        public Context Context { get; }

        public override int Count => objects.Count;

        public override T this[int position] => objects[position];

        public override long GetItemId(int position) => position;

        public int GetPosition(T item) => objects.IndexOf(item);

        public void Add(T item)
        {
            objects.Add(item);
            NotifyDataSetChanged();
        }

        public void AddAll(ICollection<T> collection)
        {
            objects.AddRange(collection);
            NotifyDataSetChanged();
        }

        public void Insert(T item, int index)
        {
            objects.Insert(index, item);
            NotifyDataSetChanged();
        }

        public void Remove(T item)
        {
            objects.Remove(item);
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            objects.Clear();
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent) => CreateViewFromResource(position, convertView, parent, resource);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => CreateViewFromResource(position, convertView, parent, dropDownResource);

        private View CreateViewFromResource(int position, View convertView, ViewGroup parent, int layout)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(layout, parent, false);
            var text = (fieldId == 0 ? view : view.FindViewById(fieldId)) as TextView
                ?? throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = this[position]?.ToString();
            return view;
        }

        /// <summary>
        /// Each call gives a new filter that copies the items as they are now. After one filter has
        /// published, a new filter starts from the filtered items. Android keeps one filter that
        /// holds on to the original items.
        /// </summary>
        public virtual Filter Filter => new ArrayFilter(this);

        private sealed class ArrayFilter : Filter
        {
            private readonly ArrayAdapter<T> adapter;
            private readonly List<T> original;

            public ArrayFilter(ArrayAdapter<T> adapter)
            {
                this.adapter = adapter;
                original = new List<T>(adapter.objects);
            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                string prefix = constraint?.ToString().ToLowerInvariant() ?? "";
                var matches = original.Where(o => prefix.Length == 0 || (o?.ToString() ?? "").ToLowerInvariant().StartsWith(prefix)).ToList();
                return new FilterResults { Values = new Java.Lang.Object(), Count = matches.Count, Items = matches };
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                adapter.objects.Clear();
                adapter.objects.AddRange((List<T>)results.Items);
                adapter.NotifyDataSetChanged();
            }
        }
    }

    public class ArrayAdapter : ArrayAdapter<Java.Lang.Object>
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId) { }

        public ArrayAdapter(Context context, int textViewResourceId, IList<Java.Lang.Object> objects) : base(context, textViewResourceId, objects) { }

        public ArrayAdapter(Context context, int textViewResourceId, Java.Lang.Object[] objects) : base(context, textViewResourceId, objects) { }

        public ArrayAdapter(Context context, int textViewResourceId, string[] objects) : base(context, textViewResourceId, objects.Select(o => (Java.Lang.Object)o).ToList()) { }

        public ArrayAdapter(Context context, int textViewResourceId, IList<string> objects) : base(context, textViewResourceId, objects.Select(o => (Java.Lang.Object)o).ToList()) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<Java.Lang.Object> objects) : base(context, resource, textViewResourceId, objects) { }

        /// <summary>Items of any kind; each is shown by its ToString.</summary>
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects)
            : base(context, resource, textViewResourceId, objects.Cast<object>().Select(o => o as Java.Lang.Object ?? new Item(o)).ToList()) { }

        private sealed class Item : Java.Lang.Object
        {
            private readonly object value;

            public Item(object value)
            {
                this.value = value;
            }

            public override string ToString() => value?.ToString();
        }

        protected ArrayAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    /// <summary>Filters on the caller's thread, then publishes the results through the main looper.</summary>
    public abstract class Filter : Java.Lang.Object
    {
        protected Filter() { }

        protected Filter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public class FilterResults : Java.Lang.Object
        {
            public int Count { get; set; }

            public Java.Lang.Object Values { get; set; }

            /// <summary>The managed values of a filter of this stand-in.</summary>
            internal object Items { get; set; }
        }

        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);

        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        public void InvokeFilter(Java.Lang.ICharSequence constraint)
        {
            var results = PerformFiltering(constraint);
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => PublishResults(constraint, results));
        }

        public void InvokeFilter(string constraint) => InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));
    }

    // Adapter views

    /// <summary>
    /// A list of item views made through its adapter. MakeItemViews (re)creates the children for the
    /// items from FirstVisiblePosition, as many as asked for; PerformItemClick is the user's tap on one.
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        protected AdapterView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        protected AdapterView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected AdapterView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const int InvalidPosition = -1;

        /// <summary>An item of the adapter view: the view shown for it, its position and id.</summary>
        public abstract class ItemEventArgs : EventArgs
        {
            protected ItemEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemClickEventArgs : ItemEventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        public class ItemLongClickEventArgs : ItemEventArgs, IHandled
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        private IOnItemClickListener itemClickListener;

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public IOnItemClickListener OnItemClickListener
        {
            get => itemClickListener;
            set => itemClickListener = value;
        }

        public abstract IAdapter RawAdapter { get; }

        public int Count => RawAdapter?.Count ?? 0;

        public int FirstVisiblePosition { get; private set; }

        public int LastVisiblePosition => FirstVisiblePosition + ChildCount - 1;

        public View EmptyView { get; set; }

        public int SelectedItemPosition { get; protected set; } = InvalidPosition;

        public Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : RawAdapter?.GetItem(SelectedItemPosition);

        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);

        public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? InvalidPosition;

        public int GetPositionForView(View view)
        {
            for (var child = view; child != null; child = child.Parent as View)
                if (child.Parent == this)
                    return FirstVisiblePosition + IndexOfChild(child);
            return InvalidPosition;
        }

        public virtual void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position - FirstVisiblePosition), position, GetItemIdAtPosition(position)));
        }

        /// <summary>The children become the adapter's views for the items from first on (at most count of them).</summary>
        internal void MakeItemViews(int first, int count)
        {
            var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            FirstVisiblePosition = Math.Max(0, first);
            var adapter = RawAdapter;
            if (EmptyView != null)
                EmptyView.Visibility = adapter == null || adapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            if (adapter == null)
                return;
            for (int position = FirstVisiblePosition; position < adapter.Count && position < FirstVisiblePosition + count; position++)
            {
                var reuse = old.Count > 0 ? old[0] : null;
                old.Remove(reuse);
                var view = adapter.GetView(position, reuse, this);
                if (view.Parent is ViewGroup parent)
                    parent.RemoveView(view);
                AddView(view);
            }
        }

        /// <summary>The user's tap on an item: plays the click sound (none here) and raises ItemClick.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (itemClickListener == null && ItemClick == null)
                return false;
            itemClickListener?.OnItemClick(this, view, position, id);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public bool PerformItemLongClick(View view, int position, long id)
        {
            return Events.RaiseHandled(ItemLongClick, this, new ItemLongClickEventArgs(true, this, view, position, id));
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private readonly Android.Database.DataSetObserver observer;
        private T adapter;

        protected AdapterView(Context context) : base(context)
        {
            observer = new RefreshObserver(this);
        }

        protected AdapterView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            observer = new RefreshObserver(this);
        }

        protected AdapterView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            observer = new RefreshObserver(this);
        }

        public virtual T Adapter
        {
            get => adapter;
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                RequestLayout();
            }
        }

        public void SetAdapter(T value) => Adapter = value;

        public override IAdapter RawAdapter => adapter;

        /// <summary>A change of the data asks for a new layout pass, where the host makes the item views again.</summary>
        private sealed class RefreshObserver : Android.Database.DataSetObserver
        {
            private readonly AdapterView<T> view;

            public RefreshObserver(AdapterView<T> view)
            {
                this.view = view;
            }

            public override void OnChanged() => view.RequestLayout();

            public override void OnInvalidated() => view.RequestLayout();
        }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }

        protected AbsListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        protected AbsListView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
            {
                View = view;
                ScrollState = scrollState;
            }

            public AbsListView View { get; }

            public ScrollState ScrollState { get; }
        }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public Drawable Selector { get; private set; }

        public void SetSelector(Drawable selector) => Selector = selector;

        /// <summary>
        /// The resource is ignored and the selector becomes null in this stub, unlike Android,
        /// which loads the drawable from the resource id.
        /// </summary>
        public void SetSelector(int resID) => Selector = null;

        public ChoiceMode ChoiceMode { get; set; }

        private readonly HashSet<int> checkedItems = new HashSet<int>();

        public void SetItemChecked(int position, bool value)
        {
            // Checks are recorded even when ChoiceMode is None. Android ignores SetItemChecked in
            // that mode.
            if (value && ChoiceMode == ChoiceMode.Single)
                checkedItems.Clear();
            if (value)
                checkedItems.Add(position);
            else
                checkedItems.Remove(position);
        }

        public bool IsItemChecked(int position) => checkedItems.Contains(position);

        public int CheckedItemPosition => ChoiceMode == ChoiceMode.Single && checkedItems.Count == 1 ? checkedItems.First() : InvalidPosition;

        public bool NestedScrollingEnabled { get; set; }

        public void SmoothScrollToPosition(int position)
        {
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Fling));
            MakeItemViews(position, Math.Max(1, ChildCount));
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
        }
    }

    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public ListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public ListView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public Drawable Divider { get; set; }

        public int DividerHeight { get; set; }

        private readonly List<View> headerViews = new List<View>();

        /// <summary>
        /// The header is only counted here and never becomes a child, since MakeItemViews makes
        /// only the adapter's item views. Android shows headers above the items.
        /// </summary>
        public void AddHeaderView(View v) => headerViews.Add(v);

        public int HeaderViewsCount => headerViews.Count;
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }

        public GridView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public GridView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public const int AutoFit = -1;

        public int NumColumns { get; private set; } = AutoFit;

        public void SetNumColumns(int numColumns) => NumColumns = numColumns;

        public int ColumnWidth { get; private set; }

        public void SetColumnWidth(int columnWidth) => ColumnWidth = columnWidth;
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context) : base(context) { }

        public Spinner(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>As Android's: an adapter with items selects its first one, and the selection is told after the next layout.</summary>
        public override ISpinnerAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                base.Adapter = value;
                if (value != null && value.Count > 0)
                    Post(() => SetSelection(SelectedItemPosition < 0 ? 0 : SelectedItemPosition));
                SelectedItemPosition = value != null && value.Count > 0 ? 0 : InvalidPosition;
            }
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public RadioGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = NoId;

        public void Check(int id) => (FindViewById(id) as CompoundButton)?.SetChecked(true);

        public void ClearCheck() => (FindViewById(CheckedRadioButtonId) as CompoundButton)?.SetChecked(false);

        /// <summary>Only one button of the group stays checked.</summary>
        internal void ChildChecked(CompoundButton button, bool isChecked)
        {
            if (!isChecked)
            {
                if (button.Id == CheckedRadioButtonId)
                    CheckedRadioButtonId = NoId;
                return;
            }
            int previous = CheckedRadioButtonId;
            CheckedRadioButtonId = button.Id;
            if (previous != NoId && previous != button.Id)
                (FindViewById(previous) as CompoundButton)?.SetChecked(false);
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }
    }

    public class DatePicker : FrameLayout
    {
        private DateTime date = DateTime.Today;

        public DatePicker(Context context) : base(context) { }

        public DatePicker(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public class DateChangedEventArgs : EventArgs
        {
            public DateChangedEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }
        }

        public event EventHandler<DateChangedEventArgs> DateChanged;

        public int Year => date.Year;

        /// <summary>As on Android, January is 0.</summary>
        public int Month => date.Month - 1;

        public int DayOfMonth => date.Day;

        public DateTime DateTime
        {
            get => date;
            set => UpdateDate(value.Year, value.Month - 1, value.Day);
        }

        public bool CalendarViewShown { get; set; } = true;

        public bool SpinnersShown { get; set; } = true;

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            date = new DateTime(year, month + 1, dayOfMonth);
            DateChanged?.Invoke(this, new DateChangedEventArgs(year, month, dayOfMonth));
        }
    }

    public class TimePicker : FrameLayout
    {
        private int hour;
        private int minute;

        public TimePicker(Context context) : base(context) { }

        public TimePicker(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }

        public event EventHandler<TimeChangedEventArgs> TimeChanged;

        public Java.Lang.Integer CurrentHour
        {
            get => new Java.Lang.Integer(hour);
            set => Hour = value.IntValue();
        }

        public Java.Lang.Integer CurrentMinute
        {
            get => new Java.Lang.Integer(minute);
            set => Minute = value.IntValue();
        }

        public int Hour
        {
            get => hour;
            set
            {
                hour = value;
                TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute));
            }
        }

        public int Minute
        {
            get => minute;
            set
            {
                minute = value;
                TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute));
            }
        }

        public bool Is24HourView { get; private set; }

        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = is24HourView.BooleanValue();
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A short message; the toasts shown are kept for a host to print.</summary>
    public class Toast : Java.Lang.Object
    {
        internal static event EventHandler Shown;

        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public Context Context { get; }

        public string Text { get; private set; }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context, context.Resources.GetString(resId), duration);

        public void SetText(string s) => Text = s;

        public void Show() => Shown?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A popup over an anchor view; shown state kept, the host shows its content view.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow() { }

        public PopupWindow(View contentView, int width, int height)
        {
            ContentView = contentView;
            Width = width;
            Height = height;
        }

        public PopupWindow(Context context) { }

        public View ContentView { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool Focusable { get; set; }

        public bool OutsideTouchable { get; set; }

        public bool IsShowing { get; private set; }

        public View Anchor { get; private set; }

        public event EventHandler DismissEvent;

        public void ShowAsDropDown(View anchor)
        {
            Anchor = anchor;
            IsShowing = true;
        }

        /// <summary>
        /// The gravity and the x and y offsets are ignored here, and the parent is kept as the
        /// anchor. Android places the popup at that location in the parent's window.
        /// </summary>
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            Anchor = parent;
            IsShowing = true;
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The background is ignored in this stub. Android sets it as the popup's background.
        /// </summary>
        public void SetBackgroundDrawable(Drawable background) { }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }

        public virtual void OnInvalidated() { }
    }
}
