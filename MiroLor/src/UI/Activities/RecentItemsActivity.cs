using System.Linq;
using Android.App;
using Android.Content.PM;
using Client.Core.BusinessLayer;
using MiroLor.UI.Adapters;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The drawer's Recent page: the form list's screen with the recently used forms under one header.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class RecentItemsActivity : FormListActivity
	{
		protected override FormsListAdapter.Component Component => FormsListAdapter.Component.RecentForms;

		protected override string Title => JargonManager.TITLE_RECENT;

		protected override int NavItemId => Resource.Id.navigation_item_recent;

		protected override void UpdateAdapter()
		{
			adapter.UpdateFormsList(formListManager.RecentForms.ToList());
		}
	}
}
