/*
 * Shows the how-to-build-template onboarding screen. Its text views are filled from a view model
 * and from jargon constants, and a web view loads the video URL that the view model supplies.
 * SetupView fetches the view model before SetJargon reads it. The OK handler is attached on resume
 * and detached on pause, so SetupView must have run first. The OK button runs the step's primary
 * action on a worker thread.
 */
using System;

using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Webkit;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.BusinessLayer.Onboarding.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using WebView = Android.Webkit.WebView;

namespace MiroLor.UI.Activities
{
	[Android.App.Activity(
		Theme = "@style/DrabeRiaMaterialWithGradient",
		WindowSoftInputMode = Android.Views.SoftInput.AdjustPan,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class HowToBuildTemplateActivity : BaseActivity
	{
		private TextView templateMsg;
        private TextView formMsg;
		private TextView subHeading;
        private TextView message1;
		private TextView message2;
		private TextView message3;
		private TextView wellShowYou;
		private WebView webView;
        private Button okButton;
		private HowToBuildTemplateViewModel viewModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ActivityHowToBuildTemplateLayout);
        }

        protected override void SetupView()
        {
            // The as cast gives null if the manager returns some other type. SetJargon's catch
            // then logs the error, and every field after webView is left unset.
            viewModel = Services.Get<OnboardingManager>().GetViewModelForStep(OnboardingSteps.HowToBuildTemplate) as HowToBuildTemplateViewModel;
			SetJargon();
        }

        protected override void ActivityOnResume()
		{
			// Subscribing here and unsubscribing in ActivityOnPause keeps one handler attached
			// across repeated pause and resume cycles.
			okButton.Click += OKButtonClick;
			webView.OnResume();
		}

		protected override void ActivityOnPause()
		{
			okButton.Click -= OKButtonClick;
			webView.OnPause();
		}

        public void OKButtonClick(object sender, EventArgs args)
        {
			try
			{
                Threads.InvokeToWorkerThread(() =>
                {
                    viewModel.ExecutePrimaryAction();
                });
			}
			catch (Exception ex)
			{
                Logger.LogException(ex);
			}
        }

		private void SetJargon()
		{
			try
			{
				templateMsg = FindViewById<TextView>(Resource.Id.templateMsg);
                formMsg = FindViewById<TextView>(Resource.Id.formMsg);
				subHeading = FindViewById<TextView>(Resource.Id.subHeading);
				message1 = FindViewById<TextView>(Resource.Id.message1);
				message2 = FindViewById<TextView>(Resource.Id.message2);
                message3 = FindViewById<TextView>(Resource.Id.message3);
                wellShowYou = FindViewById<TextView>(Resource.Id.wellShowYou);
				okButton = FindViewById<Button>(Resource.Id.okListButton);
				webView = FindViewById<WebView>(Resource.Id.videoView);
				// The client gets the same URL that is loaded next, so it can tell a navigation to
				// the video page apart from any other link.
				webView.SetWebViewClient(new HowToBuildTemplateWebViewClient(viewModel.GetVideoUrl()));
				webView.Settings.JavaScriptEnabled = true;
				webView.LoadUrl(viewModel.GetVideoUrl());

				templateMsg.Text = JargonManager.TITLE_TEMPLATES;
                formMsg.Text = JargonManager.TITLE_FORMS;
				subHeading.Text = viewModel.SubHeaderMessage;
                // StepsMessages must hold at least three entries. With two, index 2 throws, the
                // catch logs it, and wellShowYou and the button text stay unset.
                message1.Text = viewModel.StepsMessages[0];
				message2.Text = viewModel.StepsMessages[1];
				message3.Text = viewModel.StepsMessages[2];
                wellShowYou.Text = viewModel.Message1.ToUpper();
				okButton.Text = viewModel.PrimaryActionText.ToUpper();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}

		private class HowToBuildTemplateWebViewClient : WebViewClient
		{
            private readonly string currentUrl;

			public HowToBuildTemplateWebViewClient(string currentUrl)
			{
				this.currentUrl = currentUrl;
			}

			/// <summary>
			/// Returning true means the web view never navigates by itself. A request for exactly
			/// the video URL is loaded again explicitly. Any other link, such as a tap out to
			/// another page, is dropped.
			/// </summary>
			public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
			{
				// Keep URL inside webView for it to handle URL properly
				if (request.Url.ToString() == currentUrl)
				{
					view.LoadUrl(currentUrl);
				}

				return true;
			}
		}
	}
}
