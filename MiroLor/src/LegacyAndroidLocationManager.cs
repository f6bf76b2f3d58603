/*
 * Gets a one-shot device location from the platform location service for the shared
 * LocationManager base. GetCurrentLocation reuses the listener's best fix if it is at most three
 * minutes old. Otherwise it clears that fix, registers the GPS and network providers on the UI
 * thread, and awaits a TaskCompletionSource. Either the listener completes it on an accurate
 * enough fix, or a 4-second timer completes it with the best fix so far or null. Afterwards
 * updates are removed and the timer handler is detached. The listener holds the same timer so it
 * can stop it on an early result.
 */
using Client.Core.ServiceAccessLayer;
using Client.Core.Helpers;
using MiroLor.Common;
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using System.Timers;

namespace MiroLor
{
    public class LegacyAndroidLocationManager : LocationManager
    {
        /// <summary>
        /// Milliseconds, as the Timer constructor expects, so a search gives up after 4 s.
        /// </summary>
        const int timeout = 4000;
        LocationListener locationListener;
        Android.Locations.LocationManager locationManager;
        bool hasGPS;
        bool hasNetwork;
        private System.Timers.Timer timer;

        private TaskCompletionSource<Client.Core.ServiceAccessLayer.Location> tcs;
        public Client.Core.ServiceAccessLayer.Location CurrentLocation {get; private set;}
        public LegacyAndroidLocationManager(Context context)
        {
            // AutoReset false makes the timer fire once per Start.
            timer = new System.Timers.Timer(timeout) { AutoReset = false };
            locationListener = new LocationListener(timer);
            locationManager = context.GetSystemService("location") as Android.Locations.LocationManager;
            // Provider support is checked once here; StartLocationUpdates only requests providers
            // the hardware reports.
            hasGPS = context.PackageManager.HasSystemFeature("android.hardware.location.gps");
            hasNetwork = context.PackageManager.HasSystemFeature("android.hardware.location.network");
        }

        /// <summary>
        /// Runs on a timer thread once the timeout passes; it stops updates and completes with the
        /// best fix found so far, or null if none came in.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StopLocationUpdates();

            if (locationListener.BestLocation != null)
                tcs.SetResult(ConvertAndroidLocation(locationListener.BestLocation));
            else
                tcs.SetResult(null);
        }

        public async override Task<Client.Core.ServiceAccessLayer.Location> GetCurrentLocation(bool forceNew = false)
        {
            try
            {
                // Without location permission no search starts, and control falls through to the
                // tcs check below.
                if (AndroidPermissions.HasPermissions(GFApp.CurrentActivity, AndroidPermissions.Location_Group, 8, false))
                {
                    // Example: a fix stored 2 minutes ago is returned at once, while one 4 minutes
                    // old starts a new search; forceNew always searches.
                    if (!forceNew && LastLocationIsRecent())
                        return await Task.FromResult(ConvertAndroidLocation(locationListener.BestLocation));

                    //reset the lisener to make sure we don't use the last stored location
                    locationListener.ClearLastLocation();

                    // A fresh source for each search; the listener gets the same instance so
                    // either it or the timer can complete it.
                    tcs = new TaskCompletionSource<Client.Core.ServiceAccessLayer.Location>();
                    locationListener.LocationCompletionSource = tcs;

                    Threads.InvokeToUIThread(() =>
                    {
                        StartLocationUpdates();
                    });

                    // Attached for each search and detached after the await below, so the handler
                    // is only present while a search runs.
                    timer.Elapsed += Timer_Elapsed;
                    timer.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                StopLocationUpdates();
                // Completing with null keeps the await below from hanging after a failure.
                tcs?.TrySetResult(null);
            }

            if (tcs == null)
                return null;

            // Completed by the listener (accuracy under 15 m) or by the timer; the result may be
            // null.
            Client.Core.ServiceAccessLayer.Location result = await tcs.Task;

            // Removed on the UI thread so this runs after the posted start.
            Threads.InvokeToUIThread(() =>
            {
                StopLocationUpdates();
            });

            timer.Elapsed -= Timer_Elapsed;

            return result;
        }

        private Client.Core.ServiceAccessLayer.Location ConvertAndroidLocation(Android.Locations.Location location)
        {
            if (location != null)
            {
                return new Client.Core.ServiceAccessLayer.Location
                {
                    Altitude = location.Altitude,
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    Accuracy = (int)location.Accuracy
                };
            }
            return null;
        }

        private bool LastLocationIsRecent()
        {
            if (locationListener.BestLocation != null && locationListener.BestLocation_Timestamp != null)
            {
                // The timestamp is when the listener stored the fix, not the time the fix was
                // measured.
                return (DateTime.UtcNow - locationListener.BestLocation_Timestamp.Value).TotalMinutes <= 3;
            }

            return false;
        }

        void StopLocationUpdates()
        {
            locationManager.RemoveUpdates(locationListener);
        }

        void StartLocationUpdates()
        {
            if (hasGPS)
            {
                // Updates at least 1000 ms and 1 m apart; both providers feed the same listener.
                locationManager.RequestLocationUpdates(Android.Locations.LocationManager.GpsProvider, 1000, 1, locationListener);
            }
            if (hasNetwork)
            {
                locationManager.RequestLocationUpdates(Android.Locations.LocationManager.NetworkProvider, 1000, 1, locationListener);
            }
        }
    }
}
