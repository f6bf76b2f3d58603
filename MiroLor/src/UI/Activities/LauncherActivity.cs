using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The app's first activity: GFApp's start-up navigates from it (GFApp.CurrentActivity), and a
	/// link the app is opened with (the sign-in answer, a deep link) is handed to GFApp.LaunchUri.
	/// </summary>
	[Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTask, Theme = "@style/DrabeRiaMaterialWithGradient")]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "formsapp")]
	public class LauncherActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			TakeLaunchUri(Intent);
		}

		/// <summary>
		/// A link that opens the running app comes here, as the launcher is the task's single top.
		/// </summary>
		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			TakeLaunchUri(intent);
		}

		void TakeLaunchUri(Intent intent)
		{
			GFApp.CurrentActivity = this;
			GFApp.Current.LaunchUri = intent?.Data;

			// On a first start GFApp hands the link on when its start-up is done; once started, it
			// is handed on here.
			if (GFApp.ServiceManager != null)
				GFApp.Current.ProcessAndroidUrl();
		}
	}
}
