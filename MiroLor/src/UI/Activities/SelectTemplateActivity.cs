/*
 * Shows the templates available for selection, grouped as folders, a grid of templates, and a
 * recent-templates strip. The lists come from TemplateListManager's observable collections.
 * UpdateLists splits the full list into folders and templates and refreshes both views.
 * SelectFolder swaps the grid to one folder's templates and hides the folders; back navigation
 * returns to the root view. Collection-change handlers are attached on resume and detached on
 * pause, and they marshal refreshes onto the UI thread. The InRootFolder flag stops background
 * changes from replacing a folder view the user has opened.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Adapters;
using MiroLor.UI.Helpers;
using static Client.Core.BusinessLayer.NavigationManager;
using System;
using System.Collections.Specialized;

namespace MiroLor.UI.Activities
{
    [Activity(
        Theme = "@style/DrabeRiaMaterial",
        WindowSoftInputMode = SoftInput.AdjustResize,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SelectTemplateActivity : BaseActivity
    {
        RecentTemplatesHelper recentTemplatesHelper;
        RecyclerView folderList;
        RecyclerView ungroupedTemplatesList;
        TextView ungroupedTemplatesTitle;
        LinearLayout emptyTemplatesContainer;

        /// <summary>
        /// Obtained with TryGet, so it may be null. The two collections below are then null too,
        /// and UpdateLists and UpdateRecents fall back to their empty states.
        /// </summary>
        TemplateListManager templateManager;
        ObservableRangeCollection<IListItem> allTemplates;
        TemplatesAdapter allTemplatesAdapter;
        ObservableRangeCollection<TemplateListViewModel> recentTemplates;
        /// <summary>
        /// Reused buffer holding only the templates currently shown in the grid. It is cleared and
        /// refilled by UpdateLists and SelectFolder.
        /// </summary>
        List<TemplateListViewModel> onlyTemplatesList;
        /// <summary>
        /// True while the root listing is shown. When false, changes to AllTemplatesList are
        /// ignored so the open folder's contents stay on screen.
        /// </summary>
        bool InRootFolder = true;

        NestedScrollView selectTemplateNestedScrollView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.template_select_view);

            SetupToolbar(JargonManager.TITLE_TEMPLATES_SELECT, Resource.Menu.search_menu, false);
        }

        protected override void SetupView()
        {
            MenuToolbar.SetElevation(0);

            recentTemplatesHelper = new RecentTemplatesHelper(this);

            Services.TryGet(out templateManager);

            allTemplates = templateManager?.AllTemplatesList;
            recentTemplates = templateManager?.RecentTemplatesList;

            selectTemplateNestedScrollView = FindViewById<NestedScrollView>(Resource.Id.SelectTemplateNestedScrollView);
            ungroupedTemplatesTitle = FindViewById<TextView>(Resource.Id.UngroupedTemplatesTitle);
            ungroupedTemplatesList = FindViewById<RecyclerView>(Resource.Id.UngroupedTemplatesList);
            // The grid sits inside a NestedScrollView, so its own nested scrolling is turned off
            // and the outer view scrolls the page. The property is only set on Lollipop and later.
            if(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) ungroupedTemplatesList.NestedScrollingEnabled = false;
            emptyTemplatesContainer = FindViewById<LinearLayout>(Resource.Id.EmptyTemplatesContainer);
            FindViewById<TextView>(Resource.Id.EmptyTemplatesMessage).Text = JargonManager.TEMPLATE_NOUNGROUPED;

            folderList = FindViewById<RecyclerView>(Resource.Id.FoldersList);
            folderList.SetLayoutManager(new LinearLayoutManager(this));

            folderList.AddItemDecoration(new DividerItemDecoration(this, LinearLayout.Vertical));

            onlyTemplatesList = new List<TemplateListViewModel>();
            allTemplatesAdapter = new TemplatesAdapter(TemplatesAdapter.Component.AllTemplatesGrid);
            ungroupedTemplatesList.SetAdapter(allTemplatesAdapter);
        }

        protected override void ActivityOnResume()
        {
            if (recentTemplatesHelper != null && recentTemplatesHelper.Btn1 != null)
                recentTemplatesHelper.Btn1.Click += Btn1_Click;
            if (allTemplates != null)
                allTemplates.CollectionChanged += AllTemplates_CollectionChanged;
            if (recentTemplates != null)
                recentTemplates.CollectionChanged += RecentTemplates_CollectionChanged;

            // Both views are rebuilt on every resume, because changes made while paused were not
            // observed.
            UpdateRecents();
            UpdateLists();
        }

        void Btn1_Click(object sender, EventArgs e)
        {
            // Navigation to the onboarding step is started from a worker thread, not the click's
            // UI thread.
            Threads.InvokeToWorkerThread(() => { Services.Get<NavigationManager>().NavigateToOnboardingView(OnboardingSteps.HowToBuildTemplate); });
        }

        /// <summary>
        /// The ConfigurationChanges attribute keeps the activity alive on rotation and screen-size
        /// changes, so the grid's column count is recomputed here instead of on recreation.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ResizeTemplateGridForScreenOrientation();
        }

        private void ResizeTemplateGridForScreenOrientation()
        {
            var columnWidth = (int)Resources.GetDimension(Resource.Dimension.template_columnWidth);
            var padding = (int)Resources.GetDimension(Resource.Dimension.template_grid_padding);
            int numColumns = TemplateGridHelper.GetNumColumns(columnWidth, padding);
            // A new GridLayoutManager is created each time, because the column count is fixed when
            // the manager is constructed.
            ungroupedTemplatesList.SetLayoutManager(new GridLayoutManager(this, numColumns));
        }

        protected override void ActivityOnPause()
        {
            if (recentTemplatesHelper != null && recentTemplatesHelper.Btn1 != null)
                recentTemplatesHelper.Btn1.Click -= Btn1_Click;
            if (allTemplates != null)
                allTemplates.CollectionChanged -= AllTemplates_CollectionChanged;
            if (recentTemplates != null)
                recentTemplates.CollectionChanged -= RecentTemplates_CollectionChanged;
        }

        /// <summary>
        /// Collection events may arrive off the UI thread, so the view update is posted to it.
        /// </summary>
        private void RecentTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Threads.InvokeToUIThread(() =>
            {
                UpdateRecents();
            });
        }

        private void AllTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (InRootFolder)
            {
                Threads.InvokeToUIThread(() =>
                {
                    UpdateLists();
                });
            }
        }

        /// <summary>
        /// Items that are neither folders nor templates are skipped. A null allTemplates yields an
        /// empty grid and a hidden folder list.
        /// </summary>
        private void UpdateLists()
        {
            List<FolderListViewModel> folders = new List<FolderListViewModel>();
            onlyTemplatesList.Clear();
            if(allTemplates != null)
            {
                foreach(IListItem item in allTemplates)
                {
                    if(item is FolderListViewModel)
                    {
                        folders.Add(item as FolderListViewModel);
                    }
                    else if(item is TemplateListViewModel)
                    {
                        onlyTemplatesList.Add(item as TemplateListViewModel);
                    }
                }
            }

            UpdateTemplateGrid(JargonManager.TEMPLATE_UNGROUPED);
            UpdateFolderLists(folders);
        }

        public void SelectFolder(FolderListViewModel folder)
        {
            InRootFolder = false;
            onlyTemplatesList.Clear();
            // Only templates from the folder are kept; any nested folders it returns are dropped.
            List<IListItem> templateList = templateManager.GetItemsInSelectedFolder(folder);
            foreach (IListItem item in templateList)
            {
                if (item is TemplateListViewModel)
                {
                    onlyTemplatesList.Add(item as TemplateListViewModel);
                }
            }

            // The grid is hidden before the animation starts. UpdateTemplateGrid then makes it
            // visible again if the folder has templates.
            ungroupedTemplatesList.Visibility = ViewStates.Invisible;
            Animation collapseAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.template_group_animation);
            ungroupedTemplatesList.StartAnimation(collapseAnimation);

            UpdateTemplateGrid(folder.Name);
            // Passing an empty list hides the folder list while a single folder is open.
            UpdateFolderLists(new List<FolderListViewModel>());
        }

        void UpdateRecents()
        {
            // A null collection makes the null-conditional comparison false, so the empty state is
            // shown.
            if (recentTemplates?.Count > 0)
            {
                recentTemplatesHelper.Populate(recentTemplates.ToList());
                return;
            }
            else
            {
                recentTemplatesHelper.ShowEmptyState();
            }
        }

        public override void OnBackPressed()
        {
            // Inside a folder, back returns to the root listing rather than leaving the activity.
            if (!InRootFolder)
            {
                InRootFolder = true;
                UpdateLists();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private void UpdateFolderLists(List<FolderListViewModel> folders)
        {
            if(folders.Count > 0)
            {
                folderList.Visibility = ViewStates.Visible;
                // A new adapter is built on each refresh, bound to the current folder list.
                folderList.SetAdapter(new TemplateFoldersAdapter(folders, this));
            }
            else
            {
                folderList.Visibility = ViewStates.Gone;
            }
        }

        void UpdateTemplateGrid(string title)
        {
            if(onlyTemplatesList.Count > 0)
            {
                emptyTemplatesContainer.Visibility = ViewStates.Gone;
                ungroupedTemplatesList.Visibility = ViewStates.Visible;
                ungroupedTemplatesTitle.Visibility = ViewStates.Visible;
                // The heading shows the item count. For example, a folder named "Invoices" holding
                // 3 templates gives "Invoices (3)".
                ungroupedTemplatesTitle.Text = string.Format("{0} ({1})", title, onlyTemplatesList.Count);
                allTemplatesAdapter.UpdateResults(onlyTemplatesList);
                allTemplatesAdapter.NotifyDataSetChanged();
                // The layout manager is reapplied with each refill, so the column count matches
                // the current orientation.
                ResizeTemplateGridForScreenOrientation();
                // Scrolls back to the top so a newly opened folder or the refreshed root view
                // starts at its heading.
                selectTemplateNestedScrollView.ScrollTo(0,0);
            }
            else
            {
                ungroupedTemplatesTitle.Visibility = ViewStates.Gone;
                emptyTemplatesContainer.Visibility = ViewStates.Visible;
                ungroupedTemplatesList.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Actions for the toolbar items
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.searchButton)
            {
                // Search is opened through the navigation manager; the base handler still runs
                // afterwards.
                Services.Get<NavigationManager>().NavigateToSearch();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
