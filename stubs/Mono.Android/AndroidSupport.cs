// Stand-in for the Android Support Library bindings (Xamarin.Android.Support.v4, v7 AppCompat,
// RecyclerView, Design, Custom Tabs) under the names 003 uses. Built on the platform stand-in:
// the support fragments are platform fragments, the support activity adds the support fragment
// manager and action bar; RecyclerView makes its items through its adapter (MakeItemViews);
// drawers, pagers and tabs keep their state and raise their events when the host changes it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public partial class Fragment : Android.App.Fragment
    {
        public Fragment() { }

        protected Fragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new FragmentActivity Activity => base.Activity as FragmentActivity;

        public new FragmentManager FragmentManager => base.FragmentManager as FragmentManager;

        public new FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(base.Activity) { Parent = this };

        private FragmentManager childFragmentManager;
    }

    /// <summary>A fragment showing a list through its adapter.</summary>
    public class ListFragment : Fragment
    {
        private IListAdapter listAdapter;

        public ListFragment() { }

        public ListView ListView { get; private set; }

        public IListAdapter ListAdapter
        {
            get => listAdapter;
            set
            {
                listAdapter = value;
                if (ListView != null)
                    ListView.Adapter = value;
            }
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ListView = new ListView(base.Activity) { Id = Android.Resource.Id.List, Adapter = listAdapter };
            return ListView;
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            ListView ??= view.FindViewById<ListView>(Android.Resource.Id.List);
            if (ListView == null)
                return;
            // As Android's: the layout's @android:id/empty view shows while the list is empty.
            ListView.EmptyView = view.FindViewById(Android.Resource.Id.Empty);
            ListView.Adapter = listAdapter;
            ListView.ItemClick += (sender, e) => OnListItemClick(ListView, e.View, e.Position, e.Id);
        }

        public virtual void OnListItemClick(ListView l, Android.Views.View v, int position, long id) { }
    }

    public class FragmentManager : Android.App.FragmentManager
    {
        internal FragmentManager(Android.App.Activity activity) : base(activity) { }

        public new Fragment FindFragmentByTag(string tag) => base.FindFragmentByTag(tag) as Fragment;

        public new Fragment FindFragmentById(int id) => base.FindFragmentById(id) as Fragment;

        public new FragmentTransaction BeginTransaction() => new FragmentTransaction(base.BeginTransaction());
    }

    /// <summary>A support transaction: the platform transaction under the support names.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly Android.App.FragmentTransaction transaction;

        internal FragmentTransaction(Android.App.FragmentTransaction transaction)
        {
            this.transaction = transaction;
        }

        private FragmentTransaction Then(Func<Android.App.FragmentTransaction, Android.App.FragmentTransaction> step)
        {
            step(transaction);
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Then(t => t.Add(containerViewId, fragment));

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Then(t => t.Add(containerViewId, fragment, tag));

        public FragmentTransaction Add(Fragment fragment, string tag) => Then(t => t.Add(fragment, tag));

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Then(t => t.Replace(containerViewId, fragment));

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Then(t => t.Replace(containerViewId, fragment, tag));

        public FragmentTransaction Remove(Fragment fragment) => Then(t => t.Remove(fragment));

        /// <summary>
        /// The name is ignored and nothing goes on a back stack, unlike Android's, where Back
        /// undoes the transaction.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        public int Commit() => transaction.Commit();

        public int CommitAllowingStateLoss() => transaction.Commit();
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager supportFragmentManager;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);

        /// <summary>
        /// Always false, unlike Android's, which gives true once the user has denied the permission
        /// without asking not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;
    }

    /// <summary>Pages made of fragments: each page's fragment is added to the pager when it is made.</summary>
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager manager;
        private readonly Dictionary<int, Fragment> pages = new Dictionary<int, Fragment>();

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (!pages.TryGetValue(position, out var fragment))
            {
                fragment = GetItem(position);
                pages[position] = fragment;
                manager.BeginTransaction().Add(container.Id, fragment).Commit();
            }
            return fragment;
        }

        /// <summary>
        /// The fragment is removed at once and its state is not saved, unlike Android's, which
        /// saves each destroyed page's fragment state and restores it when that page is made again.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            pages.Remove(position);
            manager.BeginTransaction().Remove((Fragment)@object).Commit();
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }
}

