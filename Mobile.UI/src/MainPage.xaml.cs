/*
 * Hosts a Blazor web view on Android, sets up the native WebView once it exists, and chooses which
 * navigations are forced to stay inside it. On initialization it enables JavaScript, file access,
 * autoplay and geolocation, and on API 26 or later wraps the chrome client so permission requests
 * go through the hosting ComponentActivity.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using AndroidX.Activity;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.Helpers;
using Microsoft.Maui.Platform;
using Mobile.UI.Platforms.Android;

namespace Mobile.UI;

public partial class MainPage
{
    public MainPage()
    {
        InitializeComponent();
    }

    public void SetWebViewVisible()
    {
        if (!blazorWebView.IsVisible)
        {
            blazorWebView.IsVisible = true;
        }
    }

    private void BlazorWebView_OnUrlLoading(object sender, Microsoft.AspNetCore.Components.WebView.UrlLoadingEventArgs e)
    {
        // The list is rebuilt on each navigation and matched by exact string. If OnboardingManager
        // is not registered, the list is empty and no URL is forced into the web view.
        if (GetAllowedUrls().Contains(e.Url.ToString()))
        {
            e.UrlLoadingStrategy = Microsoft.AspNetCore.Components.WebView.UrlLoadingStrategy.OpenInWebView;
        }
    }

    private void BlazorWebViewInitializing(object sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializingEventArgs e)
    {
    }

    private void BlazorWebViewInitialized(object sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs e)
    {
        var context = e.WebView.Context;
        // Checked first because the permission wrapper needs a ComponentActivity.
        if (context?.GetActivity() is not ComponentActivity activity)
        {
            throw new InvalidOperationException(
                "The permission-managing WebChromeClient requires that the current activity be a 'ComponentActivity'.");
        }

        e.WebView.Settings.JavaScriptEnabled = true;
        e.WebView.Settings.AllowFileAccess = true;
        e.WebView.Settings.MediaPlaybackRequiresUserGesture = false;
        e.WebView.Settings.SetGeolocationEnabled(true);
        // Passes null when the context or its files directory is missing.
        e.WebView.Settings.SetGeolocationDatabasePath(e.WebView.Context?.FilesDir?.Path);

        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            // Wraps the existing chrome client instead of discarding it.
            e.WebView.SetWebChromeClient(new PermissionManagingBlazorWebChromeClient(e.WebView.WebChromeClient,
                activity));
        }
    }

    private List<string> GetAllowedUrls()
    {
        List<string> urls = [];

        if (Services.TryGet<OnboardingManager>(out var onboardingManager))
        {
            urls.Add(onboardingManager.GetVideoUrl());
        }

        return urls;
    }
}
