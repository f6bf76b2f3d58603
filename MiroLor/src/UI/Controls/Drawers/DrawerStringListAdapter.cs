/*
 * Drawer adapter that shows each item as plain text in a single TextView per row, taken from the
 * given layout.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;


namespace MiroLor.UI.Controls.Drawers
{
    public class DrawerStringListAdapter : DrawerListAdapter
    {
        public DrawerStringListAdapter(object[] dataset, int listItemResourceId) : base(dataset, listItemResourceId)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Only the view with id Android.Resource.Id.Text1 is kept, and it becomes the holder's
            // item view. When the layout's root carries that id, FindViewById returns the root
            // itself.
            return new ViewHolder(LayoutInflater.From(parent.Context)
                                                .Inflate(listItemResourceId, parent, false)
                                                .FindViewById<TextView>(Android.Resource.Id.Text1));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holderRaw, int position)
        {
            ViewHolder holder = (ViewHolder)holderRaw;
            // An item that is not a string gives null through the as cast rather than throwing.
            holder.textView.Text = dataset[position] as string;
        }

        public class ViewHolder : RecyclerView.ViewHolder
        {
            public readonly TextView textView;
            public ViewHolder(TextView v) : base(v)
            {
                textView = v;
            }
        }
    }
}
