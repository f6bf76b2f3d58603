/*
 * Opens a URL on Android in one of three ways, chosen by the static BrowserLaunchType: the system
 * VIEW handler, a Custom Tab, or an in-app web view activity. LaunchUrl moves the work onto the UI
 * thread, where LaunchUrlOnUIThread picks the path from the launch type. The Custom Tab path
 * creates a CustomTabsActivityManager and a CustomTabsIntent on first use, keeps them in instance
 * fields and reuses them afterwards. The embedded path installs an interceptor on the shared
 * WebViewProvider. The interceptor hands identity-provider or app-launch callback URLs to
 * AppLaunchUrlProcessor on a worker thread and stops the web view from loading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.CustomTabs;
using Android.Util;
using Client.Core.Authentication;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.SSO;
using Xamarin.Forms;
using Java.Util;

namespace MiroLor.UI.Helpers
{
    public class AndroidBrowser : Browser
    {
        /// <summary>
        /// Toggles whether external browser, custom tab, or embedded webview are used.
        /// </summary>
        public static AndroidBrowserLaunchType BrowserLaunchType = AndroidBrowserLaunchType.CustomTab;
        public enum AndroidBrowserLaunchType { ExternalBrowser, CustomTab, EmbeddedWebView}

        /// <summary>
        /// Created on the first Custom Tab launch and kept for the life of this instance; once it
        /// is non-null, the binding step does no further setup.
        /// </summary>
        private CustomTabsActivityManager ctaMgr;
        /// <summary>
        /// Built from the manager's session during binding and reused for every later Custom Tab
        /// launch by this instance.
        /// </summary>
        private CustomTabsIntent intent;
        private CustomTabsIntent.Builder builder;

        public AndroidBrowser()
        {
        }

        public override void LaunchUrl(string url)
        {
            // Callers may be on any thread, but starting activities and binding the tab service
            // must happen on the UI thread.
            Threads.RunOnUIThread(() =>
            {
                LaunchUrlOnUIThread(url);
            });
        }

        public override void Close()
        {
        }

        private void LaunchUrlOnUIThread(string url)
        {
            // Guards direct calls; LaunchUrl is the entry point that guarantees the UI thread.
            Threads.EnsureIsUIThread();

            if (BrowserLaunchType == AndroidBrowserLaunchType.ExternalBrowser)
            {
                OpenUrlInExternalBrowser(url);
            }
            else if (BrowserLaunchType == AndroidBrowserLaunchType.EmbeddedWebView)
            {
                OpenUrlInEmbeddedBrowser(url);
            }
            else if (BrowserLaunchType == AndroidBrowserLaunchType.CustomTab)
            {
                OpenUrlInCustomTab(url);
            }
            else
            {
                // Reached only for a value outside the three handled cases, such as an integer
                // cast to the enum.
                throw new NotSupportedException(BrowserLaunchType.ToString());
            }
        }

        private void OpenUrlInExternalBrowser(string url)
        {
            var uri = Android.Net.Uri.Parse(url);
            var browserIntent = new Intent(Intent.ActionView, uri);
            // Started for a result with request code 0 from whichever activity is current at the
            // time of the call.
            GFApp.CurrentActivity.StartActivityForResult(browserIntent, 0);
        }

        private void OpenUrlInCustomTab(string url)
        {
            // Sets up the manager and intent fields on first use; on later calls it does nothing.
            BindCustomTabsService();
            ctaMgr.LaunchUrl(url, intent);
        }

        /// <summary>
        /// Returns true only on the call that performs setup and finds at least one package that
        /// supports Custom Tabs. It returns false when no package supports them and on every later
        /// call.
        /// </summary>
        private bool BindCustomTabsService()
        {
            if (ctaMgr == null)
            {
                Log.Debug("LOGIN", "bindCustomTabsService");

                // The manager is tied to the activity that is current on first use.
                ctaMgr = new CustomTabsActivityManager(GFApp.CurrentActivity);

                // speed up loading of custom web tabs
                ctaMgr.Warmup(0);

                // These handlers only log; no launch logic depends on connection or navigation
                // events.
                ctaMgr.CustomTabsServiceConnected += ((name, client) =>
                {
                    Log.Debug("LOGIN", $"CustomTabsServiceConnected {name} {client}");
                });

                ctaMgr.CustomTabsServiceDisconnected += (name) =>
                {
                    Log.Debug("LOGIN", $"CustomTabsServiceDisconnected {name}");
                };

                ctaMgr.NavigationEvent += (navigationEvent, extras) =>
                {
                    Log.Debug("LOGIN", $"NavigationEvent {navigationEvent} {extras}");
                };

                var customTabPackages = GetPackagesSupportingCustomTabs();
                if (customTabPackages.Count == 0)
                {
                    Log.Debug("LOGIN", "no browsers installed that support CustomTabs");
                    return false;
                }

                // The builder uses the manager's session, so the resulting intent is linked to the
                // warmed-up service connection.
                builder = new CustomTabsIntent.Builder(ctaMgr.Session);

                intent = builder.Build();
                // NoHistory keeps the tab out of the back stack once the user leaves it. ClearTop
                // closes any activities above an existing instance instead of stacking a new one.
                intent.Intent.AddFlags(ActivityFlags.NoHistory);
                intent.Intent.AddFlags(ActivityFlags.ClearTop);
                // When one particular known package is among the capable ones, the intent is
                // pinned to it; otherwise Android chooses the handler.
                if (customTabPackages.Contains("com.android.chrome"))
                {
                    intent.Intent.SetPackage("com.android.chrome");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The Chrome browser supports Custom Tabs
        /// </summary>
        /// <returns></returns>
        private static List<string> GetPackagesSupportingCustomTabs()
        {
            // Collects every enabled activity that can handle a plain web VIEW intent, then keeps
            // the package names of those that also resolve the Custom Tabs service action. A
            // package with several matching activities is added once per activity, so names can
            // repeat.
            var pm = GFApp.CurrentActivity.PackageManager;

            // Get default VIEW intent handler.
            var activityIntent = new Intent(
                Intent.ActionView, Android.Net.Uri.Parse("http://www.example.com"));

            // all Apps that can handle VIEW intents
            var allApps = pm.QueryIntentActivities(activityIntent, PackageInfoFlags.MatchAll);

            var resolvedActivityList = new List<string>();
            foreach (var resolvedActivity in allApps.Where(x => x.ActivityInfo.IsEnabled))
            {
                var serviceIntent = new Intent();
                serviceIntent.SetAction("android.support.customtabs.action.CustomTabsService");
                serviceIntent.SetPackage(resolvedActivity.ActivityInfo.PackageName);

                // Check if this package also resolves the Custom Tabs service.
                if (pm.ResolveService(serviceIntent, 0) != null)
                {
                    resolvedActivityList.Add(resolvedActivity.ActivityInfo.PackageName);
                }
            }

            return resolvedActivityList;
        }

        private void OpenUrlInEmbeddedBrowser(string url)
        {
            var currentActivity = GFApp.CurrentActivity;

            // The singleton is wired before the activity starts so that the web view picks up
            // these callbacks. The cancel and close callbacks are replaced with no-ops, which
            // drops any set by an earlier launch.
            WebViewProvider.Instance.UrlInterceptor = EmbeddedBrowserUrlInterceptor;
            WebViewProvider.Instance.WillCancel = () => { };
            WebViewProvider.Instance.DidClose = () => { };

            // The target URL travels as the "URL" extra, and the activity is started with request
            // code 111.
            var router = new ActivityRouter(currentActivity, MiroLor.Activities.WebView);
            router.Intent.PutExtra("URL", url);
            router.StartForResult(111);
        }

        /// <summary>
        /// Returns false to stop navigation for callback URLs and true to let any other URL load.
        /// Processing runs on a worker thread so the web view callback returns at once.
        /// </summary>
        private bool EmbeddedBrowserUrlInterceptor(System.Uri uri)
        {
            var uriString = uri.ToString();
            // Handle auth callback
            if (IdpHelper.IsIdpResponseUrl(uriString) || AppLaunchUrlProcessor.IsDrabeRiaUrl(uriString))
            {
                Threads.RunOnWorkerThread(() => Services.Get<AppLaunchUrlProcessor>().ProcessIncomingUrl(uriString));

                // webviewprovider will set cancelled to true and then close. Subsequent callbacks and errors will be ignored.
                return false;
            }

            // do nothing, which will carry on with navigating to the url
            return true;
        }
    }
}
