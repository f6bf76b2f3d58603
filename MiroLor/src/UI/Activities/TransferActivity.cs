using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using MiroLor.UI.Adapters;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The transfer screen: the server's users and groups (tapping one transfers the form to it) and
	/// the local network transfer, OfflineTransferFragment, which shows the enabled or the disabled
	/// part as the device's transfer is on or off.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial")]
	public class TransferActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Transfer);
			SetupToolbar(JargonManager.TRANSFER_TITLE);
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.transferContainer, new OfflineTransferFragment()).Commit();

			var form = (Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.FormTransfer) as FormTransferParams).Form;
			var targetList = FindViewById<ListView>(Resource.Id.transferTargetList);
			targetList.ItemClick += (s, e) =>
			{
				// Section headers give their letter; only target rows transfer.
				if (targetList.Adapter.GetItem(e.Position) is TransferListAdapter.PeerWrapper wrapper)
					Threads.InvokeToWorkerThread(() => Services.Get<FormManager>().TransferForm(form, wrapper.Peer));
			};
			Threads.InvokeToWorkerThread(async () =>
			{
				var targets = (await Services.Get<FormManager>().GetTransferTargetList()).ToList();
				Threads.InvokeToUIThread(() => targetList.Adapter = new TransferSeperatedListAdapter(this, targets));
			});
		}
	}
}
