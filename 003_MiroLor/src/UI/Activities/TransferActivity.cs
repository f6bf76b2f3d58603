using Android.App;
using Android.OS;
using Client.Core.BusinessLayer;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The local network transfer screen: OfflineTransferFragment, which shows the enabled or the
	/// disabled part as the device's transfer is on or off.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial")]
	public class TransferActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Transfer);
			SetupToolbar(JargonManager.TRANSFER_LOCALNETWORKTITLE);
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.transferContainer, new OfflineTransferFragment()).Commit();
		}
	}
}
