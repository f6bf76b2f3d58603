/*
 * Manages the recent-templates area of an activity's layout. It switches between a horizontal
 * RecyclerView of templates and an empty-state panel with onboarding text and a get-started
 * button. The constructor finds every view through the activity, so it must run after a content
 * view containing those ids is set. It then attaches the adapter, sets a horizontal layout manager
 * and fills in the texts. Callers then use Populate or ShowEmptyState to choose which of the two
 * views is visible.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using MiroLor.UI.Adapters;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;

namespace MiroLor.UI.Helpers
{
    public class RecentTemplatesHelper
    {
        Activity activity;
        TemplatesAdapter recentTemplatesAdapter;

        public TextView Text1 { get; set; }
        public TextView Text2 { get; set; }
        public TextView Text3 { get; set; }
        public Button Btn1 { get; set; }

        public LinearLayout EmptyRecentTemplatesContainer { get; set; }
        public RecyclerView RecentTemplatesList { get; set; }

        public RecentTemplatesHelper (Activity activity)
        {
            this.activity = activity;
            EmptyRecentTemplatesContainer = activity.FindViewById<LinearLayout> (Resource.Id.emptyRecentTemplatesView);
            RecentTemplatesList = activity.FindViewById<RecyclerView> (Resource.Id.recyclerViewRecentTemplates);
            Text1 = activity.FindViewById<TextView> (Resource.Id.emptyRecentTemplatesMessage1TextView);
            Btn1 = activity.FindViewById<Button> (Resource.Id.getStartedButton);
            Text2 = activity.FindViewById<TextView> (Resource.Id.emptyRecentTemplatesMessage2TextView);
            Text3 = activity.FindViewById<TextView> (Resource.Id.emptyRecentTemplatesMessage3TextView);

            recentTemplatesAdapter = new TemplatesAdapter (TemplatesAdapter.Component.HorizontalRecents);
            RecentTemplatesList.SetAdapter (recentTemplatesAdapter);

            SetupPage ();
        }

        private void SetupPage ()
        {
            var RTLayoutManager = new LinearLayoutManager (activity);
            RTLayoutManager.Orientation = LinearLayoutManager.Horizontal;
            RecentTemplatesList.SetLayoutManager (RTLayoutManager);

            Text1.Text = JargonManager.FORM_NOACTIVITYYET;
            Text2.Text = JargonManager.ONBOARDING_WELCOME_BUILDFORM_MESSAGE1;
            Text3.Text = JargonManager.ONBOARDING_WELCOME_BUILDFORM_MESSAGE2;
            Btn1.Text = JargonManager.FORM_BUILDYOURFIRSTFORM;
        }

        public void Populate (List<TemplateListViewModel> items)
        {
            // The empty state is hidden before the list is shown, so after this call only the list
            // is visible.
            EmptyRecentTemplatesContainer.Visibility = ViewStates.Gone;
            RecentTemplatesList.Visibility = ViewStates.Visible;

            // The whole data set is replaced and then redrawn, rather than updated item by item.
            recentTemplatesAdapter.UpdateResults (items);
            recentTemplatesAdapter.NotifyDataSetChanged ();
        }

        public void ShowEmptyState ()
        {
            // Only the visibility changes; the adapter keeps its last items.
            RecentTemplatesList.Visibility = ViewStates.Gone;
            EmptyRecentTemplatesContainer.Visibility = ViewStates.Visible;
        }
    }
}
