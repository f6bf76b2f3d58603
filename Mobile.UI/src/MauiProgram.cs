/*
 * Builds the MAUI app. On iOS 18 and later it first rewrites the Blazor WebView's origin through
 * reflection. It then adds fonts, the embedded settings, the camera renderer and the Blazor and
 * MudBlazor services, and maps core manager types to their UI implementations in the container.
 * Several core managers are registered as transients that forward to the static Services locator.
 * After the build, chosen container singletons are copied back into that locator and UI types are
 * registered for the core's alert, web view and browser types. Each side can therefore reach the
 * other's instances.
 */
using BarcodeQRCodeSDK;
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.DataSources;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Compatibility.Hosting;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Mobile.Core;
using Mobile.Core.Adapters;
using Mobile.UI.Common;
using Mobile.UI.Common.Audio;
using Mobile.UI.Common.Managers;
using Mobile.UI.Pages.Barcode;
using Mobile.UI.Platforms.Android.Barcode;
using MudBlazor.Services;
using SkiaSharp.Views.Maui.Controls.Hosting;
using System.Reflection;

namespace Mobile.UI;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The field is non-public and static; if it is missing, the exception ends startup instead
        // of letting the default origin stay in place.
        if (OperatingSystem.IsIOSVersionAtLeast(18))
        {
            // IMPORTANT: We need to be able to override BlazorWebviewHander's AppOriginUri to be able to 
            // capture webview messages for barcodes scanning and saving audio since the default is https://0.0.0.0/ 
            // which stops these operations from occurring. 
            var field = typeof(BlazorWebViewHandler).GetField("AppOriginUri", BindingFlags.Static | BindingFlags.NonPublic) ?? throw new Exception("AppOriginUri field not found");
            // The target is null because the field is static.
            field.SetValue(null, new Uri("app://localhost/"));
        }

        // AddAppSettings runs inside this chain, so the embedded settings are already in
        // builder.Configuration when AppStartup reads it below.
        var builder = MauiApp.CreateBuilder()
            .UseSkiaSharp()
            .UseMauiApp<App>()
            .ConfigureFonts(fonts => fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"))
            .AddAppSettings()
            .ConfigureLifecycleEvents(events =>
            {
            })
            .UseMauiCompatibility()
            .ConfigureMauiHandlers(handlers =>
            {
                // CameraPreview is drawn through a compatibility renderer, which depends on
                // UseMauiCompatibility being called above.
                handlers.AddCompatibilityRenderer(typeof(CameraPreview), typeof(CameraPreviewRenderer));
            });

        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddMudServices();

        // Register modal service
        builder.Services.AddSingleton<Mobile.UI.Common.ModalService>();
        builder.Services.AddSingleton<KeyboardService>();

        // Set before the legacy logger is configured and before this instance is registered in
        // both the container and the locator.
        Logger.LogManager = new UILogManager();

        AppStartup.ConfigureAppSettings(builder.Services, builder.Configuration);
        Mobile.Core.Adapters.Extensions.ConfigureLegacyLogger(builder.Services);

        // Only Exception objects are logged; any other exception object is ignored.
        MauiExceptions.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception exn)
            {
                Logger.LogManager.LogException(exn);
            }
        };

        // The factory reads the current thread's culture when the singleton is first resolved, not
        // when it is registered.
        builder.Services.AddSingleton(serviceManager => new JargonManager(Thread.CurrentThread.CurrentCulture.Name));
        builder.Services.AddSingleton<DeviceManager, UIDeviceManager>();
        // Each core abstract type resolves to one shared UI implementation for the life of the
        // container.
        builder.Services.AddSingleton<NavigationManager, UINavigationManager>();
        builder.Services.AddSingleton<NotificationManager, UINotificationManager>();
        builder.Services.AddSingleton<CredentialStore, UICredentialStore>();
        builder.Services.AddSingleton<Client.Core.ServiceAccessLayer.FileManager, UIFileManager>();
        builder.Services.AddSingleton<LocationManager, UILocationManager>();
        builder.Services.AddSingleton<ConnectionManagerBase, UIConnectionManager>();
        builder.Services.AddSingleton(Logger.LogManager);
        // Its dependencies come from the container, so it shares the singletons registered above,
        // and it is given a dispatcher that queues work on the main thread.
        builder.Services.AddSingleton(services =>
        {
            return new ServiceManager(
                services.GetService<Client.Core.ServiceAccessLayer.FileManager>(),
                services.GetService<DeviceManager>(),
                services.GetService<LocationManager>(),
                action => MainThread.BeginInvokeOnMainThread(action),
                services.GetService<CredentialStore>(),
                services.GetService<ConnectionManagerBase>(),
                Logger.LogManager);
        });
        // Transient: every injection gets a new instance, separate from the one stored in the
        // Services locator below.
        builder.Services.AddTransient(serviceManager => new UserTrackingManager(DeviceInfo.Platform.ToString()));
        // The container forwards each request to the Services locator when it is resolved, so
        // these succeed only once the type is present there.
        builder.Services.AddTransient(serviceManager => Services.Get<LoginManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<FormManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<FormListManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<TemplateListManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<DataSourceManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<SettingsManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<SyncManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<Database>());
        builder.Services.AddTransient(serviceManager => Services.Get<PermissionManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<SearchManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<DeviceRegistrationManager>());
        builder.Services.AddTransient(serviceManager => Services.Get<OnboardingManager>());

        builder.Services.AddTransient<IAudioRecorder, AudioRecorder>();
        builder.Services.AddTransient<IAudioPlayer, AudioPlayer>();

        // Both run before Build, because the service collection can no longer change after the
        // container is built.
        AppStartup.Initialize(builder.Configuration);
        AppStartup.RegisterCoreServices(builder.Services);

        MauiApp app = builder.Build();

        // The container's singletons are copied into the static locator, so code that uses the
        // locator gets the same instances as code that uses injection.
        JargonManager.Instance = app.Services.GetService<JargonManager>();
        Services.Set<DeviceManager>(app.Services.GetService<DeviceManager>(), false);
        Services.Set<NavigationManager>(app.Services.GetService<NavigationManager>(), false);
        Services.Set<NotificationManager>(app.Services.GetService<NotificationManager>(), false);
        Services.Set<CredentialStore>(app.Services.GetService<CredentialStore>(), false);
        Services.Set<LogManager>(Logger.LogManager, false);
        Services.Set<UserTrackingManager>(app.Services.GetService<UserTrackingManager>(), false);
        Services.Set<Mobile.UI.Common.ModalService>(app.Services.GetService<Mobile.UI.Common.ModalService>(), false);

        // Each line tells the registry which UI type to create when core code asks for the
        // abstract type.
        EncapsulatedRegistry<Alert>.RegisterCreateInstanceType(typeof(UIAlert));
        EncapsulatedRegistry<FullScreenAlert>.RegisterCreateInstanceType(typeof(UIFullScreenAlert));
        EncapsulatedRegistry<Client.Core.ServiceAccessLayer.WebView>.RegisterCreateInstanceType(typeof(UIWebView));
        EncapsulatedRegistry<Client.Core.ServiceAccessLayer.SSO.Browser>.RegisterCreateInstanceType(typeof(UIBrowser));

        return app;
    }

    /// <summary>
    /// This extension method is required since the LoadMauiAssets() executes on a different thread & throws an exception 
    /// processing a different assembly causing a delay on startup. This method will load the assembly on the same thread.
    /// </summary>
    private static MauiAppBuilder AddAppSettings(
        this MauiAppBuilder mauiAppBuilder)
    {
        // The resource name is the assembly's root namespace followed by the embedded file name.
        var assembly = Assembly.GetExecutingAssembly();
        const string appSettings = "Mobile.UI.appsettings.json";

        // The stream is disposed when the method returns, after Build has already read it.
        using var appSettingsJsonStream = assembly.GetManifestResourceStream(appSettings);
        var configuration = new ConfigurationBuilder()
            .AddJsonStream(appSettingsJsonStream)
            .Build();

        // AppSettings is bound to the whole embedded configuration and HostingEnvironment to its
        // named section, so both see only this file and not other configuration sources.
        mauiAppBuilder.Configuration.AddConfiguration(configuration);
        mauiAppBuilder.Services.Configure<AppSettings>(configuration);
        mauiAppBuilder.Services
            .Configure<Client.Core.HostingEnvironment>(configuration.GetSection(nameof(Client.Core.HostingEnvironment)));
        return mauiAppBuilder;
    }
}
