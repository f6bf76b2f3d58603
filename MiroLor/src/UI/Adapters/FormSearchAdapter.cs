/*
 * Feeds a RecyclerView with form search results held by the SearchManager, binding each form's
 * name, its status text with a tag count, and a status icon. When the manager's IncludeRemote flag
 * is set, the last position reports view type 1 and is inflated from a separate connect layout
 * with its own prompt text. Click handlers are wired once per holder in OnCreateViewHolder. A row
 * tap hands the form to FormListManager on a worker thread, while a tap on the actions container
 * passes the form to the owning fragment.
 */
using System;
using Android.Support.V7.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using MiroLor.UI.Fragments;
using static Client.Core.Helpers.Services;

namespace MiroLor.UI.Adapters
{
    public class FormSearchAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The collection read from SearchManager at construction; ItemCount, binding and both
        /// click handlers index into it by position.
        /// </summary>
        ObservableRangeCollection<FormListViewModel> forms;
        FormSearchFragment parent;
        SearchManager searchManager;

        public FormSearchAdapter(FormSearchFragment parent)
        {
            this.parent = parent;
            forms = Get<SearchManager>().FormSearchResults;
            searchManager = Get<SearchManager>();
        }

        public override int ItemCount => forms.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var searchHolder = holder as FormsListHolder;

            var current = forms[position];
            searchHolder.FormName.Text = current.Name;
            // Example: a form with three tags and status "Draft" shows "Draft, 3 " followed by the
            // jargon tag word, while a form without tags shows its status alone.
            var tagText = current.HasTags ? $", {current.Tags.Length} {JargonManager.TAG_OR_TAGS}" : "";

            searchHolder.DateTime.Text = current.Status + tagText;

            searchHolder.FormStatus.SetImageResource(GetFormStatusIcon(current));
        }

        /// <summary>
        /// Type 1 is returned only for the final position, and only while remote search is on;
        /// OnCreateViewHolder uses it to pick the connect layout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == forms.Count - 1 && searchManager.IncludeRemote)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The checks run in priority order: a revision id outranks a transfer date, which outranks
        /// completion, so a completed form that has a transfer date shows the in-review icon.
        /// </summary>
        int GetFormStatusIcon(FormListViewModel form)
        {
            if (form.RevisionId != null)
            {
                return Resource.Drawable.icn_forms_rejected;
            }
            if (form.TransferDate != null)
            {
                return Resource.Drawable.icn_forms_inreview;
            }
            if (form.Completed)
            {
                return Resource.Drawable.icn_forms_complete;
            }
            return Resource.Drawable.icn_forms_incomplete;
        }

        /// <summary>
        /// The form is read here on the UI thread before the hand-off, so the worker thread
        /// receives the model itself rather than a position.
        /// </summary>
        void ItemView_Click(object sender, EventArgs e, int position)
        {
            if (position == RecyclerView.NoPosition) return;
            var form = forms[position];
            // Async because it's not entirely clear this doesn't take a long time to
            // run through.
            Threads.InvokeToWorkerThread(() => Get<FormListManager>().OnFormClick(form));
        }

        void ActionsClick(object sender, EventArgs e, int position)
        {
            if (position == RecyclerView.NoPosition) return;
            parent.FormActionsClick(forms[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            Android.Views.View itemView;

            // Any view type other than 0 gets the connect layout, and its prompt text is set once
            // at inflation, not on bind.
            if (viewType == 0)
                itemView = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.form_search_item, parent, false);
            else 
            {
                itemView = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.part_SearchConnect, parent, false);
                itemView.FindViewById<Android.Widget.TextView>(Resource.Id.notFindingyourFormTextView).Text = JargonManager.SEARCH_NOTFINDINGYOURFORM;
            }

            var holder = new FormsListHolder(itemView);
            // AdapterPosition is read when the click happens, not when the holder is created, so a
            // recycled holder targets its current row. It is -1 while a layout is pending, and
            // such a click is then ignored.
            holder.ActionsContainer.Click += (object sender, EventArgs EventArgs) => ActionsClick(sender, EventArgs, holder.AdapterPosition);
            holder.ItemView.Click += (object sender, EventArgs EventArgs) =>
             ItemView_Click(sender, EventArgs, holder.AdapterPosition);
            return holder;
        }
    }
}
