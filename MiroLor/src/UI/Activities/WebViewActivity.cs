using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// AndroidWebView's page: shows the intent's "URL" and asks WebViewProvider's interceptor before each navigation
	/// (true lets it load; false means the caller has taken the address, e.g. the sign-in answer, and the page closes).
	/// Back cancels: WillCancel runs, then the page closes. DidClose runs when it is gone.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class WebViewActivity : BaseActivity
	{
		WebView webView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.WebViewLayout);
		}

		protected override void SetupView()
		{
			webView = FindViewById<WebView>(Resource.Id.webView);
			webView.Settings.JavaScriptEnabled = true;
			webView.SetWebViewClient(new InterceptingWebViewClient(this));
			webView.LoadUrl(Intent.GetStringExtra("URL"));
		}

		public override void OnBackPressed()
		{
			WebViewProvider.Instance.WillCancel?.Invoke();
			SetResult(Result.Canceled);
			Finish();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			WebViewProvider.Instance.DidClose?.Invoke();
		}

		class InterceptingWebViewClient : WebViewClient
		{
			readonly WebViewActivity activity;

			public InterceptingWebViewClient(WebViewActivity activity)
			{
				this.activity = activity;
			}

			public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
			{
				var interceptor = WebViewProvider.Instance.UrlInterceptor;
				if (interceptor == null || interceptor(new Uri(request.Url.ToString())))
				{
					return false;
				}

				activity.SetResult(Result.Ok);
				activity.Finish();
				return true;
			}
		}
	}
}
