/*
 * Shows the form's data-layout tabs in a ViewPager with a TabLayout header, for the
 * FormEditorActivity that hosts it. OnCreateView builds a DataLayoutTabAdapter from the first data
 * layout and the form's values map. OnResume then subscribes to PropertyChanged on each tab view
 * model of that layout, and OnPause unsubscribes the same set. When a tab's Visible property
 * changes, the handler rebuilds the adapter's visible-tab list on the UI thread so the header and
 * pages follow it.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using MiroLor.UI.Adapters;
using System.Linq;
using System.ComponentModel;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;

namespace MiroLor.UI.Fragments
{
    public class FieldViewFragment : Fragment, ILockable
    {
        public const int MarginTop = 20;
        public const int MarginLeft = 0;
        public const int MarginBottom = 0;
        public const int MarginRight = 0;

        public TabLayout tabLayout;

        private DataLayoutTabAdapter tabAdapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A direct cast, so hosting this fragment in any other activity throws here.
            var formEditActivity = (FormEditorActivity)Activity;

            var view = inflater.Inflate(Resource.Layout.FragmentFieldView, container, false);

            var tabContentViewPager = view.FindViewById<ViewPager>(Resource.Id.content_viewpager_tabscontent);
            // With no data layouts the adapter stays null, and the pager is left without one.
            if (formEditActivity.Form.Template.DataLayouts.Count > 0)
            {
                this.tabAdapter = new DataLayoutTabAdapter(ChildFragmentManager, formEditActivity.Form.Template.DataLayoutVMs[0], formEditActivity.Form.ValuesMap);
            }
            tabContentViewPager.Adapter = this.tabAdapter;
            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabs_tabsheader);
            // Builds the tab header from the pager's adapter, so it must run after the adapter is
            // assigned.
            tabLayout.SetupWithViewPager(tabContentViewPager);

            return view;
        }

        public void Lock(bool locked)
        {
        }

        public override void OnResume()
        {
            base.OnResume();

            var activity = Activity as FormEditorActivity;
            // Uses the same guard and the same tab list as OnPause, so each subscribe is paired
            // with one unsubscribe.
            if (activity?.Form?.Template != null && activity.Form.Template.DataLayouts.Count > 0)
            {
                foreach (var page in activity.Form.Template.DataLayoutVMs[0].DataLayoutTabVMs)
                {
                    page.PropertyChanged += Tab_PropertyChanged;
                }
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            var activity = Activity as FormEditorActivity;
            if (activity?.Form?.Template != null && activity.Form.Template.DataLayouts.Count > 0)
            {
                foreach (var page in activity.Form.Template.DataLayoutVMs[0].DataLayoutTabVMs)
                {
                    page.PropertyChanged -= Tab_PropertyChanged;
                }
            }
        }

        void Tab_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var tab = (DataLayoutTab)sender;

            if (e.PropertyName == "Visible" && this.tabLayout != null)
            {
                // The adapter is changed on the UI thread, since Android views and their adapters
                // may be changed only there.
                Threads.InvokeToUIThread(() =>
                {
                    var activity = Activity as FormEditorActivity;
                    var pages = activity.Form.Template.DataLayoutVMs[0].DataLayoutTabVMs;
                    // A tab whose Visible is null counts as shown: Visible values true, false and
                    // null give a list of the first and third tabs.
                    this.tabAdapter.VisibleTabs = pages.Where(x => x.Visible ?? true).ToList();
                    this.tabAdapter.NotifyDataSetChanged();
                });
            }
        }
    }
}
