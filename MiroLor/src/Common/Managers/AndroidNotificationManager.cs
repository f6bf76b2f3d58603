using Android.App;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;

namespace MiroLor.Common.Managers
{
	/// <summary>
	/// Shows Client.Core's notification toasts as an Android toast: the title on the first line,
	/// the text below it; a missing part is left out.
	/// </summary>
	public class AndroidNotificationManager : NotificationManager
	{
		public override void ShowToast(string title, string text)
		{
			var message = string.IsNullOrEmpty(title) ? text : string.IsNullOrEmpty(text) ? title : title + "\n" + text;

			Threads.InvokeToUIThread(() => Toast.MakeText(Application.Context, message ?? "", ToastLength.Long).Show());
		}
	}
}
