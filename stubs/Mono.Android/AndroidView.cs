// Stand-in for Android.Views.View, ViewGroup and what goes with them (layout params, measure
// specs, motion and key events, menus, gesture detectors, the display). A view keeps its id,
// visibility, enabled state, tag, layout params, size, children and listeners; PerformClick,
// PerformLongClick and DispatchTouchEvent are how a host (or a test) raises the user's input, as
// Android's input pipeline would. Nothing is drawn unless Draw is called with a canvas.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.Util
{
    /// <summary>The attributes of a view's element in a layout file.</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }
}

namespace Android.Views
{
    /// <summary>Event data a handler can mark as handled (the user's input taken).</summary>
    internal interface IHandled
    {
        bool Handled { get; }
    }

    internal static class Events
    {
        /// <summary>
        /// Raises handlers that may take an input; their data starts as handled, as Xamarin's
        /// listener-backed events do. Answers whether the listener or a handler took it.
        /// </summary>
        public static bool RaiseHandled<T>(EventHandler<T> handlers, object sender, T args, bool listenerHandled = false) where T : EventArgs, IHandled
        {
            if (handlers == null)
                return listenerHandled;
            handlers(sender, args);
            return listenerHandled | args.Handled;
        }
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum DescendantFocusability { BeforeDescendants = 0x20000, AfterDescendants = 0x40000, BlockDescendants = 0x60000 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17,
        FillVertical = 112, FillHorizontal = 7, Fill = 119, Start = 8388611, End = 8388613
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);

        void RequestLayout();
    }

    public interface IViewManager
    {
        void AddView(View view, ViewGroup.LayoutParams @params);

