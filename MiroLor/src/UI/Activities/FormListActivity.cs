using System.Collections.Specialized;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Adapters;
using MiroLor.UI.Helpers;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The landing page: the user's forms grouped by template, the navigation drawer and the button
	/// that starts a new form. The list follows FormListManager's list as it changes.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class FormListActivity : BaseActivity, IDialogInterfaceOnClickListener
	{
		/// <summary>
		/// Taken from Services with TryGet, so it stays null when no FormListManager is registered.
		/// </summary>
		protected FormListManager formListManager;
		protected FormsListAdapter adapter;
		TextView emptyFormsText;
		BottomSheetHelper bottomSheetHelper = new BottomSheetHelper();

		protected virtual FormsListAdapter.Component Component => FormsListAdapter.Component.FormsList;

		protected virtual string Title => JargonManager.TITLE_FORMS;

		protected virtual int NavItemId => Resource.Id.navigation_item_forms;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.FormList);

			SetupToolbar(Title, useNavDrawer: true, selectedNavItemId: NavItemId);
		}

		protected override void SetupView()
		{
			Services.TryGet(out formListManager);

			adapter = new FormsListAdapter(this, Component);
			var formsList = FindViewById<RecyclerView>(Resource.Id.formsList);
			formsList.SetLayoutManager(new LinearLayoutManager(this));
			formsList.SetAdapter(adapter);

			emptyFormsText = FindViewById<TextView>(Resource.Id.emptyFormsText);
			emptyFormsText.Text = JargonManager.FORM_NOFORMSACTIVITY;

			SetupFab();
		}

		protected override void ActivityOnResume()
		{
			// Subscribed on resume and removed on pause, so a paused page gets no list changes.
			formListManager.RecentForms.CollectionChanged += Forms_CollectionChanged;
			// The list is filled from what is already held before the refresh below finishes; the
			// refresh's results arrive through CollectionChanged.
			UpdateList();
			Threads.InvokeToWorkerThread(() => formListManager.RefreshFormList());
		}

		protected override void ActivityOnPause()
		{
			formListManager.RecentForms.CollectionChanged -= Forms_CollectionChanged;
			bottomSheetHelper.HideFormActionSheet();
		}

		/// <summary>
		/// Collection events may arrive off the UI thread, so the view update is marshalled back.
		/// </summary>
		void Forms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Threads.InvokeToUIThread(UpdateList);
		}

		protected virtual void UpdateAdapter()
		{
			// ToList takes a copy first, so the grouping works on a fixed list. The groups follow
			// the order in which each template name first appears.
			var groups = formListManager.RecentForms.ToList().GroupBy(form => form.TemplateName).Select(group => new Grouping<string, FormListViewModel>(group.Key, group));
			adapter.UpdateFormsList(new ObservableRangeCollection<Grouping<string, FormListViewModel>>(groups));
		}

		void UpdateList()
		{
			UpdateAdapter();
			adapter.NotifyDataSetChanged();
			// The empty text depends on RecentFormsCount, not on the adapter's groups.
			emptyFormsText.Visibility = formListManager.RecentFormsCount == 0 ? ViewStates.Visible : ViewStates.Gone;
		}

		public void FormActionsClick(FormListViewModel form)
		{
			bottomSheetHelper.ShowFormActions(form.Id, form.AvailableFormActions, form.Name);
		}

		/// <summary>The form action chosen in the sheet.</summary>
		public void OnClick(IDialogInterface dialog, int which) => bottomSheetHelper.ExecuteFormAction(which);
	}
}
