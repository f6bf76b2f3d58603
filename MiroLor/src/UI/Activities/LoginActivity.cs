using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The sign-in screen: signing in opens the identity provider's page in the browser, whose
	/// answer comes back to the app as a link; a new user goes to the pre-signup screen.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterialWithGradient", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class LoginActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.Login);

			var loginButton = FindViewById<Button>(Resource.Id.loginButton);
			loginButton.Text = JargonManager.LOGIN_TITLE;
			loginButton.Click += (sender, e) => Services.Get<LoginManager>().LoginFromButton(false);

			var startFreeAccountButton = FindViewById<Button>(Resource.Id.startFreeAccountButton);
			startFreeAccountButton.Text = JargonManager.LOGIN_STARTYOURFREEACCOUNT;
			startFreeAccountButton.Click += (sender, e) => Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToPreSignup());
		}
	}
}
