// Stand-in for the MAUI host of Mobile.UI (015), which can't be had here. On Android the platform
// creates MainApplication, whose OnCreate calls MauiProgram.CreateMauiApp, launches MainActivity,
// which creates App's window with MainPage, and MainPage's BlazorWebView shows its root component
// in a web view with the services CreateMauiApp registered. This program does that part and no
// more, in a browser: it supplies what the platform would (HostPlatform.cs), does those steps, and
// serves the BlazorWebView's host page and root component (HostPage.cs) as a Blazor Server app on
// 127.0.0.1, with Mobile.UI's wwwroot. The Escape key is the device's back key; a link in the
// app's scheme (the sign-in answer) is followed with GET /intent?link=<link>. A file the app shares
// or opens (the form's PDF) is given to the browser, which opens it in a new tab at /shared/<n>/<name>.
//
// Settings (command line, e.g. --urls http://127.0.0.1:5090 --MauiBrowserHost:Width 412, or
// environment MauiBrowserHost__...):
//   urls                                default http://127.0.0.1:5090; loopback addresses only
//   MauiBrowserHost:ProjectDirectory    where MainPage's HostPage path starts; default Mobile.UI's
//                                       project folder in this source tree
//   MauiBrowserHost:Width, :Height      the window size MainPage is laid out at; default 412 x 915
//   MauiBrowserHost:Latitude, :Longitude  the device's location; default none
//   MauiBrowserHost:PickedFile          the file the user picks in the platform's file picker;
//                                       default none (the user cancels)
//   MauiBrowserHost:Photo               an image file, the picture in the device's photo library;
//                                       default none
// The device's data (database, files, preferences) lives under $HOME, as the app's does on the
// device.
using System.Net;
using System.Reflection;
using Android.Runtime;
using MauiBrowserHost;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mobile.UI;
using MudBlazor.Services;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("MauiBrowserHost");

var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5090";
foreach (var url in urls.Split(';'))
{
    if (!IPAddress.TryParse(new Uri(url).Host, out var address) || !IPAddress.IsLoopback(address))
    {
        throw new ArgumentException($"The MAUI host stand-in listens on 127.0.0.1 only, not on {url}");
    }
}
builder.WebHost.UseUrls(urls);
// MudBlazor's files and the Blazor script are served from their packages, as in a build.
builder.WebHost.UseStaticWebAssets();

// The platform is in place before the app starts, as on the device.
HostPlatform.Install(settings);

// As Android starts the app: the Android application, whose OnCreate calls
// MauiProgram.CreateMauiApp; the launcher activity; and the activity's window, made by the MAUI
// application from the container, with its main page laid out at the window's size.
var mainApplication = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
mainApplication.OnCreate();
var mauiServices = mainApplication.Services;
ActivityInput.Activity = new MainActivity();
var application = (Application)mauiServices.GetRequiredService<IApplication>();
var mauiContext = HostPlatform.CreateMauiContext(mauiServices);
var window = (Window)((IApplication)application).CreateWindow(new ActivationState(mauiContext));
HostPlatform.ShowWindow(window, mauiContext);
var mainPage = (ContentPage)window.Page;
mainPage.Arrange(new Rect(0, 0, settings.GetValue("Width", 412d), settings.GetValue("Height", 915d)));

// MainPage's BlazorWebView names the host page and the root component to show.
var blazorWebView = (BlazorWebView)mainPage.Content;
var rootComponent = blazorWebView.RootComponents.Single();
var projectDirectory = settings["ProjectDirectory"]
    ?? typeof(HostPage).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(x => x.Key == "MobileUIProjectDirectory").Value;
var hostPageFile = Path.GetFullPath(Path.Combine(projectDirectory, blazorWebView.HostPage));
HostPage.Configure(File.ReadAllText(hostPageFile), rootComponent.Selector, rootComponent.ComponentType);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<CircuitHandler, HostPlatform.MainThreadCircuitHandler>();
// MudBlazor's services belong to each web view's scope, which here is the browser's circuit.
builder.Services.AddMudServices();
HostServices.AddFromMauiApp(builder.Services, mauiServices, rootComponent.ComponentType.Assembly);

var app = builder.Build();

// The host page's folder is served at the root, as the web view serves it; before routing, so the
// host page's catch-all route does not take its files.
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetDirectoryName(hostPageFile)) });
app.UseRouting();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<HostPage>().AddInteractiveServerRenderMode();
// A link in the app's scheme, such as the sign-in answer formsapp://idp?code=..., which a browser
// can't follow: GET /intent?link=... hands it to the device as Android's "am start -a VIEW -d link".
app.MapGet("/intent", (string link) => ActivityInput.ViewLink(link) ? Results.Accepted() : Results.NotFound());
// The web view's barcode detector reads the camera frames the page posts (HostBarcodeDetector.cs).
app.MapPost("/barcode", (HttpRequest request) => HostBarcodeDetector.Detect(request.Body));
// A file the app shared or opened through Android's chooser, which the browser was given (HostChooser.cs).
app.MapGet("/shared/{number:int}/{name}", (int number) => HostChooser.Serve(number));

// Closing the window is the platform's last call to the app: App stops its ServiceManager there.
app.Lifetime.ApplicationStopping.Register(() => ((IWindow)window).Destroying());

app.Run();
