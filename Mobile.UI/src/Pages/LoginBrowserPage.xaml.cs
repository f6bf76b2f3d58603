/*
 * Shows a sign-in page in a web view whose back button pops the modal, and checks each navigation
 * for URLs meant for the app. A URL with the single-sign-on return prefix is rewritten to the
 * app's custom scheme. That URL, or one already in the custom scheme, goes to the launch URL
 * processor on a worker thread, and the web view's own load is cancelled.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Pages;

public partial class LoginBrowserPage : ContentPage
{
	public LoginBrowserPage(string url)
	{
		InitializeComponent();
		backButton.Text = JargonManager.BUTTON_BACK;
		webView.Navigating += WebView_Navigating;
		webView.Source = url;
	}

	private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
	{
		string url = e.Url;
		if (url.StartsWith("https://draberia.com/forWindowsSsoReturn/NotRealWebSite"))
		{
			// Only the prefix is replaced, so the path and query after it reach the processor
			// unchanged.
			url = url.Replace("https://draberia.com/forWindowsSsoReturn/NotRealWebSite", "draberia://idp");
			Threads.InvokeToWorkerThread(delegate
			{
				Services.Get<AppLaunchUrlProcessor>().ProcessIncomingUrl(url);
			});
			e.Cancel = true;
		}
		else if (url.StartsWith("draberia://"))
		{
			Threads.InvokeToWorkerThread(delegate
			{
				Services.Get<AppLaunchUrlProcessor>().ProcessIncomingUrl(url);
			});
			e.Cancel = true;
		}
	}

	private async void backButton_Clicked(object sender, EventArgs e)
	{
		await global::Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();
	}
}
