using Android.App;
using Android.Content.PM;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.Maui;
using Mobile.UI.Common;

namespace Mobile.UI;

[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "formsapp")]
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
	/// <summary>
	/// MinValue makes sure the first interaction is always registered.
	/// </summary>
	private DateTime lastActivityRegistrationTime = DateTime.MinValue;

    public MainActivity ()
    {
        // The static reference is set in the constructor, so it points to the most recent
        // instance; SingleInstance launch mode keeps that to one.
        MainApplication.CurrentActivity = this;
    }

    public override void OnUserInteraction()
    {
        base.OnUserInteraction();

        // Activity is reported at most once per second so that a stream of touches does not flood
        // the inactivity manager.
        if ((DateTime.Now - lastActivityRegistrationTime).TotalSeconds >= 1)
        {
            lastActivityRegistrationTime = DateTime.Now;

            if (Services.TryGet(out InactivityManager inactivityManager))
            {
                inactivityManager.RegisterUserActivity(false);
            }
        }
    }

    protected override void OnPostResume()
    {
        base.OnPostResume();
        
        // Android WebView bug: Workaround for keyboard behavior not being applied after initial page load
        _ = Task.Run(async () =>
        {
            await Task.Delay(500); // Give WebView time to initialize
            
            Threads.InvokeToUIThread(() =>
            {
                KeyboardService.Instance?.ApplyKeyboardBehavior();
            });
        });
    }
    
    /// <summary>
    /// The sign-in answer and other links in the app's scheme reach the running activity here.
    /// </summary>
    protected override void OnNewIntent(Android.Content.Intent intent)
    {
        base.OnNewIntent(intent);
        var url = intent?.Data?.ToString();
        if (url != null)
        {
            Threads.InvokeToWorkerThread(() => Services.Get<AppLaunchUrlProcessor>().ProcessIncomingUrl(url));
        }
    }

    public override void OnBackPressed()
    {
        var navigationManager = Services.Get<NavigationManager>();

        // The order is modal first, then in-app history, then the system default, so a back press
        // closes an open modal before it changes the page.
        if (ModalService.OnBackPressed != null)
        {
            // If a modal is present, allow it to handle its own back press logic
            ModalService.OnBackPressed.Invoke();
            return;
        }

        if (navigationManager.CanGoBack)
        {
            navigationManager.GoToPreviousScreen(true);
            return;
        }

        base.OnBackPressed(); // Standard back action if not at the first page
    }

}
