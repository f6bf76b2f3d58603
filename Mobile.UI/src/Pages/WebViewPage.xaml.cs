/*
 * Hosts a closable web view whose navigation is filtered by a check the caller supplies. Each
 * target URL is parsed into a Uri, and the navigation is cancelled whenever the interceptor
 * returns false. The close button only runs the caller's cancel action and leaves dismissing the
 * page to it.
 */
using Client.Core.BusinessLayer;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Pages;

public partial class WebViewPage : ContentPage
{
	private global::System.Func<global::System.Uri, bool> _urlInterceptor;

	private global::System.Action _cancelAction;

	public WebViewPage(string url, global::System.Func<global::System.Uri, bool> urlInterceptor, global::System.Action cancelAction)
	{
		_urlInterceptor = urlInterceptor;
		_cancelAction = cancelAction;
		InitializeComponent();
		backButton.Text = JargonManager.BUTTON_CLOSE;
		webView.Navigating += WebView_Navigating;
		webView.Source = url;
	}

	private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
	{
		if (!_urlInterceptor(new global::System.Uri(e.Url)))
		{
			e.Cancel = true;
		}
	}

	private void backButton_Clicked(object sender, EventArgs e)
	{
		_cancelAction?.Invoke();
	}
}
