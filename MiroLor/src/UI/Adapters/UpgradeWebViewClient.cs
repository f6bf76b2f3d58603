using Android.Webkit;

namespace MiroLor.UI.Adapters
{
	/// <summary>
	/// Keeps the upgrade video's web view on the video: only the video's own address is loaded, every other link is dropped.
	/// </summary>
	public class UpgradeWebViewClient : WebViewClient
	{
		readonly string videoUrl;

		public UpgradeWebViewClient(string videoUrl)
		{
			this.videoUrl = videoUrl;
		}

		public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
		{
			if (request.Url.ToString() == videoUrl)
			{
				view.LoadUrl(videoUrl);
			}

			return true;
		}
	}
}
