namespace Client.Core.ServiceAccessLayer.SSO;

/// <summary>
/// How should the windows and mac os application launch a SSO session?
/// </summary>
public enum WindowsBrowserLaunchType
{
    /// <summary>
    /// Specify to start the default system browser for the environment
    /// </summary>
    ExternalBrowser,
    
    /// <summary>
    /// Specify to use the Microsoft WebAuthenticationBroker API to launch the SSO window
    /// </summary>
    WebAuthenticationBroker,
    
    /// <summary>
    /// Specify launch the SSO flow utilizing Microsoft WebView2. 
    /// In our environment, this is likely to be the default for now
    /// </summary>
    XamlWebView
}
