/*
 * Supplies the two pages of an upgrade carousel. Page 0 shows a header and three list items, each
 * coloured one way before its dash and another way after it; every other position shows a web view
 * that loads an upgrade video. The video address is read once in the constructor from the
 * configuration manager, waiting on WaitForConfiguration. It stays empty if the service is
 * missing, the result is not successful or no video is configured. Each page view is its own key
 * object for the pager.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using WebView = Android.Webkit.WebView;

namespace MiroLor.UI.Adapters
{
	public class UpgradeAdapter : PagerAdapter
    {
        private Context context;
        private WebView webView;
        private LayoutInflater layoutInflater;

        private const int carouselPageCount = 2;
        /// <summary>
        /// Stays empty unless GetUpgradeVideoUrl finds a configured video; both the web view client
        /// and LoadUrl receive this value.
        /// </summary>
        private string videoUrl = "";

		public UpgradeAdapter(Context context)
        {
            this.context = context;

            layoutInflater = LayoutInflater.From(context);

            GetUpgradeVideoUrl();
        }

        public override int Count => carouselPageCount;

        /// <summary>
        /// Runs during construction, so the constructor does not return until WaitForConfiguration
        /// does. A configured address gets a fixed query string appended, and a blank address
        /// leaves videoUrl unchanged.
        /// </summary>
        void GetUpgradeVideoUrl()
        {
            ConfigurationManager service;
            Services.TryGet(out service);

            if (service == null)
            {
                Logger.Log(LogLevel.Warning, "No Configuration Manager found for Upgrade Screen necessary for Upgrade Video");
                return;
            }

            var config = service.WaitForConfiguration();
            if (config.Success && !string.IsNullOrWhiteSpace(config.Configuration.UpgradeVideo))
                videoUrl = config.Configuration.UpgradeVideo+"?&playsinline=1&modestbranding=1&rel=0&showinfo=0";
        }
        private View GetUpgradeVideoView(ViewGroup container)
        {
            var view = layoutInflater.Inflate(Resource.Layout.part_UpgradeVideoCarouselView, container, false);
            view.FindViewById<TextView>(Resource.Id.upgradeVideoHeader).Text = JargonManager.UPGRADE_VIDEO_HEADER_ANDROID;

            // Stored in a field, so only the most recently created video page's web view stays
            // referenced here.
            webView = view.FindViewById<WebView>(Resource.Id.upgradeVideoWebView);

            webView.SetWebViewClient(new UpgradeWebViewClient(videoUrl));

            // Used to play videos.
            webView.Settings.JavaScriptEnabled = true;

            webView.LoadUrl(videoUrl);

            return view;

        }

        /// <summary>
        /// Applies one colour span to the text before the first dash and another to the text after
        /// it, leaving the dash itself uncoloured. For "Abc-def" the dash is at index 3, so the
        /// first span covers "Abc" and the second starts at index 4.
        /// </summary>
        void UpdateListItem(TextView textView, string listMessage)
        {
            int index = listMessage.IndexOf('-');

            var span = new SpannableString(listMessage);
            span.SetSpan(new ForegroundColorSpan(Color.ParseColor("#FFF7DA61")), 0, index, SpanTypes.ExclusiveExclusive);
            span.SetSpan(new ForegroundColorSpan(Color.ParseColor("#DEFFFFFF")), index + 1, listMessage.Length-1, SpanTypes.ExclusiveExclusive);

            textView.SetText(span, TextView.BufferType.Spannable);

        }

        private View GetUpgradeInfoView(ViewGroup container) 
        {
            var view = layoutInflater.Inflate(Resource.Layout.part_UpgradeInfoCarouselView, container, false);

            view.FindViewById<TextView>(Resource.Id.upgradeInfoHeader).Text = JargonManager.UPGRADE_HEADER;

            // Settimg list item text with colours for text before and after the '-'

            var listItemView1 = view.FindViewById<TextView>(Resource.Id.upgradeInfoList1);
            UpdateListItem(listItemView1, JargonManager.UPGRADE_LISTITEM1);

            var listItemView2 = view.FindViewById<TextView>(Resource.Id.upgradeInfoList2);
            UpdateListItem(listItemView2, JargonManager.UPGRADE_LISTITEM2);

            var listItemView3 = view.FindViewById<TextView>(Resource.Id.upgradeInfoList3);
            UpdateListItem(listItemView3, JargonManager.UPGRADE_LISTITEM3);

            return view;
        }

        /// <summary>
        /// Position 0 is the info page; any other position, which with a count of two means 1, is
        /// the video page.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            View view = null;
            if (position == 0)
                view = GetUpgradeInfoView(container);
            else
                view = GetUpgradeVideoView(container);
            
            // The page is attached to the container here, and DestroyItem later removes the same
            // view.
            container.AddView(view);

            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            container.RemoveView((View)@object);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view.Equals(@object);
        }
    }
}
