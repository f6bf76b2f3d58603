/*
 * Supplies lifecycle plumbing shared by the app's screens. OnCreate registers the activity as
 * current and looks up the device and settings services. The first OnResume then calls the
 * subclass SetupView hook before ActivityOnResume and the event wiring. Every OnResume subscribes
 * the floating button, the sync-status feed and the drawer's sync row, and OnPause unsubscribes
 * them, so these handlers stay attached only while the screen is in the foreground. SetupToolbar
 * records the menu resource and the drawer choice, which the options menu, home button and back
 * handling later read.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using MiroLor.UI.Controls.Drawers;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace MiroLor.UI.Activities
{
    public abstract class BaseActivity : AppCompatActivity
    {
        /// <summary>
        /// Stays null until SetupNavigationDrawer finishes, so back and home handling check it
        /// before toggling.
        /// </summary>
        protected NavigationDrawer navigationDrawer;
        protected View subContentView;

        protected Toolbar MenuToolbar { get; private set; }
		/// <summary>
		/// Set only by SetupFab; OnResume and OnPause attach and detach the click handler only when
		/// it is non-null.
		/// </summary>
		protected FloatingActionButton FAB;

		protected SettingsManager settingsManager;
		SearchView searchView;
		IMenuItem searchItem;
		/// <summary>
		/// Copied from SetupToolbar. It decides whether the home button toggles the drawer or acts
		/// as back, and whether the sync row is clickable.
		/// </summary>
		bool useNavDrawer;

		DeviceManager deviceManager;

		LinearLayout syncStatusContainer;

        /// <summary>
        /// int.MinValue means no options menu, so OnCreateOptionsMenu inflates nothing;
        /// SetupToolbar sets it, and its useSearch flag overrides it.
        /// </summary>
        protected int menuItems = int.MinValue;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            GFApp.CurrentActivity = this;
            // TryGet leaves the field null when the service is not registered, which is why later
            // code checks both managers before use.
            Services.TryGet(out deviceManager);
            Services.TryGet(out settingsManager);
        }

		public override void OnLowMemory()
		{
            Android.Util.Log.Debug("GF", "OnLowMemory");
			// Forces a managed collection whenever the system reports memory pressure, then passes
			// the call on to the base class.
			System.GC.Collect();
			base.OnLowMemory();
		}

		public override void OnTrimMemory([Android.Runtime.GeneratedEnum] TrimMemory level)
		{
            Android.Util.Log.Debug("GF", "OnTrimMemory " + level.ToString());
			System.GC.Collect();
			base.OnTrimMemory(level);
		}


		protected override void OnPause()
		{
			// Undoes each subscription made in OnResume, then runs the subclass pause hook and
			// hides the keyboard; any exception becomes a generic error alert.
			try
			{
				base.OnPause();

				if (deviceManager?.OnApplicationPaused != null)
				{
					// Reports the pause to the device manager; OnResume reports false again.
					deviceManager.OnApplicationPaused(true);
				}

				SyncStatus.SyncStatusUpdate -= SyncStatusUpdate;

                if(syncStatusContainer != null){
                    syncStatusContainer.Click -= SyncStatusContainer_Click;
                }

				if (FAB != null)
				{
					FAB.Click -= OnFabClick;
				}
                    
				ActivityOnPause();
				HideKeyboard();
			}
			catch (Exception ex)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
			}
		}

        /// <summary>
        /// Throws when the layout lacks the button, so call it only after a content view containing
        /// it is set. The click handler is attached in OnResume once FAB is non-null.
        /// </summary>
        protected void SetupFab(){
            FAB = FindViewById(Resource.Id.create_form_fab) as FloatingActionButton;

			if (FAB == null)
			{
				throw new NullReferenceException("Layout does not contain a FloatingActionButton with id `Resource.Id.create_form_fab`");
			}

            FAB.Visibility = ViewStates.Visible;
        }

		void OnFabClick(object sender, EventArgs e)
		{
			// Navigation is handed to a worker thread rather than run on the UI thread.
			Threads.InvokeToWorkerThread(() =>
			{
				Services.Get<NavigationManager>().NavigateToSelectTemplate();
			});
		}

        public void HideKeyboard()
        {
            // Does nothing when no view has focus, because the window token is taken from the
            // focused view.
            if (this.CurrentFocus != null)
            {
                InputMethodManager inputManager =
                        (InputMethodManager)GetSystemService(InputMethodService);

                if (inputManager != null)
                {
                    inputManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken,
                                                         HideSoftInputFlags.None);
                }
            }
        }

        /// <summary>
        /// Makes SetupView run only on the first resume; it is set only at the end of a resume that
        /// did not throw, so a failed setup is retried next time.
        /// </summary>
        bool IsSetup;
        protected override void OnResume()
		{
			try
			{
				base.OnResume();

				// SetupView runs before ActivityOnResume so subclass fields exist when the hook
				// attaches handlers; a FAB found during SetupView is subscribed just below.
				if (!IsSetup)
				{
					SetupView();
				}

				ActivityOnResume();

                if (FAB != null)
                {
					FAB.Click += OnFabClick;
                }

				if (deviceManager?.OnApplicationPaused != null)
				{
					deviceManager.OnApplicationPaused(false);
				}

				SyncStatus.SyncStatusUpdate += SyncStatusUpdate;
				// The sync row is looked up on every resume. It becomes clickable only when a
				// drawer is in use.
				syncStatusContainer = base.FindViewById<LinearLayout>(Resource.Id.syncStatusContainer);
                
                if((syncStatusContainer != null) && useNavDrawer ){
                    syncStatusContainer.Click += SyncStatusContainer_Click;
                }

				IsSetup = true;
			}
			catch (Exception ex)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
			}
		}

		void SyncStatusContainer_Click(object sender, EventArgs e)
		{
			// A tap on the sync row starts a manual background sync on a worker thread.
			Threads.InvokeToWorkerThread(() =>
			{
				Services.Get<SyncManager>().StartBackgroundSync(SyncManager.SyncType.Manual, true);
			});
		}

        /// <summary>
        /// Empty hooks for subclasses: SetupView runs on the first resume, ActivityOnResume and
        /// ActivityOnPause on every resume and pause.
        /// </summary>
        protected virtual void SetupView()
		{}

		protected virtual void ActivityOnResume()
		{}

		protected virtual void ActivityOnPause()
		{ }

        /// <summary>
        /// Non-idle states always refresh the drawer text; an idle status refreshes it only when
        /// the drawer is open; the home button refreshes it as it opens the drawer.
        /// </summary>
        void SyncStatusUpdate()
        {
            if (SyncStatus.Detail.Status != SyncStatusStates.SyncSuccess)
			{
				UpdateSyncMessage();
				return;
			}

			if (navigationDrawer != null && navigationDrawer.IsOpen)
			{
				UpdateSyncMessage();
			}
		}

        /// <summary>
        /// Inflates the layout without a parent and inserts it at index 0, before the parent's
        /// existing children. A parent that is not a LinearLayout fails the cast and shows the
        /// error alert.
        /// </summary>
        protected void AddSubcontentView(int contentParentViewId, int contentLayout){
            try
            {
                var parent = (LinearLayout)this.FindViewById(contentParentViewId);
				subContentView = this.LayoutInflater.Inflate(contentLayout, null);
				parent.AddView(subContentView, 0);
            }
			catch (Exception ex)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
			} 
        }

		/// <summary>
		/// Without a toolbar view only the menu id and drawer flag are stored; no action bar,
		/// drawer or search menu is set up.
		/// </summary>
		protected void SetupToolbar(string title, int menuId = int.MinValue, bool useNavDrawer = false, int selectedNavItemId = Resource.Id.navigation_item_forms, bool useSearch = false)
		{
			try
			{
                MenuToolbar = (Toolbar)FindViewById(Resource.Id.toolbar);
                this.menuItems = menuId;
				this.useNavDrawer = useNavDrawer;

				if (MenuToolbar != null)
				{
					MenuToolbar.Title = title;

                    SetSupportActionBar(MenuToolbar);
					SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetHomeButtonEnabled(true);

                    if (useNavDrawer)
					{
						SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_nav_drawer);
						// SetupNavigationDrawer is async: when settings must be awaited, this call
						// returns before navigationDrawer is assigned.
						SetupNavigationDrawer(selectedNavItemId);
					}

                    if(useSearch){
                        // Search replaces whatever menuId was passed in.
                        menuItems = Resource.Menu.form_select_menu;
                    }
				}
			}
			catch (Exception ex)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
			}
		}

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflates only when a menu resource was chosen; a search item in that menu gets the
            // search-by-name hint on its action view.
            if (this.menuItems != int.MinValue) { 
                MenuInflater.Inflate(menuItems, menu);

				searchItem = menu.FindItem(Resource.Id.action_search);
				if (searchItem != null)
				{
					searchView = MenuItemCompat.GetActionView(searchItem) as SearchView;
					searchView.QueryHint = JargonManager.SEARCH_BYNAME;
				}
			}
            return base.OnCreateOptionsMenu(menu);
        }

		async void SetupNavigationDrawer(int selectedNavItemId)
		{
			// Both views must be in the layout or it throws, naming the concrete activity type.
			// The header is filled only when a settings manager exists. Creating the
			// NavigationDrawer last is what enables drawer handling for back and home.
			var drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            var drawerList = (NavigationView)FindViewById(Resource.Id.navigation_drawer);

			if (drawerLayout == null)
			{
				throw new NullReferenceException("This activity must have a DrawerLayout resource named 'drawer_layout': " + GetType().ToString());
			}

			if (drawerList == null)
			{
				throw new NullReferenceException("This activity must have a NavigationView resource named 'navigation_drawer': " + GetType().ToString());
			}

			if (settingsManager != null)
			{
				// The await lets the UI thread continue, so the header is filled only after the
				// settings arrive.
				var settings = await settingsManager?.GetSettings();
				SetupNavigationViewHeader(drawerList, settings);
			}

			SetupNavigationViewTitles(drawerList, selectedNavItemId);

			UpdateSyncMessage();

			navigationDrawer = new NavigationDrawer(drawerLayout, drawerList);
		}

		void UpdateSyncMessage()
		{
			// Posts to the UI thread so sync events from any thread can call it. The drawer is
			// looked up on each call, and nothing happens when the layout has none. Errors are
			// only logged, and statuses without a case leave the icon unchanged.
			Threads.InvokeToUIThread(() =>
			{
				try
				{
					var drawerList = (NavigationView)FindViewById(Resource.Id.navigation_drawer);
					if (drawerList != null)
					{
						drawerList.FindViewById<TextView>(Resource.Id.syncStatusTitle).Text = SyncStatus.Detail.MsgTitle;
						drawerList.FindViewById<TextView>(Resource.Id.syncStatusMessage).Text = SyncStatus.Detail.MsgDetails;

                        switch(SyncStatus.Detail.Status){
                            case SyncStatusStates.SyncInProgress:
						        drawerList.FindViewById<ImageView>(Resource.Id.syncstatus_icon).SetImageResource(Resource.Drawable.ic_sync_grey);
                                break;
                            case SyncStatusStates.SyncOffline:
                            case SyncStatusStates.SyncWiFiOnly:
						        drawerList.FindViewById<ImageView>(Resource.Id.syncstatus_icon).SetImageResource(Resource.Drawable.ic_pending);
                                break;
                            case SyncStatusStates.SyncSuccess:
						        drawerList.FindViewById<ImageView>(Resource.Id.syncstatus_icon).SetImageResource(Resource.Drawable.ic_sync);
                                break;
                            case SyncStatusStates.SyncFail:
						        drawerList.FindViewById<ImageView>(Resource.Id.syncstatus_icon).SetImageResource(Resource.Drawable.ic_sync_warning);
                                break;

                        }
					}
				}
				catch (Exception ex)
				{
					Logger.LogException(ex);
				}
			});
		}

        void SetupNavigationViewHeader(NavigationView navigationView, SettingsViewModel settings)
		{
			// The e-mail line shows the username, or an empty string when it is blank.
			var header = navigationView.GetHeaderView(0);

			header.FindViewById<TextView>(Resource.Id.userName).Text = settings.FirstName + " " + settings.LastName;

            var userEmail = settings.Username;
            header.FindViewById<TextView>(Resource.Id.userEmail).Text = !string.IsNullOrWhiteSpace(userEmail) ? userEmail : "";

			// Initials are the first letters of the first and last names. If that gives fewer than
			// two, and a username exists, the username's first two characters are used, or its
			// first one when it has two or fewer. Example: first name only, username "xy": one
			// initial, length 2 is not greater than 2, so the result is "X".
			string initials = !string.IsNullOrWhiteSpace(settings.FirstName) ? settings.FirstName.Substring(0, 1) : "";
			string lastname = !string.IsNullOrWhiteSpace(settings.LastName) ? settings.LastName.Substring(0, 1) : "";

			string userInitials = initials + lastname;

			if (!string.IsNullOrWhiteSpace(settings.Username) && userInitials.Length < 2)
			{
				userInitials = settings.Username.Length > 2 ? settings.Username.Substring(0, 2) : settings.Username.Substring(0, 1);
			}

			header.FindViewById<TextView>(Resource.Id.userInitials).Text = userInitials.ToUpper();
		}

		void SetupNavigationViewTitles(NavigationView navigationView, int selectedNavItemId)
		{
			var menu = navigationView.Menu;

			// Sets localized titles for the four entries. Only forms, recent or settings can be
			// marked checked; any other id leaves the checked state unchanged.
			menu.FindItem(Resource.Id.navigation_item_recent).SetTitle(JargonManager.TITLE_RECENT);
			menu.FindItem(Resource.Id.navigation_item_forms).SetTitle(JargonManager.TITLE_FORMS);
			menu.FindItem(Resource.Id.navigation_item_settings).SetTitle(JargonManager.SETTINGS);
			menu.FindItem(Resource.Id.navigation_item_logout).SetTitle(JargonManager.BUTTON_LOGOUT);

			if (selectedNavItemId == Resource.Id.navigation_item_forms
			   || selectedNavItemId == Resource.Id.navigation_item_recent
			   || selectedNavItemId == Resource.Id.navigation_item_settings)
			{
				navigationView.SetCheckedItem(selectedNavItemId);
			}
		}

		public override void OnUserInteraction()
		{
			base.OnUserInteraction();
			// Each touch or key press is reported to the inactivity manager, when one is
			// registered.
			Services.TryGet(out InactivityManager inactivityManager);
			inactivityManager?.RegisterUserActivity(false);
		}

		public override void OnBackPressed()
		{
			// An open drawer is closed first. Otherwise the navigation manager goes back on a
			// worker thread, and base.OnBackPressed is never called.
			if (navigationDrawer != null && navigationDrawer.IsOpen)
			{
				navigationDrawer.Toggle();
			}
			else
			{
				Threads.InvokeToWorkerThread(() =>
				{
					Services.Get<NavigationManager>().GoToPreviousScreen(false);
				});
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
			{
				// With a drawer, the sync text is refreshed before toggling, so a success status
				// is current when the drawer opens. Without one, home acts as back.
				if (useNavDrawer)
				{
					UpdateSyncMessage();
					navigationDrawer?.Toggle();
				}
				else
				{
					OnBackPressed();
				}
			}

			return base.OnOptionsItemSelected(item);
		}

	}

	public static class ExtensionMethods
	{
		public static void SetElevation(this Android.Support.V7.Widget.Toolbar ob, int elevation)
		{
            // Elevation is applied only on API 22 and higher; on older versions the call does
            // nothing.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.LollipopMr1)
            {
                ob.Elevation = (float)elevation;
            }
		}
	}
}
