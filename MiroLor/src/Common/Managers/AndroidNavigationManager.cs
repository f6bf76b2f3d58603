/*
 * Turns the shared navigation layer's page requests into Android activity starts. Each start is
 * made from the current activity on the UI thread, followed by a slide transition whose direction
 * depends on whether the move is an exit, and any failure is logged rather than thrown. Content
 * pages all open one hosting activity, and the page is passed to it through the static
 * CurrentContentPage, which is set just before the start. Deep links are parsed from a URI and
 * started without a named component, selector or URI permission grants.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using QuaviZa.SharedUI.Common;
using Activity = Android.App.Activity;
using JargonManager = Client.Core.BusinessLayer.JargonManager;
using Xamarin.Forms;
using Page = Client.Core.BusinessLayer.NavigationManager.Page;

namespace MiroLor.Common.Managers
{
	public class AndroidNavigationManager : SharedNavigationManager
	{
		protected override void GoToPageOnPlatform(Page page, bool exit = false)
		{
			// Both the start and the transition use the current activity, so they are run on the
			// UI thread. An exception from either one is only logged.
			Threads.InvokeToUIThread(() =>
			{
				try
				{
					Activity currentActivity = GFApp.CurrentActivity;

					var intent = new Intent(currentActivity, GetActivityFromPage(page));
					currentActivity.StartActivity(intent);

					// The transition has to be overridden right after StartActivity so that it
					// applies to this start and not to a later one.
					AddAnimation(currentActivity, exit);
				}
				catch (Exception exc)
				{
					Logger.LogException("Android error trying to navigate to page: " + page, exc);
				}
			});
		}

		public override async Task LaunchDeepLink(string url)
		{
			// Clearing the component and the selector means the intent resolves only by its
			// action, data and the browsable category, not by a class named inside the URI.
			// Removing the grant flags means no URI read or write permission travels with the
			// link.
			var intent = Intent.ParseUri(url, IntentUriType.Scheme);
			intent.AddCategory(Intent.CategoryBrowsable);
			intent.SetComponent(null);
			intent.SetSelector(null);
			intent.RemoveFlags(ActivityFlags.GrantReadUriPermission
				| ActivityFlags.GrantWriteUriPermission
				| ActivityFlags.GrantPersistableUriPermission
				| ActivityFlags.GrantPrefixUriPermission);
			GFApp.CurrentActivity.StartActivity(intent);
		}

		/// <summary>
		/// Any page not listed here opens the form list activity.
		/// </summary>
		Type GetActivityFromPage(Page page)
		{
			switch (page)
			{
				case Page.FormAttachments:
					return typeof(MiroLor.UI.Activities.FormAttachmentsActivity);
				case Page.FormAttachmentInfo:
					return typeof(MiroLor.UI.Activities.FormAttachmentInfoActivity);
				case Page.FormEditor:
					return typeof(MiroLor.UI.Activities.FormEditorActivity);
				case Page.TemplateList:
					return typeof(MiroLor.UI.Activities.SelectTemplateActivity);
				case Page.FormDetails:
					return typeof(MiroLor.UI.Activities.FormDetailsActivity);
				case Page.Login:
					return typeof(MiroLor.UI.Activities.LoginActivity);
				case Page.CreateAccount:
					return typeof(MiroLor.UI.Activities.CreateAccountActivity);
				case Page.Share:
					return typeof(MiroLor.UI.Activities.FormShareActivity);
				case Page.Settings:
					return typeof(MiroLor.UI.Activities.SettingsActivity);
				case Page.FormTransfer:
					return typeof(MiroLor.UI.Activities.TransferActivity);
				case Page.FormTags:
					return typeof(MiroLor.UI.Activities.FormTagsActivity);
				case Page.CoBranding:
					return typeof(MiroLor.UI.Activities.CoBrandingActivity);
				case Page.Welcome:
					return typeof(MiroLor.UI.Activities.WelcomeActivity);
				case Page.HowToBuildTemplate:
					return typeof(MiroLor.UI.Activities.HowToBuildTemplateActivity);
				case Page.FillForm:
					return typeof(MiroLor.UI.Activities.FillFormActivity);
				case Page.Syncing:
					return typeof(MiroLor.UI.Activities.LoginSyncActivity);
				case Page.FormComplete:
					return typeof(MiroLor.UI.Activities.FormCompleteActivity);
				case Page.Recents:
					return typeof(MiroLor.UI.Activities.RecentItemsActivity);
				case Page.Upgrade:
					return typeof(MiroLor.UI.Activities.UpgradeActivity);
				case Page.Search:
					return typeof(MiroLor.UI.Activities.SearchActivity);
				default:
					return typeof(MiroLor.UI.Activities.FormListActivity);
			}
		}

		/// <summary>
		/// An exit uses the reversed slide pair; any other move slides in and pushes the old screen
		/// left.
		/// </summary>
		void AddAnimation(Activity activity, bool exitAnimation = false)
		{
			if (exitAnimation)
				activity.OverridePendingTransition(Resource.Animation.draberia_slide_in_reversed, Resource.Animation.draberia_slide_fade_in_reverse);
			else
				activity.OverridePendingTransition(Resource.Animation.draberia_slide_in, Resource.Animation.draberia_push_left);
		}
		
		public override void NavigateToFormRename(object sender, FormViewModel form)
		{
			GenericEditDialog.ShowRenameFormDialog(form);
		}

		public override void NavigateToPreSignup()
		{
			GoToPage(Page.Welcome);
		}

		public override void NavigateToFormSetPinCode(Func<Task> pincodeSet)
		{
		}

		public override void NavigateToUnlockForm()
		{
		}

		public static void ShowExitAppWarning()
		{
			// The null argument comes between the primary and secondary labels. Only the callback
			// that follows the secondary label exits the app.
			EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.EXITAPP_TITLE, JargonManager.EXITAPP_MESSAGE, JargonManager.EXITAPP_BTN_PRIMARY, null, JargonManager.EXITAPP_BTN_SECONDARY, () => {Services.Get<DeviceManager>().ExitApplication(); });
		}

		/// <summary>
		/// Holds the content page last routed to the hosting activity. Each later call replaces it.
		/// </summary>
		public static ContentPage CurrentContentPage { get; private set; }

		protected override void GoToContentPageOnPlatform(ContentPage contentPage, bool exitAnimation = false)
		{
			Threads.InvokeToUIThread(() =>
			{
				try
				{
					// Set before StartActivity, so the page is in place by the time the new
					// activity is created.
					CurrentContentPage = contentPage;
					Activity currentActivity = GFApp.CurrentActivity;

					var intent = new Intent(currentActivity, typeof(MiroLor.UI.Activities.XFActivity));
					currentActivity.StartActivity(intent);

					AddAnimation(currentActivity, exitAnimation);
				}
				catch (Exception exc)
				{
					Logger.LogException("Android error trying to navigate to content page", exc);
				}
			});
		}
	}
}