namespace Android.Support.V4.View
{
    /// <summary>Makes a pager's pages; the pager asks for the current page's.</summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal event EventHandler Changed;

        protected PagerAdapter() { }

        protected PagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        private readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();

        public virtual void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Add(observer);

        public virtual void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Remove(observer);

        public virtual void NotifyDataSetChanged()
        {
            foreach (var observer in observers.ToList())
                observer.OnChanged();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Shows one page of its adapter at a time (the current item's page is its child); the host
    /// turns pages by setting CurrentItem, which raises PageSelected.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private int currentItem;
        private (int Position, Java.Lang.Object Page)? shown;

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                    adapter.Changed -= OnAdapterChanged;
                RemovePage();
                adapter = value;
                currentItem = 0;
                if (adapter != null)
                {
                    adapter.Changed += OnAdapterChanged;
                    ShowPage();
                }
            }
        }

        /// <summary>
        /// Stored only: the pager keeps just the current page made, unlike Android's, which keeps
        /// this many pages made on each side of it.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, false);
        }

        /// <summary>
        /// smoothScroll is ignored; the page turns at once.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
                return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            bool changed = item != currentItem;
            currentItem = item;
            ShowPage();
            if (changed)
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        private void OnAdapterChanged(object sender, EventArgs e)
        {
            if (shown != null && adapter.GetItemPosition(shown.Value.Page) == PagerAdapter.PositionNone)
                RemovePage();
            ShowPage();
        }

        private void RemovePage()
        {
            if (shown == null)
                return;
            adapter.DestroyItem(this, shown.Value.Position, shown.Value.Page);
            shown = null;
        }

        private void ShowPage()
        {
            if (adapter == null || adapter.Count == 0 || (shown != null && shown.Value.Position == currentItem))
                return;
            RemovePage();
            var page = adapter.InstantiateItem(this, currentItem);
            shown = (currentItem, page);
            if (page is Android.Views.View view && view.Parent == null)
                AddView(view);
        }
    }

    public static class MenuItemCompat
    {
        public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;
    }

    public static class GravityCompat
    {
        public const int Start = (int)GravityFlags.Start;
        public const int End = (int)GravityFlags.End;
    }

    public static class ViewCompat
    {
        public static void PostOnAnimation(Android.Views.View view, Java.Lang.IRunnable action) => view.PostOnAnimation(action);
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>A layout with a drawer (a child with layout gravity start/end) that opens over the content.</summary>
    public class DrawerLayout : ViewGroup
    {
        private readonly HashSet<Android.Views.View> openDrawers = new HashSet<Android.Views.View>();

        public DrawerLayout(Context context) : base(context) { }

        public DrawerLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(Android.Views.View drawerView)
            {
                DrawerView = drawerView;
            }

            public Android.Views.View DrawerView { get; }
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(Android.Views.View drawerView)
            {
                DrawerView = drawerView;
            }

            public Android.Views.View DrawerView { get; }
        }

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        /// <summary>The drawer children: those after the first (the content), as a DrawerLayout's layout puts them.</summary>
        private Android.Views.View Drawer(int gravity) => ChildCount > 1 ? GetChildAt(ChildCount - 1) : null;

        public bool IsDrawerOpen(int gravity) => Drawer(gravity) is { } drawer && openDrawers.Contains(drawer);

        public bool IsDrawerOpen(Android.Views.View drawer) => openDrawers.Contains(drawer);

        public void OpenDrawer(int gravity) => OpenDrawer(Drawer(gravity));

        public void OpenDrawer(Android.Views.View drawer)
        {
            if (drawer != null && openDrawers.Add(drawer))
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
        }

        public void CloseDrawer(int gravity) => CloseDrawer(Drawer(gravity));

        public void CloseDrawer(Android.Views.View drawer)
        {
            if (drawer != null && openDrawers.Remove(drawer))
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
        }

        public void CloseDrawers()
        {
            foreach (var drawer in openDrawers.ToList())
                CloseDrawer(drawer);
        }

        /// <summary>As Android's: the content at the layout's exact size; a drawer as wide as it asks, as high as the layout.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                var spec = child == Drawer(0) ? GetChildMeasureSpec(widthMeasureSpec, 0, child.LayoutParameters?.Width ?? LayoutParams.MatchParent) : MeasureSpec.MakeMeasureSpec(MeasuredWidth, MeasureSpecMode.Exactly);
                child.Measure(spec, MeasureSpec.MakeMeasureSpec(MeasuredHeight, MeasureSpecMode.Exactly));
            }
        }

        /// <summary>The content at the top left; a closed drawer just off the left edge, an open one on it.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                int left = child == Drawer(0) && !openDrawers.Contains(child) ? -child.MeasuredWidth : 0;
                child.Layout(left, 0, left + child.MeasuredWidth, child.MeasuredHeight);
            }
        }
    }

    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }

        public NestedScrollView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Jumps straight to the position, unlike Android's, which animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => AndroidX.Core.Content.FileProvider.GetUriForFile(context, authority, file);
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Android.App.ActionBar
    {
        public bool HomeButtonEnabled { get; private set; }

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public int HomeAsUpIndicator { get; private set; }

        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;

        public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = resId;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity() { }

        /// <summary>The toolbar acting as action bar, and the action bar it makes.</summary>
        public Android.Support.V7.Widget.Toolbar SupportToolbar { get; private set; }

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportToolbar = toolbar;
            SupportActionBar = toolbar == null ? null : new ActionBar { Title = toolbar.Title };
        }
    }

    public partial class AlertDialog : Android.App.AlertDialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        protected internal AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public new class Builder : Android.App.AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, new AlertDialog(context)) { }

            public Builder(Context context, int themeResId) : base(context, new AlertDialog(context, themeResId)) { }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Toolbar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public IMenu Menu { get; } = new Android.Views.Menu();

        public int NavigationIcon { get; private set; }

        public void SetNavigationIcon(int resId) => NavigationIcon = resId;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        public class MenuItemClickEventArgs : EventArgs, IHandled
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        public class NavigationClickEventArgs : EventArgs
        {
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        /// <summary>The user's tap on a menu item of the toolbar.</summary>
        internal bool PerformMenuItemClick(IMenuItem item)
        {
            return Events.RaiseHandled(MenuItemClick, this, new MenuItemClickEventArgs(true, item));
        }

        internal void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs());
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }

        public SearchView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public string Query { get; private set; } = "";

        public string QueryHint { get; set; }

        public bool Iconified { get; set; } = true;

        /// <summary>The user's typing (and, with submit, the search key).</summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query));
            if (submit)
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query));
        }
    }

    /// <summary>A menu shown over an anchor view; the host picks an item with PerformItemClick.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public class MenuItemClickEventArgs : EventArgs, IHandled
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        private IOnMenuItemClickListener listener;

        public PopupMenu(Context context, Android.Views.View anchor)
        {
            Context = context;
            Anchor = anchor;
        }

        public Context Context { get; }

        public Android.Views.View Anchor { get; }

        public IMenu Menu { get; } = new Android.Views.Menu();

        public MenuInflater MenuInflater => new MenuInflater(Context);

        public bool IsShowing { get; private set; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener l) => listener = l;

        public void Show() => IsShowing = true;

        public void Dismiss() => IsShowing = false;

        internal bool PerformItemClick(IMenuItem item)
        {
            Dismiss();
            return Events.RaiseHandled(MenuItemClick, this, new MenuItemClickEventArgs(true, item), listener?.OnMenuItemClick(item) ?? false);
        }
    }

    /// <summary>
    /// A list whose item views its adapter makes (view holders by view type). MakeItemViews creates
    /// and binds holders for the items from first on, as the layout manager would for those visible.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private Adapter adapter;

        public RecyclerView(Context context) : base(context) { }

        public RecyclerView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public RecyclerView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public const int NoPosition = -1;

        public LayoutManager GetLayoutManager() => layoutManager;

        private LayoutManager layoutManager;

        /// <summary>
        /// The layout manager is kept but never consulted; item views come only from MakeItemViews.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter value)
        {
            if (adapter != null)
                adapter.Changed -= OnAdapterChanged;
            adapter = value;
            if (adapter != null)
                adapter.Changed += OnAdapterChanged;
            RemoveAllViews();
            holders.Clear();
            RequestLayout();
        }

        /// <summary>
        /// Only a new layout is asked for: the bound holders keep their data until MakeItemViews
        /// runs again, unlike Android's, which rebinds the visible items.
        /// </summary>
        private void OnAdapterChanged(object sender, EventArgs e) => RequestLayout();

        public IReadOnlyList<ItemDecoration> ItemDecorations => decorations;

        /// <summary>
        /// Decorations are only listed, never drawn.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        public bool HasFixedSize { get; private set; }

        public void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;

        public bool NestedScrollingEnabled { get; set; } = true;

        public int FirstVisiblePosition { get; private set; }

        /// <summary>
        /// Rebuilds the item views from position on, as many as are shown now (at least one),
        /// instead of scrolling to it.
        /// </summary>
        public void ScrollToPosition(int position) => MakeItemViews(position, Math.Max(1, ChildCount));

        public void SmoothScrollToPosition(int position) => ScrollToPosition(position);

        public ViewHolder FindViewHolderForAdapterPosition(int position) => holders.FirstOrDefault(h => h.AdapterPosition == position);

        public ViewHolder GetChildViewHolder(Android.Views.View child) => holders.FirstOrDefault(h => h.ItemView == child);

        public int GetChildAdapterPosition(Android.Views.View child) => GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;

        /// <summary>The children become bound holders' item views for the items from first on (at most count).</summary>
        internal void MakeItemViews(int first, int count)
        {
            var old = new List<ViewHolder>(holders);
            RemoveAllViews();
            holders.Clear();
            FirstVisiblePosition = Math.Max(0, first);
            if (adapter == null)
                return;
            for (int position = FirstVisiblePosition; position < adapter.ItemCount && position < FirstVisiblePosition + count; position++)
            {
                int viewType = adapter.GetItemViewType(position);
                var holder = old.FirstOrDefault(h => h.ItemViewType == viewType);
                if (holder != null)
                    old.Remove(holder);
                else
                    holder = adapter.OnCreateViewHolder(this, viewType);
                holder.Bind(this, position, viewType);
                adapter.OnBindViewHolder(holder, position);
                holders.Add(holder);
                if (holder.ItemView.Parent is ViewGroup parent)
                    parent.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView)
            {
                ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
            }

            public Android.Views.View ItemView { get; }

            public int AdapterPosition { get; private set; } = NoPosition;

            public int LayoutPosition => AdapterPosition;

            public int Position => AdapterPosition;

            public int ItemViewType { get; private set; }

            public long ItemId { get; private set; } = NoPosition;

            internal RecyclerView Owner { get; private set; }

            internal void Bind(RecyclerView owner, int position, int viewType)
            {
                Owner = owner;
                AdapterPosition = position;
                ItemViewType = viewType;
                ItemId = owner.adapter.GetItemId(position);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal event EventHandler Changed;

            protected Adapter() { }

            protected Adapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => NoPosition;

            public bool HasStableIds { get; set; }

            public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);

            /// <summary>
            /// Every notify call here counts as a whole data set change, unlike Android's, which
            /// updates just the named items.
            /// </summary>
            public void NotifyItemChanged(int position) => Changed?.Invoke(this, EventArgs.Empty);

            public void NotifyItemInserted(int position) => Changed?.Invoke(this, EventArgs.Empty);

            public void NotifyItemRemoved(int position) => Changed?.Invoke(this, EventArgs.Empty);

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed?.Invoke(this, EventArgs.Empty);

            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed?.Invoke(this, EventArgs.Empty);

            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed?.Invoke(this, EventArgs.Empty);
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }

        public bool ReverseLayout { get; set; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation)
        {
            Orientation = orientation;
        }

        public int Orientation { get; }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>A text field's frame: its hint and error, around the EditText child.</summary>
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public TextInputLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        public EditText EditText { get; private set; }

        public string Hint { get; set; }

        public bool HintEnabled { get; set; } = true;

        public string Error { get; set; }

        public bool ErrorEnabled { get; set; }

        public override void AddView(Android.Views.View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is EditText editText && EditText == null)
            {
                EditText = editText;
                if (Hint == null)
                {
                    Hint = editText.Hint;
                    editText.Hint = null;
                }
            }
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }

        public TextInputEditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }

        public FloatingActionButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public void Show() => Visibility = ViewStates.Visible;

        public void Hide() => Visibility = ViewStates.Gone;
    }

    /// <summary>The navigation drawer's content: header views and a menu whose items the user picks.</summary>
    public class NavigationView : FrameLayout
    {
        private readonly List<Android.Views.View> headers = new List<Android.Views.View>();

        public NavigationView(Context context) : base(context) { }

        public NavigationView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public class NavigationItemSelectedEventArgs : EventArgs, IHandled
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }

        private IOnNavigationItemSelectedListener listener;

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu { get; } = new Android.Views.Menu();

        public int HeaderCount => headers.Count;

        public Android.Views.View GetHeaderView(int index) => headers[index];

        public void AddHeaderView(Android.Views.View view)
        {
            headers.Add(view);
            AddView(view);
        }

        public Android.Views.View InflateHeaderView(int res)
        {
            var view = LayoutInflater.From(Context).Inflate(res, this, false);
            AddHeaderView(view);
            return view;
        }

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        public IMenuItem CheckedItem { get; private set; }

        public void SetCheckedItem(int id)
        {
            CheckedItem?.SetChecked(false);
            CheckedItem = Menu.FindItem(id);
            CheckedItem?.SetChecked(true);
        }

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener l) => listener = l;

        /// <summary>The user's tap on a menu item of the drawer.</summary>
        internal bool PerformItemSelected(IMenuItem item)
        {
            return Events.RaiseHandled(NavigationItemSelected, this, new NavigationItemSelectedEventArgs(true, item), listener?.OnNavigationItemSelected(item) ?? false);
        }
    }

    /// <summary>Tabs; set up with a pager, one tab per page titled by the pager's adapter, each shown as its title (a tap selects it).</summary>
    public class TabLayout : HorizontalScrollView
    {
        private readonly List<Tab> tabs = new List<Tab>();
        private Android.Support.V4.View.ViewPager pager;

        public TabLayout(Context context) : base(context) { }

        public TabLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public const int ModeScrollable = 0;
        public const int ModeFixed = 1;

        public int TabMode { get; set; } = ModeFixed;

        public int TabCount => tabs.Count;

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public int SelectedTabPosition => pager?.CurrentItem ?? 0;

        /// <summary>
        /// The tabs are made once from the adapter here; Android's rebuilds them when the adapter's
        /// data set changes.
        /// </summary>
        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            tabs.Clear();
            var adapter = viewPager?.Adapter;
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
                tabs.Add(new Tab(this, i, adapter.GetPageTitleFormatted(i)?.ToString()));
            RemoveAllViews();
            var strip = new LinearLayout(Context);
            foreach (var tab in tabs)
            {
                var view = new TextView(Context) { Text = tab.Text };
                view.Click += (sender, e) => tab.Select();
                strip.AddView(view);
            }
            AddView(strip);
        }

        public sealed class Tab : Java.Lang.Object
        {
            private readonly TabLayout parent;

            internal Tab(TabLayout parent, int position, string text)
            {
                this.parent = parent;
                Position = position;
                Text = text;
            }

            public int Position { get; }

            public string Text { get; set; }

            public Android.Views.View CustomView { get; set; }

            /// <summary>
            /// Only stored: the tab still shows its text, unlike Android's, which shows the custom
            /// view in its place.
            /// </summary>
            public void SetCustomView(Android.Views.View view) => CustomView = view;

            public bool IsSelected => parent.SelectedTabPosition == Position;

            /// <summary>The user's tap on the tab: the pager turns to its page.</summary>
            public void Select()
            {
                if (parent.pager != null)
                    parent.pager.CurrentItem = Position;
            }
        }
    }
}

namespace Android.Support.CustomTabs
{
    public class CustomTabsIntent : AndroidX.Browser.CustomTabs.CustomTabsIntent
    {
        private CustomTabsIntent(Intent intent) : base(intent) { }

        public new class Builder : Java.Lang.Object
        {
            public Builder(AndroidX.Browser.CustomTabs.CustomTabsSession session)
            {
            }

            /// <summary>
            /// The session is ignored and the intent is a plain view intent without the custom tab
            /// extras that Android's builder adds.
            /// </summary>
            public CustomTabsIntent Build() => new CustomTabsIntent(new Intent(Intent.ActionView));
        }
    }

    public class CustomTabsActivityManager : AndroidX.Browser.CustomTabs.CustomTabsActivityManager
    {
        public CustomTabsActivityManager(Android.App.Activity activity) : base(activity) { }
    }
}
