using System.Collections.Generic;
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
	/// The pre-signup screen: the carousel of what the app does, then creating an account or
	/// going back to sign in.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterialWithGradient", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class WelcomeActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			// This page builds everything in OnCreate and has no SetupView.
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.Welcome);

			// The carousel shows these four slides in list order.
			var steps = new List<PresignupAdapter.PresignupStep>
			{
				new PresignupAdapter.PresignupStep { Heading = JargonManager.PRESIGNUP_STEP1_TITLE, SubHeading = JargonManager.PRESIGNUP_STEP1_BODY, ImageId = Resource.Drawable.presignup_slide1 },
				new PresignupAdapter.PresignupStep { Heading = JargonManager.PRESIGNUP_STEP2_TITLE, SubHeading = JargonManager.PRESIGNUP_STEP2_BODY, ImageId = Resource.Drawable.presignup_slide2 },
				new PresignupAdapter.PresignupStep { Heading = JargonManager.PRESIGNUP_STEP3_TITLE, SubHeading = JargonManager.PRESIGNUP_STEP3_BODY, ImageId = Resource.Drawable.presignup_slide3 },
				new PresignupAdapter.PresignupStep { Heading = JargonManager.PRESIGNUP_STEP4_TITLE, SubHeading = JargonManager.PRESIGNUP_STEP4_BODY, ImageId = Resource.Drawable.presignup_slide4 },
			};
			FindViewById<ViewPager>(Resource.Id.presignupPager).Adapter = new PresignupAdapter(steps, this);

			var createAccountButton = FindViewById<Button>(Resource.Id.createAccountButton);
			createAccountButton.Text = JargonManager.SIGNUP_CREATEACCOUNT;
			// These handlers are attached once in OnCreate rather than on resume. Each creation of
			// the page attaches its own handlers.
			createAccountButton.Click += (sender, e) => Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToCreateAccountScreen());

			var loginButton = FindViewById<Button>(Resource.Id.loginButton);
			loginButton.Text = JargonManager.SIGNUP_ALREADYHAVEACCOUNT;
			// Both buttons navigate from a worker thread.
			loginButton.Click += (sender, e) => Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().GoToLoginScreen());
		}
	}
}
