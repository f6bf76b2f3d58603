/*
 * Android location manager that gets the current position through MAUI Geolocation. Failures are
 * reported as a Location whose Error holds a message instead of being thrown. GetCurrentLocation
 * works on the UI thread: it first ensures permission, then may return the last known fix, and
 * otherwise makes a fresh high-accuracy request. _isCheckingLocation and _cancelTokenSource are
 * shared with CancelRequest, so that request can be aborted while it runs.
 */
using Client.Core.ServiceAccessLayer;
using Microsoft.Maui.Devices.Sensors;
using Client.Core.Helpers;
using Client.Core.BusinessLayer;
using MauiGeoLocation = Microsoft.Maui.Devices.Sensors.Location;
using Microsoft.Maui.ApplicationModel;

namespace Mobile.UI.Common.Managers
{
    public class UILocationManager : LocationManager
    {
        /// <summary>
        /// Returns tcs.Task at once; the task completes inside the UI-thread callback. Each path
        /// through that callback sets the result once and then returns. With forceNew false, a
        /// cached fix is preferred, and that fix may be stale.
        /// </summary>
        public override Task<Client.Core.ServiceAccessLayer.Location> GetCurrentLocation(bool forceNew = false)
        {
            var tcs = new TaskCompletionSource<Client.Core.ServiceAccessLayer.Location>();
            // Check if Location Services Enabled - will request to enable if necessary.
            Client.Core.Helpers.Threads.InvokeToUIThread(async () =>
            {
                try
                {
                    // Only Denied and Restricted stop here. Other non-granted statuses continue to
                    // the geolocation calls, and a PermissionException raised there maps to the
                    // same error.
                    var statusLocationPermission = await CheckAndRequestLocationPermission();
                    if (statusLocationPermission == PermissionStatus.Denied ||
                        statusLocationPermission == PermissionStatus.Restricted)
                    {
                        tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                        {
                            Error = JargonManager.GPS_ERRORLOCATIONSERVICEDISABLED
                        });
                        return;
                    }

                    //Use LastKnownLocation 
                    if (!forceNew)
                    {
                        var location = await Geolocation.Default.GetLastKnownLocationAsync();
                        if (location != null)
                        {
                            tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                            {
                                Latitude = location.Latitude,
                                Longitude = location.Longitude,
                                Accuracy = location.Accuracy == null ? null : (int?)location.Accuracy,
                                Altitude = location.Altitude
                            });
                            return;
                        }
                    }

                    // The flag is set before the new token source is created, so CancelRequest
                    // acts only while a fresh request is pending. The finally block clears it on
                    // every exit.
                    _isCheckingLocation = true;
                    // High accuracy with the 4000 ms timeout from the timeout field.
                    var request = new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromMilliseconds(timeout));

                    _cancelTokenSource = new CancellationTokenSource();

                    MauiGeoLocation? gfLocation = null;

                    gfLocation = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);

                    // A null result means no fix arrived, which is reported as a finding-location
                    // error.
                    if (gfLocation != null)
                    {
                        tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                        {
                            Latitude = gfLocation.Latitude,
                            Longitude = gfLocation.Longitude,
                            Accuracy = gfLocation.Accuracy == null ? null : (int?)gfLocation.Accuracy,
                            Altitude = gfLocation.Altitude,
                        });
                        return;
                    }

                    //Location not found
                    tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                    {
                        Error = JargonManager.GPS_ERRORFINDINGLOCATION
                    });
                    return;

                }
                catch (FeatureNotSupportedException)
                {
                    // Handle not supported on device exception
                    tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                    {
                        Error = JargonManager.GPS_ERRORFINDINGLOCATION
                    });
                    return;
                }
                catch (FeatureNotEnabledException)
                {
                    // Handle not enabled on device exception
                    tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                    {
                        Error = JargonManager.GPS_ERRORLOCATIONSERVICEDISABLED
                    });
                    return;
                }
                catch (PermissionException)
                {
                    // Handle permission exception
                    tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                    {
                        Error = JargonManager.GPS_ERRORLOCATIONSERVICEDISABLED
                    });
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    // Handle permission exception
                    tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                    {
                        Error = JargonManager.GPS_ERRORLOCATIONSERVICEDISABLED
                    });
                    return;
                }
                catch (Exception ex)
                {
                    // Only this general catch logs the exception. The specific catches above map
                    // unsupported features to the finding error and disabled, permission or access
                    // failures to the service-disabled error.
                    Logger.LogException(ex);
                    // Unable to get location
                    tcs.SetResult(new Client.Core.ServiceAccessLayer.Location
                    {
                        Error = JargonManager.GPS_ERRORFINDINGLOCATION
                    });
                    return;
                }
                finally
                {
                    _isCheckingLocation = false;
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Cancels only while a fresh request is running and not already cancelled. The source is
        /// not reset, because each fresh request creates a new one.
        /// </summary>
        protected void CancelRequest()
        {
            if (_isCheckingLocation && _cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested)
                _cancelTokenSource.Cancel();
        }

        /// <summary>
        /// Returns immediately when permission is already granted. On iOS a prior denial is
        /// returned without prompting. In every other case the user is prompted. The caller runs
        /// this inside the UI-thread callback.
        /// </summary>
        protected async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }

            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }

        /// <summary>
        /// Timeout in milliseconds for fresh location requests.
        /// </summary>
        private int timeout = 4000;
        private CancellationTokenSource? _cancelTokenSource;
        private bool _isCheckingLocation;
    }


}
