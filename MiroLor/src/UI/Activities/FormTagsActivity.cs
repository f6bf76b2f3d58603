/*
 * Edits the tag list of one form: typing shows matching suggestions, a suggestion or the typed
 * text can be added, and tags can be removed. SetupView builds a sorted local list of the form's
 * tag names, leaving out those marked for deletion, and shows it through a FormTagsAdapter with an
 * empty suggestion list. Each text change rebuilds the adapter from that local list plus fresh
 * suggestions. Additions and removals change the local list at once and pass the change to
 * FormManager on a worker thread. Handlers are attached on resume and detached on pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Content;
using Android.Support.V7.Widget;
using Client.Core;
using Client.Core.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.BusinessLayer;
using MiroLor.UI.Adapters;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.Common;

namespace MiroLor.UI.Activities
{
    [Activity(Theme = "@style/DrabeRiaMaterial", WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class FormTagsActivity : BaseActivity
    {
        // ui control declarations
        LinearLayout mainLayout;
        EditText searchTags;
        RecyclerView tagsList;
        /// <summary>
        /// Shared empty list given to the adapter whenever no suggestions are shown.
        /// </summary>
        List<string> emptySuggestionsList = new List<string>();
        LinearLayout formtags_add_container;
        FormDetailsViewModel details_viewModel;
        TextView addNewTag;
        ImageView formtags_addBtn;

        /// <summary>
        /// Local copy of the form's tag names that the adapter is built from. ApplyExistingTag and
        /// RemoveTag change it before FormManager is told.
        /// </summary>
        List<string> currentFormTags;
        FormManager formManager;
        FormTagsParams parms;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.FormTags);
            SetupToolbar(JargonManager.TAGS_TITLE, int.MinValue, false);
        }


        protected override void SetupView()
        {
            formManager = Services.Get<FormManager>();
            parms = Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.FormTags) as FormTagsParams;

            currentFormTags = GetCurrentFormTags(parms.Form.Tags);

         
         
            details_viewModel = Services.Get<FormManager>().GetFormDetailsViewModel(parms.Form);
            currentFormTags.Sort();
            mainLayout = FindViewById<LinearLayout>(Resource.Id.FormTagsMainLayout);

            tagsList = FindViewById<RecyclerView>(Resource.Id.FormTags_recyclerview);
            tagsList.SetLayoutManager(new LinearLayoutManager(this));
            tagsList.SetAdapter(new FormTagsAdapter(this, currentFormTags, emptySuggestionsList));

            searchTags = FindViewById<EditText>(Resource.Id.Formtags_enter);
            searchTags.Hint = JargonManager.FORM_ATTACHMENTS_INFO_TAGS_PLACEHOLDER;

            formtags_add_container = FindViewById<LinearLayout>(Resource.Id.Formtags_add_container);
            addNewTag = FindViewById<TextView>(Resource.Id.Formtags_addNewTag);
            formtags_addBtn = FindViewById<ImageView>(Resource.Id.Formtags_addBtn);

            formtags_add_container.Visibility = ViewStates.Gone;
            mainLayout.RequestFocus();

      
        }

        /// <summary>
        /// Gets the current form tags.
        /// </summary>
        /// <returns>The current form tags.</returns>
        /// <param name="tags">Tags.</param>
        private List<string> GetCurrentFormTags(List<TagDef> tags)
        {

            // Example: tag A with Operation Delete and tag B with any other operation give the
            // list [B].
            return tags.Where(x=>x.Operation != Operations.Delete).Select(x => x.Name).ToList();
        }


        protected override void ActivityOnPause()
        {
            formtags_add_container.Click -= ClickToAddNewTag;
            searchTags.TextChanged -= Formtags_enter_TextChanged;
            searchTags.EditorAction -= SearchTags_EditorAction;
            formtags_addBtn.Click -= ClickToAddNewTag;
        }



        protected override void ActivityOnResume()
        {
        
            searchTags.EditorAction+=SearchTags_EditorAction;
            searchTags.TextChanged += Formtags_enter_TextChanged;
            formtags_add_container.Click += ClickToAddNewTag;
            formtags_addBtn.Click += ClickToAddNewTag;
        }


        /// <summary>
        /// Pressing the keyboard action key acts like tapping the add row; the sender and arguments
        /// are not used.
        /// </summary>
        void SearchTags_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            ClickToAddNewTag(null, null);
        }

        /// <summary>
        /// Adds text tag as new tag to form
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        void ClickToAddNewTag(object sender, EventArgs e)
        {
            // The text is trimmed before the check and before adding, so "  red " adds "red".
            // Blank text, or a form whose details deny creating tags, does nothing.
            if (!string.IsNullOrWhiteSpace(searchTags.Text.Trim()) && details_viewModel.CanCreateTags)
            { 
                var newTag = searchTags.Text.Trim();

                ApplyExistingTag(newTag);
                // Clearing the box raises TextChanged, whose blank-text branch rebuilds the list
                // from currentFormTags, which now holds the new tag.
                searchTags.Text = "";
                HideKeyboard();
            }
        }



        public void ApplyExistingTag(string tag)
        {

            // An exact, case-sensitive match already in the list makes this do nothing, so no
            // duplicate is added or sent.
            if (!currentFormTags.Contains(tag))
            {
                currentFormTags.Add(tag);

                // The FormManager call is queued to a worker thread, and its result is not checked
                // here.
                Threads.InvokeToWorkerThread(async () => await formManager.AddTag(parms.Form, tag));

            }

        }

        public void RemoveTag(string tag)
        {
            // FormManager.RemoveTag is queued even when the tag was not in the local list. This
            // method does not rebuild the adapter.
            currentFormTags.Remove(tag);


            Threads.InvokeToWorkerThread(async () => await formManager.RemoveTag(parms.Form, tag));

        }


        /// <summary>
        ///  Searching tags automattically while typing
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        void Formtags_enter_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Sorting on every text change keeps tags added since the last change in order before
            // the adapter is rebuilt.
            currentFormTags.Sort();
            // only list added tags
            if (string.IsNullOrWhiteSpace(searchTags.Text))
            {

                tagsList.SetAdapter(new FormTagsAdapter(this, currentFormTags, emptySuggestionsList));
                ClearNewTagText();
                return;
            }


            // Up to 10 suggestions for the typed text. Any match hides the add row and shows the
            // suggestions instead.
            List<string> suggestions = formManager.GetTags(searchTags.Text, 10);

            if (suggestions.Count > 0)
            {
                ClearNewTagText();
                tagsList.SetAdapter(new FormTagsAdapter(this, currentFormTags, suggestions));
                return;
            }

            // With no suggestions, the add row appears only if tags may be created; otherwise the
            // previous adapter stays. The label uses the untrimmed text, while adding trims it.
            if (details_viewModel.CanCreateTags)
            {

                tagsList.SetAdapter(new FormTagsAdapter(this, currentFormTags, emptySuggestionsList));

                addNewTag.Text = JargonManager.FORM_ATTACHMENTS_INFO_TAGS_ADD + " '" + searchTags.Text + "'";

                // The zoom animation plays only when the row turns visible, not on every keystroke
                // while it is already showing.
                if (formtags_add_container.Visibility != ViewStates.Visible)
                {
                    formtags_add_container.Visibility = ViewStates.Visible;
                    var anim = AnimationUtils.LoadAnimation(this, Resource.Animation.zoomOutNoAlphaQuick);
                    formtags_add_container.StartAnimation(anim);
                }
            }

        }


        private void ClearNewTagText()
        {

            addNewTag.Text = "";

            formtags_add_container.Visibility = ViewStates.Gone;
            // The hiding animation starts on every call, even when the row was already hidden.
            var anim = AnimationUtils.LoadAnimation(this, Resource.Animation.zoomInNoAlphaQuick);
            formtags_add_container.StartAnimation(anim);

        }







    }





}
