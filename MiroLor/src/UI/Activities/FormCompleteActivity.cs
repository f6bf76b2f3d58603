using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.BusinessLayer.Onboarding.ViewModels;
using Client.Core.Helpers;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The onboarding step after the first form is completed: what the user has done, and the button on to HowToBuildTemplate.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterialWithGradient", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class FormCompleteActivity : BaseActivity
	{
		FormCompleteViewModel viewModel;
		Button okButton;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivityFormCompleteLayout);
		}

		protected override void SetupView()
		{
			// This step must yield a FormCompleteViewModel; any other type makes the "as" cast
			// null and the next line throw.
			viewModel = Services.Get<OnboardingManager>().GetViewModelForStep(OnboardingSteps.FormComplete) as FormCompleteViewModel;
			FindViewById<TextView>(Resource.Id.formCompleteHeader).Text = viewModel.HeaderMessage;
			FindViewById<TextView>(Resource.Id.formCompleteSubHeader).Text = viewModel.SubHeaderMessage;
			// One checklist message per line.
			FindViewById<TextView>(Resource.Id.formCompleteChecklist).Text = string.Join(System.Environment.NewLine, viewModel.ChecklistMessages);
			okButton = FindViewById<Button>(Resource.Id.formCompleteOkButton);
			okButton.Text = viewModel.PrimaryActionText.ToUpper();
		}

		protected override void ActivityOnResume()
		{
			// Attached on resume and removed on pause, so a paused screen takes no clicks and
			// handlers never stack across resumes.
			okButton.Click += OKButtonClick;
		}

		protected override void ActivityOnPause()
		{
			okButton.Click -= OKButtonClick;
		}

		void OKButtonClick(object sender, EventArgs args)
		{
			// The primary action runs on a worker thread, off the UI thread.
			Threads.InvokeToWorkerThread(() => viewModel.ExecutePrimaryAction());
		}
	}
}
