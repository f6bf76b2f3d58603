using Android.App;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace Mobile.UI;

/// <summary>
/// The Android application: it builds the MAUI app and holds the activity in front, which the
/// platform code needs for dialogs, intents and the window.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    /// <summary>
    /// Set by MainActivity when it is created.
    /// </summary>
    public static Activity CurrentActivity { get; set; }

    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
