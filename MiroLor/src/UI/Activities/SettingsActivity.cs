using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The drawer's Settings page: the profile (ProfileFragment), a sync now button with the last sync's status, and log out.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class SettingsActivity : BaseActivity
	{
		Button syncButton;
		Button logoutButton;
		TextView syncStatusText;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Settings);
			SetupToolbar(JargonManager.SETTINGS, useNavDrawer: true, selectedNavItemId: Resource.Id.navigation_item_settings);
		}

		protected override void SetupView()
		{
			syncButton = FindViewById<Button>(Resource.Id.settingsSyncButton);
			syncButton.Text = JargonManager.BUTTON_SYNC;
			logoutButton = FindViewById<Button>(Resource.Id.settingsLogoutButton);
			logoutButton.Text = JargonManager.BUTTON_LOGOUT;
			syncStatusText = FindViewById<TextView>(Resource.Id.settingsSyncStatus);
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.settingsProfileContainer, new ProfileFragment()).Commit();
		}

		protected override void ActivityOnResume()
		{
			syncButton.Click += SyncButton_Click;
			logoutButton.Click += LogoutButton_Click;
			// Subscribed on resume and removed on pause, so status updates stop reaching a paused
			// page.
			SyncStatus.SyncStatusUpdate += ShowSyncStatus;
			// Called once here, so the text is filled without waiting for the next update.
			ShowSyncStatus();
		}

		protected override void ActivityOnPause()
		{
			syncButton.Click -= SyncButton_Click;
			logoutButton.Click -= LogoutButton_Click;
			SyncStatus.SyncStatusUpdate -= ShowSyncStatus;
		}

		void ShowSyncStatus()
		{
			// Marshalled to the UI thread, so the handler can be raised from any thread.
			Threads.InvokeToUIThread(() => syncStatusText.Text = SyncStatus.Detail.MsgTitle + " " + SyncStatus.Detail.MsgDetails);
		}

		void SyncButton_Click(object sender, EventArgs e)
		{
			// Started on a worker thread, so the button's click returns at once.
			Threads.InvokeToWorkerThread(() => Services.Get<SyncManager>().StartBackgroundSync(SyncManager.SyncType.Manual, true));
		}

		void LogoutButton_Click(object sender, EventArgs e)
		{
			// Logging out also runs on a worker thread.
			Threads.InvokeToWorkerThread(() => Services.Get<LoginManager>().LogoutFromSettingsButton());
		}
	}
}
