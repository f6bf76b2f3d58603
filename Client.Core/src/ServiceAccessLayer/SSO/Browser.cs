/*
 * Abstract SSO browser built through EncapsulatedFactory; subclasses open a URL and close it, and
 * Windows is set to launch a XAML web view.
 */
using Client.Core.Helpers;

namespace Client.Core.ServiceAccessLayer.SSO
{
    public abstract class Browser : EncapsulatedFactory<Browser>
    {
        public static readonly WindowsBrowserLaunchType WindowsBrowserLaunchType = WindowsBrowserLaunchType.XamlWebView;

        public abstract void LaunchUrl(string url);

        public abstract void Close();
    }
}
