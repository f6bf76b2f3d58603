/*
 * Shows form history as one RecyclerView list of group headers and history rows. The constructor
 * flattens the groups into historyList. A header is an entry with the group key and a null item; a
 * row is an entry with an empty key and its item. GetItemViewType reads that shape to choose
 * Header or Row. OnCreateViewHolder inflates the matching layout and holder, and OnBindViewHolder
 * casts the holder back and fills it from the same entry.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer.FormLayer;
using Client.Core.Helpers;

namespace MiroLor.UI.Adapters
{
    public class FormHistoryAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// These are the view type codes returned by GetItemViewType and handed back to
        /// OnCreateViewHolder: headers are 1 and rows are 0.
        /// </summary>
        private const int Header = 1;
        private const int Row = 0;

        /// <summary>
        /// Built once, in the constructor; ItemCount and every position lookup index into it.
        /// </summary>
        public List<Tuple<string, Client.Core.BusinessLayer.FormLayer.FormHistoryItem>> historyList;

        public FormHistoryAdapter(List<Grouping<string, Client.Core.BusinessLayer.FormLayer.FormHistoryItem>> historyItems)
        {

            //Create Tuple List and Add each grouping header followed by its children items
            historyList = new List<Tuple<string, Client.Core.BusinessLayer.FormLayer.FormHistoryItem>>();
            foreach (var history in historyItems)
            {
                // Example: groups "Today" [a, b] and "Yesterday" [c] give five entries: ("Today",
                // null), ("", a), ("", b), ("Yesterday", null), ("", c). A null key becomes an
                // empty header text.
                var group = new Tuple<string, Client.Core.BusinessLayer.FormLayer.FormHistoryItem>(history.Key ?? "", null);
                historyList.Add(group);
                foreach (var item in history)
                {
                    historyList.Add(new Tuple<string, Client.Core.BusinessLayer.FormLayer.FormHistoryItem>("", item));
                }
            }
        }

        public override int ItemCount { get { return historyList.Count; } }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The holder type comes from GetItemViewType through OnCreateViewHolder. A Header
            // holder is therefore a FormHistoryGroupHolder, and any other holder is a
            // FormHistoryItemHolder.
            if (holder.ItemViewType == Header)
            {
                var headerHolder = holder as FormHistoryGroupHolder;
                headerHolder.HeaderText.Text = historyList[position].Item1;
            }
            else
            {
                var itemHolder = holder as FormHistoryItemHolder;

                // Row entries carry a non-null item, because a null item is exactly what marks a
                // header.
                var item = historyList[position].Item2;

                itemHolder.ModifiedBy.Text = item.Text;
                itemHolder.ModifiedDateTime.Text = item.DateTimeText;

                itemHolder.FormStatus.SetImageResource(GetHistoryStatusIcon(item));
            }

        }

        public override int GetItemViewType(int position)
        {
            //Don't need to look for secondary item type for this example since we don't have differently structued
            //main views.
            var historyItem = historyList[position];
            // An entry is a header when its item is null, whatever its key. Item entries carry
            // their item, so they are rows.
            if (historyItem.Item2 == null)
            {
                return Header;
            }
            return Row;
        }

        private int GetHistoryStatusIcon(FormHistoryItem item)
        {
            // CREATED maps to the saved-locally icon and TRANSFER to the saved-on-server icon.
            // COMPLETED, and any other type, maps to the completed icon.
            switch (item.Type)
            {
                case HistoryType.CREATED:
                    return Resource.Drawable.images_icon_history_saved_local;
                case HistoryType.TRANSFER:
                    return Resource.Drawable.images_icon_history_saved_server;
                case HistoryType.COMPLETED:
                default:
                    return Resource.Drawable.images_icon_history_completed;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == Header)
            {
                var headerView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_form_history_header, parent, false);

                return new FormHistoryGroupHolder(
                    headerView
                );

            }


            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_form_history_item, parent, false);

            return new FormHistoryItemHolder(view);
        }
    }

    public class FormHistoryItemHolder : RecyclerView.ViewHolder
    {
        public TextView ModifiedBy { get; private set; }
        public TextView ModifiedDateTime { get; private set; }
        public ImageView FormStatus { get; set; }

        public FormHistoryItemHolder(View itemView) : base(itemView)
        {
            // Each view is looked up once per inflated row, so binding only sets text and an
            // image.
            ModifiedBy = itemView.FindViewById<TextView>(Resource.Id.history_list_item_modified_by);
            ModifiedDateTime = itemView.FindViewById<TextView>(Resource.Id.form_history_list_item_datetime);
            FormStatus = itemView.FindViewById<ImageView>(Resource.Id.history_list_item_status);
        }
    }

    public class FormHistoryGroupHolder : RecyclerView.ViewHolder
    {
        public TextView HeaderText { get; set; }

        public FormHistoryGroupHolder(View itemView) : base(itemView)
        {
            // Looked up once per inflated header, so binding only sets the text.
            HeaderText = itemView.FindViewById<TextView>(Resource.Id.form_history_list_header_text);
        }
    }
}
