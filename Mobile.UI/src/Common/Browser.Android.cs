/*
 * Opens URLs for the sign-in flow in an Android Custom Tab. LaunchUrl moves to the main thread,
 * creates a CustomTabsActivityManager for the current activity on first use, builds a
 * CustomTabsIntent from its session, and launches the URL through the manager. The manager,
 * builder and intent are kept in fields, so setup runs once per instance and later launches reuse
 * the same intent. Close does nothing in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.Browser.CustomTabs;
using Android.Content;
using Android.OS;
using Android.Util;
using Microsoft.Maui.Controls;
using Client.Core.ServiceAccessLayer.SSO;
using Microsoft.Maui.ApplicationModel;
using Android.Content.PM;

namespace Mobile.UI.Common
{
    internal class UIBrowser : Client.Core.ServiceAccessLayer.SSO.Browser
    {
        /// <summary>
        /// Created on the first launch and then kept. Its null check is what decides whether
        /// BindCustomTabsService does any setup.
        /// </summary>
        CustomTabsActivityManager ctaMgr;
        CustomTabsIntent intent;
        CustomTabsIntent.Builder builder;
        public UIBrowser()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// The setup and launch are posted to the main thread and not awaited, so LaunchUrl returns
        /// before the tab opens.
        /// </summary>
        public override void LaunchUrl(string url)
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                this.BindCustomTabsService();
                ctaMgr.LaunchUrl(url, intent);
            });

        }

        /// <summary>
        /// Returns true only when this call created the manager and found at least one browser that
        /// supports Custom Tabs. Every later call skips setup and returns false, leaving the fields
        /// as they are.
        /// </summary>
        private bool BindCustomTabsService()
        {
            if (ctaMgr == null)
            {
                Log.Debug("LOGIN", "bindCustomTabsService");
                ctaMgr = new CustomTabsActivityManager(MainApplication.CurrentActivity);
                // Asks the browser to warm up its process ahead of the launch, passing zero flags.
                ctaMgr.Warmup(0L);
                // The connection, disconnection and navigation handlers only write debug log
                // lines.
                ctaMgr.CustomTabsServiceConnected += (name, client) =>
                {
                    Log.Debug("LOGIN", $"CustomTabsServiceConnected {name} {client}");
                };
                ctaMgr.CustomTabsServiceDisconnected += (name) =>
                {
                    Log.Debug("LOGIN", $"CustomTabsServiceDisconnected {name}");
                };
                ctaMgr.NavigationEvent += (navigationEvent, extras) =>
                {
                    Log.Debug("LOGIN", $"NavigationEvent {navigationEvent} {extras}");
                };


                // When no package qualifies, the method returns here before builder and intent are
                // assigned.
                List<String> packages = GetPackagesSupportingCustomTabs();
                if (packages.Count == 0)
                {
                    Log.Debug("LOGIN", "no browsers installed that support CustomTabs");
                    return false;
                }
                builder = new CustomTabsIntent.Builder(ctaMgr.Session);
                intent = builder.Build();
                // ClearTop is added to the wrapped Android intent that starts the tab activity.
                intent.Intent.AddFlags(ActivityFlags.ClearTop);
                // Chrome is preferred when it is among the supporting packages. Otherwise no
                // package is set and Android chooses the handler.
                if (packages.Contains("com.android.chrome"))
                {
                    intent.Intent.SetPackage("com.android.chrome");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// First queries all enabled activities that can VIEW a generic http URL. It then keeps
        /// each package that also resolves the Custom Tabs service action. A package with several
        /// matching activities is added once per activity.
        /// </summary>
        static List<string> GetPackagesSupportingCustomTabs()
        {
            List<String> pkgs = new List<string>();
            Intent activityIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://www.example.com"));
            List<ResolveInfo> resolvedActivityList = MainApplication.CurrentActivity.PackageManager.QueryIntentActivities(activityIntent, PackageInfoFlags.MatchAll).Where(x => x.ActivityInfo.IsEnabled).ToList();
            foreach (var info in resolvedActivityList)
            {
                Intent serviceIntent = new Intent();
                serviceIntent.SetAction("android.support.customtabs.action.CustomTabsService");
                serviceIntent.SetPackage(info.ActivityInfo.PackageName);
                if (MainApplication.CurrentActivity.PackageManager.ResolveService(serviceIntent, (PackageInfoFlags)0) == null)
                    continue;
                else
                    pkgs.Add(info.ActivityInfo.PackageName);
            }
            return pkgs;
        }

    }
}
