// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui (the MAUI BlazorWebView, not served
// for plain net10.0): the view with its host page, root components and events, its handler on the
// Android WebView stand-in, and AddMauiBlazorWebView. Showing the components in a browser is the
// host's part.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView
{
    public enum UrlLoadingStrategy
    {
        OpenExternally,
        OpenInWebView,
        CancelLoad
    }

    public class UrlLoadingEventArgs : EventArgs
    {
        public UrlLoadingEventArgs(Uri url, UrlLoadingStrategy urlLoadingStrategy)
        {
            Url = url;
            UrlLoadingStrategy = urlLoadingStrategy;
        }

        public Uri Url { get; }

        public UrlLoadingStrategy UrlLoadingStrategy { get; set; }
    }

    public class BlazorWebViewInitializingEventArgs : EventArgs
    {
    }

    public class BlazorWebViewInitializedEventArgs : EventArgs
    {
        public BlazorWebViewInitializedEventArgs(Android.Webkit.WebView webView)
        {
            WebView = webView;
        }

        public Android.Webkit.WebView WebView { get; }
    }
}

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class RootComponent
    {
        public string Selector { get; set; }

        public Type ComponentType { get; set; }

        public IDictionary<string, object> Parameters { get; set; }
    }

    public class BlazorWebView : View
    {
        public string HostPage { get; set; }

        public ObservableCollection<RootComponent> RootComponents { get; } = new ObservableCollection<RootComponent>();

        public event EventHandler<BlazorWebViewInitializingEventArgs> BlazorWebViewInitializing;

        public event EventHandler<BlazorWebViewInitializedEventArgs> BlazorWebViewInitialized;

        public event EventHandler<UrlLoadingEventArgs> UrlLoading;

        internal void NotifyInitializing(BlazorWebViewInitializingEventArgs args) => BlazorWebViewInitializing?.Invoke(this, args);

        internal void NotifyInitialized(BlazorWebViewInitializedEventArgs args) => BlazorWebViewInitialized?.Invoke(this, args);

        /// <summary>
        /// Asks the page's handler how to load a link: app links stay in the web view, others open
        /// outside unless a handler says otherwise.
        /// </summary>
        public UrlLoadingStrategy NotifyUrlLoading(Uri url, Uri appOrigin)
        {
            var strategy = appOrigin != null && appOrigin.IsBaseOf(url) ? UrlLoadingStrategy.OpenInWebView : UrlLoadingStrategy.OpenExternally;
            var args = new UrlLoadingEventArgs(url, strategy);
            UrlLoading?.Invoke(this, args);
            return args.UrlLoadingStrategy;
        }
    }

    public class BlazorWebViewHandler : ViewHandler<BlazorWebView, Android.Webkit.WebView>
    {
        // The origin the web view serves the app from; a host may replace it.
        private static Uri AppOriginUri = new Uri("https://0.0.0.0/");

        public static Uri AppOrigin => AppOriginUri;

        public BlazorWebViewHandler() : base(ViewHandler.ViewMapper)
        {
        }

        protected override Android.Webkit.WebView CreatePlatformView()
        {
            VirtualView.NotifyInitializing(new BlazorWebViewInitializingEventArgs());
            var webView = new Android.Webkit.WebView(Android.App.Application.Context);
            VirtualView.NotifyInitialized(new BlazorWebViewInitializedEventArgs(webView));
            return webView;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.AddBlazorWebView();
            services.ConfigureMauiHandlers(handlers => handlers.AddHandler<Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView, Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebViewHandler>());
            return services;
        }
    }
}
