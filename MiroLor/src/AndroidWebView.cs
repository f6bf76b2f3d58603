/*
 * Shows a URL in the app's own web view activity. Show stores the caller's URL interceptor and
 * cancel and close callbacks on the shared WebViewProvider, then starts the web view activity from
 * the current activity with the URL as an extra. Hide finishes that activity with a Canceled
 * result, but only when the current activity is a WebViewActivity.
 */
using System;
using Client.Core.Helpers;
using Android.App;

namespace MiroLor
{
	public class AndroidWebView : Client.Core.ServiceAccessLayer.WebView
	{
		Activity _currentActivity;

		public override void Show(string url, ActionContext context, Func<System.Uri, bool> urlInterceptor, Action willCancel, Action didClose)
		{
			_currentActivity = GFApp.CurrentActivity;

			// The callbacks live on one shared provider, so a second Show replaces the callbacks
			// of the first.
			WebViewProvider.Instance.UrlInterceptor = urlInterceptor;
			WebViewProvider.Instance.WillCancel = willCancel;
			WebViewProvider.Instance.DidClose = didClose;

			var activityRouter = new ActivityRouter(_currentActivity, Activities.WebView);
			activityRouter.Intent.PutExtra("URL", url);

			activityRouter.StartForResult(111);

		}

		public override void Hide()
		{

			_currentActivity = GFApp.CurrentActivity;

			if (_currentActivity != null && _currentActivity is UI.Activities.WebViewActivity)
			{
				_currentActivity.SetResult(Android.App.Result.Canceled);
				_currentActivity.Finish();
				_currentActivity = null;
			}
		}

		public override void Dispose()
		{
		}
	}
}
