// Stand-in for the BottomSheet Android binding (com.cocosw.bottomsheet; no registry serves it): a
// dialog with a title and a menu of actions, one text view each; picking one (a tap on it, or
// PerformItemClick) dismisses the sheet and tells the listener the item's id.
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Cocosw.BottomSheetActions
{
    public class BottomSheet : Dialog
    {
        private IDialogInterfaceOnClickListener listener;

        private BottomSheet(Context context) : base(context) { }

        public IMenu Menu { get; } = new Android.Views.Menu();

        /// <summary>The most items shown before "more", from an integer resource.</summary>
        public int Limit { get; private set; }

        /// <summary>Shows the menu's items again, after they changed.</summary>
        public void Invalidate() => ShowItems();

        protected override void OnCreate(Bundle savedInstanceState) => ShowItems();

        private void ShowItems()
        {
            var content = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            foreach (var item in Enumerable.Range(0, Menu.Size()).Select(Menu.GetItem).Where(i => i.IsVisible))
            {
                var row = new TextView(Context) { Text = item.TitleFormatted };
                row.Click += (sender, e) => PerformItemClick(item);
                content.AddView(row);
            }
            SetContentView(content);
        }

        internal void PerformItemClick(IMenuItem item)
        {
            Dismiss();
            listener?.OnClick(this, item.ItemId);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly BottomSheet sheet;

            public Builder(Activity context)
            {
                sheet = new BottomSheet(context);
            }

            public Builder Title(string title)
            {
                sheet.SetTitle(title);
                return this;
            }

            public Builder Listener(IDialogInterfaceOnClickListener listener)
            {
                sheet.listener = listener;
                return this;
            }

            public Builder Limit(int limitRes)
            {
                sheet.Limit = limitRes;
                return this;
            }

            public BottomSheet Build() => sheet;
        }
    }
}
