/*
 * Abstract platform web view built through EncapsulatedFactory, shown with a URL interceptor and
 * cancel and close callbacks.
 */
using System;
using Client.Core.Helpers;

namespace Client.Core.ServiceAccessLayer
{
    public abstract class WebView : EncapsulatedFactory<WebView>, IDisposable
    {
        public abstract void Show(string url, ActionContext context, Func<Uri, bool> urlInterceptor, Action willCancel, Action didClose);
        public abstract void Hide();
        public abstract void Dispose();
    }
}
