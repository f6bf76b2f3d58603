using Android.App;
using Android.OS;
using Android.Views;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using MiroLor.Common.Managers;
using QuaviZa.SharedUI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// Shows the Xamarin.Forms page that AndroidNavigationManager went to (CurrentContentPage), with the
	/// page's navigation bar buttons (IContentPageWithNavButtons) as its options menu.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial")]
	public class XFActivity : FormsAppCompatActivity
	{
		ContentPage page;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Forms.Init(this, savedInstanceState);
			page = AndroidNavigationManager.CurrentContentPage;
			LoadApplication(new Xamarin.Forms.Application { MainPage = page });
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// A button's index in the page's list is its menu item's id.
			var buttons = (page as IContentPageWithNavButtons)?.NavigationBarButtons;
			for (int i = 0; i < buttons?.Count; i++)
			{
				menu.Add(0, i, i, buttons[i].Title);
			}
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			var buttons = (page as IContentPageWithNavButtons)?.NavigationBarButtons;
			if (item.ItemId >= 0 && item.ItemId < buttons?.Count)
			{
				buttons[item.ItemId].Handler();
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Back takes the page off NavigationManager's page stack too, as it closes the activity: the
		/// screen below (the form editor, with its form) is then the current page again.
		/// </summary>
		public override void OnBackPressed()
		{
			Services.Get<NavigationManager>().pageStack.Pop();
			base.OnBackPressed();
		}
	}
}
