using Android.Content.PM;
using Android.Webkit;
using AndroidX.Activity;

namespace Mobile.UI.Platforms.Android;

/// <summary>
/// Chrome client of the Blazor web view that answers the page's camera, microphone and location
/// requests from the permissions the app holds; other requests go to the web view's own client.
/// </summary>
public class PermissionManagingBlazorWebChromeClient : WebChromeClient
{
    /// <summary>
    /// The Android permissions each web resource needs.
    /// </summary>
    private static readonly Dictionary<string, string[]> requiredPermissions = new()
    {
        [PermissionRequest.ResourceVideoCapture] = new[] { "android.permission.CAMERA" },
        [PermissionRequest.ResourceAudioCapture] = new[] { "android.permission.MODIFY_AUDIO_SETTINGS", "android.permission.RECORD_AUDIO" },
    };

    private const string LocationPermission = "android.permission.ACCESS_FINE_LOCATION";

    private readonly WebChromeClient blazorWebChromeClient;
    private readonly ComponentActivity activity;

    public PermissionManagingBlazorWebChromeClient(WebChromeClient blazorWebChromeClient, ComponentActivity activity)
    {
        this.blazorWebChromeClient = blazorWebChromeClient;
        this.activity = activity;
    }

    public override void OnPermissionRequest(PermissionRequest request)
    {
        var resources = request.GetResources();
        // Resources this client does not manage are left to the web view's own client.
        if (!resources.All(requiredPermissions.ContainsKey))
        {
            blazorWebChromeClient.OnPermissionRequest(request);
            return;
        }

        var granted = resources.Where(resource => requiredPermissions[resource].All(IsGranted)).ToArray();
        if (granted.Length > 0)
            request.Grant(granted);
        else
            request.Deny();
    }

    public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
    {
        // The answer is not kept, so the page is asked again on its next request.
        callback.Invoke(origin, IsGranted(LocationPermission), false);
    }

    private bool IsGranted(string permission) => activity.CheckSelfPermission(permission) == Permission.Granted;
}
