/*
 * Builds the app's main page and stops the injected ServiceManager when the window is destroyed,
 * logging any shutdown exception instead of letting it escape.
 */
using Client.Core.ServiceAccessLayer;
using Microsoft.Maui.Controls;

namespace Mobile.UI;

public partial class App : Application
{
    private readonly ServiceManager _serviceManager;

    public App(ServiceManager serviceManager)
    {
        _serviceManager = serviceManager;
        InitializeComponent();
        MainPage = new MainPage();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        Window window = base.CreateWindow(activationState);
        // Subscribing here ties the service shutdown to the teardown of each window this override
        // creates.
        window.Destroying += Cleanup;
        return window;
    }

    private void Cleanup(object sender, EventArgs args)
    {
        try
        {
            // The null-conditional skips Stop when no manager was injected.
            _serviceManager?.Stop();
        }
        catch (Exception ex)
        {
            Logger.LogException("Shutdown error calling ServiceManager.Stop", ex);
        }
    }
}
