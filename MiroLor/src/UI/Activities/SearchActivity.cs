using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// Searches the forms by name as the user types; the results are FormSearchFragment's list.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class SearchActivity : BaseActivity
	{
		EditText searchText;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Search);
			SetupToolbar(JargonManager.LABEL_SEARCH);
		}

		protected override void SetupView()
		{
			searchText = FindViewById<EditText>(Resource.Id.searchText);
			searchText.Hint = JargonManager.SEARCH_BYNAME;
			// The search option is set to forms before the results fragment is added.
			Services.Get<SearchManager>().SetSearchOption(SearchManager.SearchOptions.Forms);
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.searchResultsContainer, new FormSearchFragment()).Commit();
		}

		protected override void ActivityOnResume()
		{
			// Typing only triggers searches while the page is resumed.
			searchText.TextChanged += SearchText_TextChanged;
		}

		protected override void ActivityOnPause()
		{
			searchText.TextChanged -= SearchText_TextChanged;
		}

		void SearchText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			// The text is read here on the UI thread, before the work moves to a worker thread.
			var text = searchText.Text;
			// Every change starts its own refresh on a worker thread.
			Threads.InvokeToWorkerThread(async () => await Services.Get<SearchManager>().RefreshSearchLists(text));
		}
	}
}
