/*
 * Shows a URL in a modal WebViewPage over the app's main page. Show stores the cancel and close
 * callbacks and pushes the page on the main thread, handing it the URL interceptor and Cancel.
 * Cancel runs willCancel and then Hide. Hide pops the modal and calls didClose only while _open is
 * set.
 */
using Mobile.UI.Pages;
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Client.Core;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Mobile.UI.Common
{
    internal class UIWebView: Client.Core.ServiceAccessLayer.WebView
    {
		/// <summary>
		/// Set only after the push completes, so a Hide that runs before then does nothing.
		/// </summary>
		private bool _open;
		private Action _willCancel;
		private Action _didClose;

		public override void Hide()
		{
			MainThread.InvokeOnMainThreadAsync(async () =>
			{
				if (_open)
				{
					await Application.Current.MainPage.Navigation.PopModalAsync();
					_didClose?.Invoke();
					_open = false;
				}
			});
		}

		private void Cancel()
		{
			_willCancel?.Invoke();
			Hide();
		}

		public override void Show(string url, ActionContext context, Func<Uri, bool> urlInterceptor, Action willCancel, Action didClose)
		{
			_willCancel = willCancel;
			_didClose = didClose;
			MainThread.InvokeOnMainThreadAsync(async () =>
			{
				await Application.Current.MainPage.Navigation.PushModalAsync(new WebViewPage(url, urlInterceptor, Cancel));
				_open = true;
			});
			
		}

		/// <summary>
		/// Holds nothing that needs releasing.
		/// </summary>
		public override void Dispose()
		{			
		}
	}
}
