using System;

namespace MiroLor
{
    /// <summary>
    /// The callbacks of the web page shown in the app's own web view screen: which addresses the
    /// app takes over, and what happens when the user cancels or the screen closes.
    /// </summary>
    public class WebViewProvider
    {
        public static WebViewProvider Instance { get; } = new WebViewProvider();

        public Func<Uri, bool> UrlInterceptor { get; set; }

        public Action WillCancel { get; set; }

        public Action DidClose { get; set; }
    }
}