        void RemoveView(View view);
    }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();
        private IOnClickListener clickListener;
        private IOnLongClickListener longClickListener;
        private IOnTouchListener touchListener;
        private IOnKeyListener keyListener;
        private IOnFocusChangeListener focusChangeListener;
        private bool enabled = true;
        private bool focused;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Attributes are ignored in this stub, so a view made from a layout file keeps its
        /// defaults. Android applies them, such as the id, visibility and padding.
        /// </summary>
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }

        public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context?.Resources;

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public virtual int Id { get; set; } = NoId;

        public virtual ViewStates Visibility { get; set; }

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public Java.Lang.Object Tag { get; set; }

        public Java.Lang.Object GetTag(int key) => keyedTags.TryGetValue(key, out var tag) ? tag : null;

        public void SetTag(int key, Java.Lang.Object tag) => keyedTags[key] = tag;

        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                View root = this;
                while (root.Parent is View parent)
                    root = parent;
                return root;
            }
        }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Android.Graphics.Drawables.Drawable Background { get; set; }

        /// <summary>The drawable resource last set as background, 0 for none.</summary>
        internal int BackgroundResource { get; private set; }

        public virtual void SetBackgroundColor(Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);

        public virtual void SetBackgroundResource(int resid)
        {
            // This stub keeps only the id and leaves Background null. Android loads the drawable,
            // and Background returns it.
            BackgroundResource = resid;
            Background = null;
        }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) => Background = background;

        public string ContentDescription { get; set; }

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool Selected { get; set; }

        public bool Activated { get; set; }

        public virtual float Alpha { get; set; } = 1f;

        public float TranslationX { get; set; }

        public float TranslationY { get; set; }

        public float ScaleX { get; set; } = 1f;

        public float ScaleY { get; set; } = 1f;

        public float Rotation { get; set; }

        public float Elevation { get; set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        /// <summary>The visual position in the parent: the layout position moved by the translation.</summary>
        public float GetX() => Left + TranslationX;

        public float GetY() => Top + TranslationY;

        public void SetX(float x) => TranslationX = x - Left;

        public void SetY(float y) => TranslationY = y - Top;

        public void SetAlpha(float alpha) => Alpha = alpha;

        public void SetElevation(float elevation) => Elevation = elevation;

        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        public virtual void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public int MinimumWidth { get; private set; }

        public int MinimumHeight { get; private set; }

        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        public bool WillNotDraw { get; private set; }

        public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

        // Size and position, in the parent's coordinates.

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public bool IsLayoutRequested { get; private set; } = true;

        /// <summary>
        /// Android throws IllegalStateException when OnMeasure never calls SetMeasuredDimension.
        /// This stub checks nothing and keeps the last measured size.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>As Android's default: the spec's size, or the minimum size when the spec leaves it open.</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(GetDefaultSize(MinimumWidth, widthMeasureSpec), GetDefaultSize(MinimumHeight, heightMeasureSpec));
        }

        public static int GetDefaultSize(int size, int measureSpec)
        {
            return MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
        }

        /// <summary>The size a view wants, as the spec allows: exact, at most, or as wanted.</summary>
        public static int ResolveSize(int size, int measureSpec) => MeasureSpec.GetMode(measureSpec) switch
        {
            MeasureSpecMode.Exactly => MeasureSpec.GetSize(measureSpec),
            MeasureSpecMode.AtMost => Math.Min(size, MeasureSpec.GetSize(measureSpec)),
            _ => size
        };

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            int oldWidth = Width, oldHeight = Height;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            if (changed && (oldWidth != Width || oldHeight != Height))
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            OnLayout(changed, l, t, r, b);
            IsLayoutRequested = false;
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public virtual void RequestLayout()
        {
            IsLayoutRequested = true;
            Parent?.RequestLayout();
        }

        /// <summary>Counts the requests to redraw; a host redraws when it shows the screen again.</summary>
        internal int InvalidateCount { get; private set; }

        public void Invalidate() => InvalidateCount++;

        public void PostInvalidate() => Post(Invalidate);

        public bool GetGlobalVisibleRect(Rect r)
        {
            // Android clips the rect to each parent. This stub gives the unclipped bounds.
            int x = Left, y = Top;
            for (var parent = Parent as View; parent != null; parent = parent.Parent as View)
            {
                x += parent.Left - parent.ScrollX;
                y += parent.Top - parent.ScrollY;
            }
            r.Set(x, y, x + Width, y + Height);
            return IsShown && Width > 0 && Height > 0;
        }

        public void GetLocationOnScreen(int[] location)
        {
            var rect = new Rect();
            GetGlobalVisibleRect(rect);
            location[0] = rect.Left;
            location[1] = rect.Top;
        }

        /// <summary>True when this view and all its parents are visible.</summary>
        public bool IsShown
        {
            get
            {
                // A view with no parent counts as shown in this stub. Android answers false for a
                // view that is not attached to a window.
                for (View view = this; view != null; view = view.Parent as View)
                    if (view.Visibility != ViewStates.Visible)
                        return false;
                return true;
            }
        }

        // Drawing

        public virtual void Draw(Canvas canvas)
        {
            if (Background != null)
            {
                Background.SetBounds(0, 0, Width, Height);
                Background.Draw(canvas);
            }
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }

        protected virtual void DispatchDraw(Canvas canvas) { }

        // Finding views

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag);

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => Equals(Tag, tag) ? this : null;

        public virtual View FindFocus() => focused ? this : null;

        // Focus

        public bool IsFocused => focused;

        public virtual bool HasFocus => focused;

        public bool RequestFocus()
        {
            if (Visibility != ViewStates.Visible)
                return false;
            if (focused)
                return true;
            // A group that can't take the focus passes it to its first child that can, as Android's default does.
            if (!Focusable && !FocusableInTouchMode)
                return this is ViewGroup group && Enumerable.Range(0, group.ChildCount).Any(i => group.GetChildAt(i).RequestFocus());
            (RootView.FindFocus())?.ChangeFocus(false);
            ChangeFocus(true);
            return true;
        }

        public void ClearFocus() => ChangeFocus(false);

        private void ChangeFocus(bool gained)
        {
            if (focused == gained)
                return;
            focused = gained;
            OnFocusChanged(gained);
            focusChangeListener?.OnFocusChange(this, gained);
            FocusChange?.Invoke(this, new FocusChangeEventArgs(gained));
        }

        protected virtual void OnFocusChanged(bool gainFocus) { }

        // Listeners and events

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }

        public interface IOnFocusChangeListener
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public class TouchEventArgs : EventArgs, IHandled
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs, IHandled
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class KeyEventArgs : EventArgs, IHandled
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }

        public class ViewAttachedToWindowEventArgs : EventArgs
        {
            public ViewAttachedToWindowEventArgs(View attachedView)
            {
                AttachedView = attachedView;
            }

            public View AttachedView { get; }
        }

        public class ViewDetachedFromWindowEventArgs : EventArgs
        {
            public ViewDetachedFromWindowEventArgs(View detachedView)
            {
                DetachedView = detachedView;
            }

            public View DetachedView { get; }
        }

        private EventHandler clickHandlers;

        /// <summary>
        /// As in Xamarin, the Click handlers are the view's one click listener: adding one replaces
        /// a listener set with SetOnClickListener, and setting a listener drops the handlers.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                clickListener = null;
                clickHandlers += value;
                Clickable = true;
            }
            remove => clickHandlers -= value;
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<KeyEventArgs> KeyPress;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<ViewAttachedToWindowEventArgs> ViewAttachedToWindow;

        public event EventHandler<ViewDetachedFromWindowEventArgs> ViewDetachedFromWindow;

        public void SetOnClickListener(IOnClickListener l)
        {
            clickListener = l;
            clickHandlers = null;
            Clickable = true;
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            longClickListener = l;
            LongClickable = true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;

        public void SetOnFocusChangeListener(IOnFocusChangeListener l) => focusChangeListener = l;

        public bool HasOnClickListeners => clickListener != null || clickHandlers != null;

        /// <summary>The user's tap: the click listener and Click handlers run, when the view is enabled.</summary>
        public virtual bool PerformClick()
        {
            // Android's PerformClick calls the listener even on a disabled view. This stub does
            // nothing and answers false when the view is disabled.
            if (!Enabled || !HasOnClickListeners)
                return false;
            clickListener?.OnClick(this);
            clickHandlers?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (!Enabled)
                return false;
            return Events.RaiseHandled(LongClick, this, new LongClickEventArgs(true), longClickListener?.OnLongClick(this) ?? false);
        }

        /// <summary>A touch reaches the touch listener and Touch handlers first, else OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && touchListener != null && touchListener.OnTouch(this, e))
                return true;
            if (Enabled && Events.RaiseHandled(Touch, this, new TouchEventArgs(true, e)))
                return true;
            return OnTouchEvent(e);
        }

        /// <summary>As Android's default: a clickable view is clicked when the finger lifts.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Clickable && !LongClickable)
                return false;
            if (Enabled && e.Action == MotionEventActions.Up)
                PerformClick();
            return true;
        }

        /// <summary>A key press reaches the key listener and KeyPress handlers, else OnKeyDown/OnKeyUp.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (Enabled && keyListener != null && keyListener.OnKey(this, e.KeyCode, e))
                return true;
            if (Enabled && Events.RaiseHandled(KeyPress, this, new KeyEventArgs(true, e.KeyCode, e)))
                return true;
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

        // Attachment to a window

        public bool IsAttachedToWindow { get; private set; }

        /// <summary>A token naming the window while the view is attached.</summary>
        public IBinder WindowToken => IsAttachedToWindow ? RootView as IBinder ?? new Binder() : null;

        internal virtual void DispatchAttachedToWindow()
        {
            IsAttachedToWindow = true;
            OnAttachedToWindow();
            ViewAttachedToWindow?.Invoke(this, new ViewAttachedToWindowEventArgs(this));
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            OnDetachedFromWindow();
            IsAttachedToWindow = false;
            ViewDetachedFromWindow?.Invoke(this, new ViewDetachedFromWindowEventArgs(this));
        }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }

        // Saved state

        protected virtual IParcelable OnSaveInstanceState() => AbsSavedState.EmptyState;

        protected virtual void OnRestoreInstanceState(IParcelable state) { }

        public class AbsSavedState : Java.Lang.Object, IParcelable
        {
            public static readonly AbsSavedState EmptyState = new AbsSavedState();

            private AbsSavedState() { }

            protected AbsSavedState(IParcelable superState)
            {
                SuperState = superState ?? throw new ArgumentNullException(nameof(superState));
            }

            protected AbsSavedState(Parcel source)
            {
                SuperState = source.ReadParcelable(null) ?? EmptyState;
            }

            public IParcelable SuperState { get; }

            public virtual void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteParcelable(SuperState, flags);
        }

        public class BaseSavedState : AbsSavedState
        {
            public BaseSavedState(IParcelable superState) : base(superState) { }

            public BaseSavedState(Parcel source) : base(source) { }
        }

        // Work for the UI thread

        public bool Post(Action action) => Handler.Post(action);

        public bool Post(Java.Lang.IRunnable action) => Handler.Post(action);

        public bool PostDelayed(Action action, long delayMillis) => Handler.PostDelayed(action, delayMillis);

        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => Handler.PostDelayed(action, delayMillis);

        public void PostOnAnimation(Java.Lang.IRunnable action) => Handler.Post(action);

        /// <summary>
        /// On Android, Handler is null while the view is detached, and a Post made before
        /// attachment waits for it. This stub always has a handler on the main looper, so posted
        /// work runs whether or not the view is attached.
        /// </summary>
        public Handler Handler { get; } = new Handler(Looper.MainLooper);

        // Animation

        public Android.Views.Animations.Animation Animation { get; private set; }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            Animation = animation;
            animation?.Start();
        }

        public void ClearAnimation() => Animation = null;

        public static class MeasureSpec
        {
            private const int ModeShift = 30;
            private const int ModeMask = 0x3 << ModeShift;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }
    }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

    public interface IBinder
    {
    }

    internal sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public partial class ViewGroup : View, IViewParent, IViewManager
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public ViewGroup(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        IViewParent IViewParent.Parent => Parent;

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public int IndexOfChild(View child) => children.IndexOf(child);

        /// <summary>
        /// Focus requests in this stub ignore this value. Android honors it, and BlockDescendants
        /// keeps children from taking the focus.
        /// </summary>
        public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

        public bool DisallowInterceptTouchEvent { get; private set; }

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        /// <summary>Adds a child; a view can have one parent only, as on Android.</summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            if (IsAttachedToWindow)
                child.DispatchAttachedToWindow();
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            int index = children.IndexOf(view);
            if (index >= 0)
                RemoveViewAt(index);
        }

        /// <summary>As Android, a child taken out that holds the focus loses it first (its listeners hear so).</summary>
        public virtual void RemoveViewAt(int index)
        {
            var child = children[index];
            child.FindFocus()?.ClearFocus();
            children.RemoveAt(index);
            child.Parent = null;
            if (child.IsAttachedToWindow)
                child.DispatchDetachedFromWindow();
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            while (children.Count > 0)
                RemoveViewAt(children.Count - 1);
        }

        /// <summary>Measures a child with this group's spec less its padding, as the child's layout params ask.</summary>
        protected void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
        {
            var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
                GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
        }

        protected void MeasureChildren(int widthMeasureSpec, int heightMeasureSpec)
        {
            foreach (var child in children.Where(c => c.Visibility != ViewStates.Gone).ToList())
                MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>Android's rule: an exact child size stays; match/wrap take the space the parent's spec leaves.</summary>
        public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
        {
            var mode = MeasureSpec.GetMode(spec);
            int size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
            if (childDimension >= 0)
                return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
            if (mode == MeasureSpecMode.Unspecified)
                return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            bool match = childDimension == LayoutParams.MatchParent;
            return MeasureSpec.MakeMeasureSpec(size, match && mode == MeasureSpecMode.Exactly ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>This group's kind of layout params at the size a layout file gives a child (an inflater's use).</summary>
        internal LayoutParams LayoutParamsOf(int width, int height)
        {
            var lp = GenerateDefaultLayoutParams();
            lp.Width = width;
            lp.Height = height;
            return lp;
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            return base.FindViewWithTagTraversal(tag) ?? children.Select(c => c.FindViewWithTagTraversal(tag)).FirstOrDefault(v => v != null);
        }

        public override View FindFocus() => base.FindFocus() ?? children.Select(c => c.FindFocus()).FirstOrDefault(v => v != null);

        public override bool HasFocus => FindFocus() != null;

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowInterceptTouchEvent = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public virtual bool ShouldDelayChildPressedState() => true;

        /// <summary>
        /// A touch goes to the topmost visible child under it (in this group's coordinates), unless
        /// this group intercepts it; a child that doesn't take it leaves it to this group.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (DisallowInterceptTouchEvent || !OnInterceptTouchEvent(e))
            {
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    var child = children[i];
                    float x = e.GetX() + ScrollX - child.Left, y = e.GetY() + ScrollY - child.Top;
                    if (child.Visibility != ViewStates.Visible || x < 0 || y < 0 || x >= child.Width || y >= child.Height)
                        continue;
                    if (child.DispatchTouchEvent(e.Offset(x - e.GetX(), y - e.GetY())))
                        return true;
                }
            }
            return base.DispatchTouchEvent(e);
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in children.Where(c => c.Visibility == ViewStates.Visible).ToList())
            {
                canvas.Save();
                canvas.Translate(child.Left - ScrollX, child.Top - ScrollY);
                child.Draw(canvas);
                canvas.Restore();
            }
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in children.ToList())
                child.DispatchAttachedToWindow();
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in children.ToList())
                child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }

        public void ClearFocusFromChildren()
        {
            FindFocus()?.ClearFocus();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            /// <summary>
            /// Android reads layout_width and layout_height from the attributes. This stub always
            /// gives WrapContent for both.
            /// </summary>
            public LayoutParams(Context c, Android.Util.IAttributeSet attrs) : this(WrapContent, WrapContent) { }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams margins)
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
            }

            public MarginLayoutParams(Context c, Android.Util.IAttributeSet attrs) : base(c, attrs) { }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public partial class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 255 }

    /// <summary>A touch at a point of the view it is given to; the raw point is on the screen.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private List<(float X, float Y)> history = new List<(float, float)>();
        private float x, y;

        private MotionEvent() { }

        public static MotionEvent Obtain(MotionEvent other)
        {
            var copy = (MotionEvent)other.MemberwiseClone();
            copy.history = new List<(float X, float Y)>(other.history);
            return copy;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y, RawX = x, RawY = y, PointerCount = 1 };
        }

        public long DownTime { get; private set; }

        public long EventTime { get; private set; }

        public MotionEventActions Action { get; private set; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public int PointerCount { get; private set; }

        public float RawX { get; private set; }

        public float RawY { get; private set; }

        public float GetX() => x;

        public float GetY() => y;

        public float GetX(int pointerIndex) => x;

        public float GetY(int pointerIndex) => y;

        public int GetPointerId(int pointerIndex) => pointerIndex;

        public int HistorySize => history.Count;

        public float GetHistoricalX(int pos) => history[pos].X;

        public float GetHistoricalY(int pos) => history[pos].Y;

        /// <summary>Adds a move's point to the history of this event, as the platform batches moves.</summary>
        public void AddBatch(long eventTime, float x, float y, float pressure, float size, int metaState)
        {
            history.Add((this.x, this.y));
            EventTime = eventTime;
            this.x = x;
            this.y = y;
        }

        public void SetLocation(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public void OffsetLocation(float deltaX, float deltaY)
        {
            x += deltaX;
            y += deltaY;
        }

        internal MotionEvent Offset(float deltaX, float deltaY)
        {
            var copy = (MotionEvent)MemberwiseClone();
            copy.x += deltaX;
            copy.y += deltaY;
            return copy;
        }

        public void Recycle() { }
    }

    public enum Keycode { Unknown = 0, Back = 4, Del = 67, Enter = 66, Menu = 82, Search = 84, Tab = 61 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public sealed class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        int GroupId { get; }

        string TitleFormatted { get; }

        bool IsVisible { get; }

        bool IsChecked { get; }

        View ActionView { get; }

        IMenuItem SetVisible(bool visible);

        IMenuItem SetEnabled(bool enabled);

        IMenuItem SetChecked(bool @checked);

        IMenuItem SetTitle(string title);

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetActionView(View view);
    }

    public interface IMenu
    {
        int Size();

        IMenuItem GetItem(int index);

        IMenuItem FindItem(int id);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);

        void Clear();
    }

    /// <summary>A menu that keeps its items in order; the host shows them and raises the chosen one.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<Item> items = new List<Item>();

        public int Size() => items.Count;

        public IMenuItem GetItem(int index) => items[index];

        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new Item(groupId, itemId, order, title);
            int at = items.FindIndex(i => i.Order > order);
            items.Insert(at < 0 ? items.Count : at, item);
            return item;
        }

        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title) => Add(groupId, itemId, order, title?.ToString());

        public void Clear() => items.Clear();

        private sealed class Item : Java.Lang.Object, IMenuItem
        {
            public Item(int groupId, int itemId, int order, string title)
            {
                GroupId = groupId;
                ItemId = itemId;
                Order = order;
                TitleFormatted = title;
            }

            public int ItemId { get; }

            public int GroupId { get; }

            public int Order { get; }

            public string TitleFormatted { get; private set; }

            public bool IsVisible { get; private set; } = true;

            public bool IsEnabled { get; private set; } = true;

            public bool IsChecked { get; private set; }

            public int IconResource { get; private set; }

            public View ActionView { get; private set; }

            public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }

            public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }

            public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }

            public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }

            public IMenuItem SetIcon(int iconRes) { IconResource = iconRes; return this; }

            public IMenuItem SetActionView(View view) { ActionView = view; return this; }

            public override string ToString() => TitleFormatted;
        }
    }

    /// <summary>Touch and fling thresholds, scaled by the screen density.</summary>
    public class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();

        public int ScaledTouchSlop => (int)(8 * Display.ScreenDensity);

        public int ScaledMinimumFlingVelocity => (int)(50 * Display.ScreenDensity);

        public int ScaledMaximumFlingVelocity => (int)(8000 * Display.ScreenDensity);
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    /// <summary>The stand-in device's screen; a host sets its size and density.</summary>
    public class Display : Java.Lang.Object
    {
        internal static int ScreenWidth { get; set; } = 412;

        internal static int ScreenHeight { get; set; } = 915;

        internal static float ScreenDensity { get; set; } = 1f;

        public SurfaceOrientation Rotation => ScreenWidth > ScreenHeight ? SurfaceOrientation.Rotation90 : SurfaceOrientation.Rotation0;

        public void GetSize(Point outSize)
        {
            outSize.X = ScreenWidth;
            outSize.Y = ScreenHeight;
        }

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = ScreenWidth;
            outMetrics.HeightPixels = ScreenHeight;
            outMetrics.Density = ScreenDensity;
            outMetrics.ScaledDensity = ScreenDensity;
            outMetrics.DensityDpi = (int)(160 * ScreenDensity);
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, Secure = 0x2000, DimBehind = 0x2 }

    [Flags]
    public enum WindowFeatures { NoTitle = 1, ActionBar = 8 }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

        public GravityFlags Gravity { get; set; }

        public float DimAmount { get; set; }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);

            bool OnScaleBegin(ScaleGestureDetector detector);

            void OnScaleEnd(ScaleGestureDetector detector);
        }

        private readonly IOnScaleGestureListener listener;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public bool IsInProgress { get; private set; }

        public float ScaleFactor { get; private set; } = 1f;

        public float FocusX { get; private set; }

        public float FocusY { get; private set; }

        /// <summary>A touch of one finger is no pinch: the stand-in's touches have one pointer.</summary>
        public bool OnTouchEvent(MotionEvent e) => e.PointerCount > 1;

        /// <summary>A pinch around a point, as the host raises it: begin, one scale step, end.</summary>
        internal void Pinch(float focusX, float focusY, float scaleFactor)
        {
            FocusX = focusX;
            FocusY = focusY;
            ScaleFactor = scaleFactor;
            IsInProgress = listener.OnScaleBegin(this);
            if (IsInProgress)
                listener.OnScale(this);
            IsInProgress = false;
            listener.OnScaleEnd(this);
            ScaleFactor = 1f;
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);

            bool OnDoubleTapEvent(MotionEvent e);

            bool OnSingleTapConfirmed(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;

            public virtual void OnLongPress(MotionEvent e) { }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;

            public virtual void OnShowPress(MotionEvent e) { }

            public virtual bool OnSingleTapUp(MotionEvent e) => false;

            public virtual bool OnDoubleTap(MotionEvent e) => false;

            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;

            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }

        private readonly IOnGestureListener listener;
        private IOnDoubleTapListener doubleTapListener;
        private MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
            doubleTapListener = listener as IOnDoubleTapListener;
        }

        public void SetOnDoubleTapListener(IOnDoubleTapListener onDoubleTapListener) => doubleTapListener = onDoubleTapListener;

        /// <summary>Down, then up at about the same point: a single tap; down and a move: a scroll.</summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Move when down != null:
                    // Android passes the distance since the previous scroll event. This stub
                    // passes the distance from the down event, so the values grow through one
                    // drag.
                    return listener.OnScroll(down, e, down.GetX() - e.GetX(), down.GetY() - e.GetY());
                case MotionEventActions.Up when down != null:
                    bool tap = Math.Abs(down.GetX() - e.GetX()) < 8 && Math.Abs(down.GetY() - e.GetY()) < 8;
                    down = null;
                    if (!tap)
                        return false;
                    bool handled = listener.OnSingleTapUp(e);
                    // Android confirms a single tap only after the double-tap timeout, and never
                    // when a second tap follows. This stub confirms it at once, and OnDoubleTap is
                    // never called.
                    return (doubleTapListener?.OnSingleTapConfirmed(e) ?? false) || handled;
                default:
                    return false;
            }
        }
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public class SurfaceView : View, ISurfaceHolder
    {
        private readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();

        public SurfaceView(Context context) : base(context) { }

        public SurfaceView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public ISurfaceHolder Holder => this;

        public void AddCallback(ISurfaceHolderCallback callback) => callbacks.Add(callback);

        private bool surfaceCreated;

        /// <summary>As Android: the surface is made when the view first has a size, and changes with it.</summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            if (w <= 0 || h <= 0)
                return;
            if (!surfaceCreated)
            {
                surfaceCreated = true;
                foreach (var callback in callbacks.ToList())
                    callback.SurfaceCreated(this);
            }
            foreach (var callback in callbacks.ToList())
                callback.SurfaceChanged(this, Android.Graphics.Format.Opaque, w, h);
        }

        internal override void DispatchDetachedFromWindow()
        {
            if (surfaceCreated)
            {
                surfaceCreated = false;
                foreach (var callback in callbacks.ToList())
                    callback.SurfaceDestroyed(this);
            }
            base.DispatchDetachedFromWindow();
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; } = 1f;

        public float ScaledDensity { get; set; } = 1f;

        public int DensityDpi { get; set; } = 160;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Android converts points with the display's xdpi. This stub uses DensityDpi, so Pt
            // sizes differ on a screen whose xdpi is not DensityDpi.
            return unit switch
            {
                ComplexUnitType.Dip => value * metrics.Density,
                ComplexUnitType.Sp => value * metrics.ScaledDensity,
                ComplexUnitType.Pt => value * metrics.DensityDpi / 72f,
                ComplexUnitType.In => value * metrics.DensityDpi,
                ComplexUnitType.Mm => value * metrics.DensityDpi / 25.4f,
                _ => value
            };
        }
    }
}
