using Android.App;
using Android.OS;
using MiroLor.Common.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// Shows the Xamarin.Forms page that AndroidNavigationManager went to (CurrentContentPage).
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial")]
	public class XFActivity : FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Forms.Init(this, savedInstanceState);
			LoadApplication(new Xamarin.Forms.Application { MainPage = AndroidNavigationManager.CurrentContentPage });
		}
	}
}
