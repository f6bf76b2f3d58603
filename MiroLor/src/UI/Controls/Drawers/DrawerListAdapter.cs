/*
 * Base for drawer list adapters: it stores the item array and the row layout id for subclasses to
 * inflate, and reports the array length as the item count.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;


namespace MiroLor.UI.Controls.Drawers
{
    public abstract class DrawerListAdapter : RecyclerView.Adapter
    {
        protected int listItemResourceId;
        public object[] dataset { get; private set; }

        public DrawerListAdapter(object[] dataset, int listItemResourceId)
        {
            this.dataset = dataset;
            this.listItemResourceId = listItemResourceId;
        }
        public override int ItemCount => dataset.Length;
    }
}
