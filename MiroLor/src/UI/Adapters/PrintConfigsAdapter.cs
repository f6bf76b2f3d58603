/*
 * Lists print configurations as RecyclerView rows, each with a name, an included-pages line and a
 * selection icon, and lets the user select at most one. itemSelected holds the selected position,
 * with -1 meaning none. A click toggles that value, clears the share screen's pages field, moves
 * focus to that screen's print config list and rebinds all rows. OnBindViewHolder shows the icon
 * only on the selected row, and ClearSelections resets to none the same way.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using DrabeRia.Common.Contracts.Shared.Types;

namespace MiroLor.UI.Adapters
{
    public class PrintConfigsAdapter : RecyclerView.Adapter
    {
        public List<PrintConfigDef> printConfigs;
        public Android.App.Activity parent;
        public int itemSelected = -1;

        public PrintConfigsAdapter(List<PrintConfigDef> printConfigs, Android.App.Activity parent)
        {
            this.printConfigs = printConfigs;
            this.parent = parent;
        }

        public override int ItemCount { get { return printConfigs.Count; } }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var itemHolder = holder as PrintConfigsHolder;

            if (itemHolder != null)
            {
                itemHolder.Name.Text = printConfigs[position].name;
                itemHolder.Pages.Text = $"{JargonManager.FORM_SHARE_PRINTCONFIG_INCLUDEDPAGES} {printConfigs[position].pages}";
                // Invisible, unlike Gone, keeps the icon's space, so the row layout does not shift
                // when the selection moves.
                itemHolder.SelectedIcon.Visibility = itemSelected == position ? ViewStates.Visible : ViewStates.Invisible;
            }

        }

        void ItemView_Click(object sender, EventArgs e, int position)
        {
            var formShareActivity = (parent as Activities.FormShareActivity);
            formShareActivity.pages.Text = "";
            formShareActivity.printConfigs.RequestFocus();
            // Clicking the selected row deselects it, and clicking any other row selects that row.
            // Example: with 2 selected, clicking 2 gives -1 and clicking 4 gives 4.
            itemSelected = position == itemSelected ? -1 : position;
            // Rebinds every row, so the previous row's icon is hidden as well as the new row's
            // icon shown.
            NotifyDataSetChanged();
        }

        public void ClearSelections()
        {
            itemSelected = -1;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_form_print_config_item, parent, false);

            var holder = new PrintConfigsHolder(view);

            //Bind Events in the View not the Binder.
            holder.ItemView.Click += (object sender, EventArgs EventArgs) =>
            {
                // AdapterPosition is read at click time, so the toggle uses the row this holder
                // shows now.
                ItemView_Click(sender, EventArgs, holder.AdapterPosition);
            };

            return holder;
        }
    }

    public class PrintConfigsHolder : RecyclerView.ViewHolder
    {
        public TextView Name { get; private set; }
        public TextView Pages { get; private set; }
        public ImageView SelectedIcon { get; private set; }

        public PrintConfigsHolder(View itemView) : base(itemView)
        {
            Name = itemView.FindViewById<TextView>(Resource.Id.print_config_name);
            Pages = itemView.FindViewById<TextView>(Resource.Id.print_config_pages);
            SelectedIcon = itemView.FindViewById<ImageView>(Resource.Id.print_config_item_select);
        }
    }
}
