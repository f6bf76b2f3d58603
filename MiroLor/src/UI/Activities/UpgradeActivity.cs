using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using MiroLor.UI.Adapters;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The upgrade carousel (UpgradeAdapter: what the upgrade offers, and its video); "not now" goes on to the form list.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterialWithGradient", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class UpgradeActivity : BaseActivity
	{
		Button notNowButton;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Upgrade);
		}

		protected override void SetupView()
		{
			notNowButton = FindViewById<Button>(Resource.Id.upgradeNotNowButton);
			notNowButton.Text = JargonManager.UPGRADE_NOTNOW;
			FindViewById<TextView>(Resource.Id.upgradeTitle).Text = JargonManager.UPGRADE_TITLE;
			FindViewById<TextView>(Resource.Id.upgradeSwipeText).Text = JargonManager.UPGRADE_SWIPE_TO_SEE_MORE;
			FindViewById<ViewPager>(Resource.Id.upgradeViewPager).Adapter = new UpgradeAdapter(this);
		}

		protected override void ActivityOnResume()
		{
			// The handler is attached only while the page is resumed.
			notNowButton.Click += NotNowButton_Click;
		}

		protected override void ActivityOnPause()
		{
			notNowButton.Click -= NotNowButton_Click;
		}

		void NotNowButton_Click(object sender, EventArgs e)
		{
			// Navigation is started from a worker thread, as on the other pages.
			Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToFormList());
		}
	}
}
