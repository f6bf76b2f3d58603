using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.OfflineTransfer;

namespace MiroLor.UI.Fragments
{
	/// <summary>
	/// Holds OfflineTransferEnabledFragment while the device's local network transfer is on and
	/// OfflineTransferDisabledFragment while it is off; each calls ReplaceFragment when it has
	/// turned the transfer on or off.
	/// </summary>
	public class OfflineTransferFragment : Fragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_transfer, container, false);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			ReplaceFragment();
		}

		public void ReplaceFragment()
		{
			Fragment part = Services.Get<OfflineTransferManagerBase>().IsStarted ? new OfflineTransferEnabledFragment() : (Fragment)new OfflineTransferDisabledFragment();
			ChildFragmentManager.BeginTransaction().Replace(Resource.Id.offlineTransferContainer, part).Commit();
		}
	}
}
