/*
 * Lists forms in a RecyclerView as header and form rows, for either the recent-forms screen or the
 * full forms list. The Component given to the constructor decides two things: which
 * UpdateFormsList overload fills groupedForms, and which screen gets the actions-button click.
 * groupedForms keeps one shape throughout: a header entry holds its title and a null view model,
 * and a form entry holds an empty title and its form. GetItemViewType reads the title to choose
 * header or row. OnCreateViewHolder inflates the matching layout and wires clicks once per holder,
 * and OnBindViewHolder fills the views.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Client.Core.ViewModels;
using Android.App;
using MiroLor.UI.Activities;
using Android.OS;
using Client.Core.Helpers;
using System;
using Client.Core.BusinessLayer;
using Android.Support.V4.App;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Adapters
{
    public class FormsListAdapter : RecyclerView.Adapter
    {
        public enum Component
        {
            RecentForms,
            FormsList
        }

        /// <summary>
        /// Fixed at construction. The UpdateFormsList overload that does not match it leaves the
        /// list untouched.
        /// </summary>
        private Component component;

        /// <summary>
        /// These are the view type codes passed between GetItemViewType, OnCreateViewHolder and
        /// OnBindViewHolder: headers are 1 and rows are 0.
        /// </summary>
        private const int Header = 1;
        private const int Row = 0;

        public List<Tuple<string, FormListViewModel>> groupedForms;

        public Android.App.Activity parent;
        public Android.Support.V4.App.Fragment fragment;

        public int itemSelected = -1;
        public FormListViewModel formSelected;

        /// <summary>
        /// For the FormsList screen, replaces the contents with one header per group followed by
        /// that group's forms. It raises no change notification on the RecyclerView itself.
        /// </summary>
        public void UpdateFormsList(ObservableRangeCollection<Client.Core.Helpers.Grouping<string, FormListViewModel>> forms)
        {
            if (component == Component.FormsList)
            {
                groupedForms.Clear();
                foreach (var group in forms)
                {
                    //Add the format for the header for each form list
                    var groupHeader = new Tuple<string, FormListViewModel>(
                        string.Format("{0} ({1})", group.Key, group.Count),
                        null
                        );
                    // The header text is the key followed by the group size, e.g. "Drafts (3)" for
                    // a group of three forms.
                    groupedForms.Add(groupHeader);

                    //Then for each form add the child
                    foreach (var form in group)
                    {
                        var formItem = new Tuple<string, FormListViewModel>("", form);
                        groupedForms.Add(formItem);
                    }
                }
            }
        }

        /// <summary>
        /// For the RecentForms screen, replaces the contents with a single header, the upper-cased
        /// forms label, followed by every form in the given order. Like the other overload, it
        /// raises no change notification.
        /// </summary>
        public void UpdateFormsList(List<FormListViewModel> forms)
        {
            if (component == Component.RecentForms)
            {
                groupedForms.Clear();
                //Add the format for the header for each form list
                var groupHeader = new Tuple<string, FormListViewModel>(
                    JargonManager.MENU_FORMS.ToUpper() ?? "",
                    null
                    );
                groupedForms.Add(groupHeader);

                //Then for each form add the child
                foreach (var form in forms)
                {
                    var formItem = new Tuple<string, FormListViewModel>("", form);
                    groupedForms.Add(formItem);
                }

            }
        }

        public FormsListAdapter(Android.App.Activity parent, Component component)
        {
            this.parent = parent;
            this.component = component;
            groupedForms = new List<Tuple<string, FormListViewModel>>();
        }

        public override int ItemCount { get { return groupedForms.Count; } }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            //Check if is a slecetable option, if not then is a header and needs to be treated differently.
            if (holder.ItemViewType == Row)
            {
                var itemHolder = holder as FormsListHolder;

                // Reads by AdapterPosition, the holder's current place in the data, rather than by
                // the position argument.
                var form = groupedForms[holder.AdapterPosition];

                var formListVm = form.Item2;

                itemHolder.FormName.Text = formListVm.Name;
                // With tags, the second line is the status, a comma and the tag count, e.g. status
                // "Draft" with 2 tags gives "Draft, 2 " plus the tag label. Without tags it is the
                // status alone.
                var tagsString = formListVm.HasTags ? $", {formListVm.Tags.Length} {JargonManager.TAG_OR_TAGS}" : "";
                itemHolder.DateTime.Text = formListVm.Status + tagsString;

                //Set Image
                itemHolder.FormStatus.SetImageResource(GetFormStatusIcon(formListVm));
            }
            else if (holder.ItemViewType == Header)
            {
                var headerHolder = holder as FormsListGroupHolder;
                headerHolder.HeaderText.Text = groupedForms[holder.AdapterPosition].Item1;
            }
        }

        public override int GetItemViewType(int position)
        {
            //Don't need to look for secondary item type for this example since we don't have differently structued
            //main views.
            var form = groupedForms[position];
            // Headers are the only entries with a non-empty title, because form entries are built
            // with "".
            if (!string.IsNullOrEmpty(form.Item1))
            {
                return Header;
            }
            return Row;
        }

        private int GetFormStatusIcon(FormListViewModel form)
        {
            // The checks run in order. A form with a RevisionId gets the new icon even if
            // Completed is true or a TransferDate is set. The incoming icon shows only when there
            // is no RevisionId and Completed is false.
            if (form.RevisionId != null)
                return Resource.Drawable.images_icon_status_new;
            else if (form.Completed)
                return Resource.Drawable.images_icon_status_complete;
            else if (form.TransferDate != null)
                return Resource.Drawable.images_icon_status_incoming;
            else
                return Resource.Drawable.images_icon_status_not_complete;
        }

        void ItemView_Click(object sender, EventArgs e, int position)
        {
            // NoPosition means the holder is no longer tied to a data entry, so the click is
            // ignored.
            if (position == RecyclerView.NoPosition) return;
            //Need to use the grouped list otherwise headers get counted in the index.
            var form = groupedForms[position].Item2;

            // OnFormClick runs on a worker thread through the helper, not on the UI thread that
            // raised the click.
            Client.Core.Helpers.Threads.InvokeToWorkerThread(
                    () => { Services.Get<FormListManager>().OnFormClick(form); }
                );
        }

        /// <summary>
        /// Passes the clicked form to a FormActionsClick method chosen by component. RecentForms
        /// goes to a RecentItemsActivity parent, FormsList goes to a FormListActivity parent, and
        /// any other value goes to the fragment field.
        /// </summary>
        void ActionsClick(object sender, EventArgs e, int position)
        {
            if (position == RecyclerView.NoPosition) return;
            //Ask the correct parent for the form list to perform the actions. 
            if (component == Component.RecentForms)
                ((parent as RecentItemsActivity)).FormActionsClick(groupedForms[position].Item2);
            else if (component == Component.FormsList)
                ((parent as FormListActivity)).FormActionsClick(groupedForms[position].Item2);
            else
                ((fragment as FormSearchFragment)).FormActionsClick(groupedForms[position].Item2);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            //If is a header then we must display as a different view to those of the items.
            if (viewType == Header)
            {
                return new FormsListGroupHolder(
                    LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_forms_group_header, parent, false)
                );

            }


            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_forms_item, parent, false);

            // Click handlers are attached here, once per holder, instead of on every bind. They
            // read holder.AdapterPosition only when a click happens, so a recycled holder reports
            // the row it currently shows.
            var holder = new FormsListHolder(view);

            //Bind Events in the View not the Binder.
            holder.ActionsContainer.Click += (object sender, EventArgs EventArgs) =>
            {
                ActionsClick(sender, EventArgs, holder.AdapterPosition);
            };

            holder.ItemView.Click += (object sender, EventArgs EventArgs) =>
            {
                ItemView_Click(sender, EventArgs, holder.AdapterPosition);
            };

            return holder;
        }
    }

    public class FormsListHolder : RecyclerView.ViewHolder
    {
        public TextView FormName { get; private set; }
        public TextView DateTime { get; private set; }
        public LinearLayout ActionsContainer { get; private set; }
        public ImageView FormStatus { get; set; }

        public FormsListHolder(View itemView) : base(itemView)
        {
            FormName = itemView.FindViewById<TextView>(Resource.Id.list_forms_item_text);
            DateTime = itemView.FindViewById<TextView>(Resource.Id.list_forms_item_desc);
            ActionsContainer = itemView.FindViewById<LinearLayout>(Resource.Id.list_form_item_action_container);
            FormStatus = itemView.FindViewById<ImageView>(Resource.Id.list_form_item_status);

            //From Lollipop MR1, need to display flag.png which is the filled version of the flag, otherwise shows as empty.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
            {
                var actionsImage = itemView.FindViewById<ImageView>(Resource.Id.list_form_item_action_imageview);
                actionsImage.SetImageResource(Resource.Drawable.flag);
            }
            else
            {
                var actionsImage = itemView.FindViewById<ImageView>(Resource.Id.list_form_item_action_imageview);
                actionsImage.SetImageResource(Resource.Drawable.flag_outline);
            }
        }
    }

    public class FormsListGroupHolder : RecyclerView.ViewHolder
    {
        public TextView HeaderText { get; set; }

        public FormsListGroupHolder(View itemView) : base(itemView)
        {
            HeaderText = itemView.FindViewById<TextView>(Resource.Id.list_forms_header_text);
        }
    }
}
