// Stand-in for Android.Locations of Mono.Android and for the Google Play Services bindings
// (Xamarin.GooglePlayServices.Base and .Location) that 003 calls. The stand-in device's position
// is whatever the host sets in LocationManager.DevicePosition (none by default); both the
// platform location manager and the fused provider report it to their listeners through the
// main looper, as the platform delivers fixes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public Location(Location l) : this(l.Provider)
        {
            Latitude = l.Latitude;
            Longitude = l.Longitude;
            Altitude = l.Altitude;
            Accuracy = l.Accuracy;
            Time = l.Time;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public float Accuracy { get; set; }

        public long Time { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public bool HasAccuracy => Accuracy > 0;
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private readonly List<ILocationListener> listeners = new List<ILocationListener>();

        /// <summary>Where the stand-in device is: set by the host; null while it has no fix.</summary>
        internal static Location DevicePosition { get; set; }

        /// <summary>A copy of the device's position for a provider, with the time it was read.</summary>
        internal static Location Fix(string provider)
        {
            var position = DevicePosition;
            return position == null ? null : new Location(position) { Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }

        public bool IsProviderEnabled(string provider) => DevicePosition != null;

        public Location GetLastKnownLocation(string provider) => Fix(provider);

        /// <summary>The listener hears the device's position through the main looper, if it has one.</summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            listeners.Add(listener);
            var fix = Fix(provider);
            if (fix != null)
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (listeners.Contains(listener))
                        listener.OnLocationChanged(fix);
                });
        }

        public void RemoveUpdates(ILocationListener listener) => listeners.RemoveAll(l => l == listener);
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    /// <summary>Play Services are present on the stand-in device (its fused provider is the one below).</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;

        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Android.Gms.Location
{
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;

        public static LocationRequest Create() => new LocationRequest();

        public int Priority { get; private set; } = PriorityBalancedPowerAccuracy;

        public long Interval { get; private set; }

        public int NumUpdates { get; private set; } = int.MaxValue;

        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }

        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }

        public LocationRequest SetNumUpdates(int numUpdates) { NumUpdates = numUpdates; return this; }
    }

    public class LocationResult : Java.Lang.Object
    {
        public LocationResult(IList<Android.Locations.Location> locations)
        {
            Locations = locations;
        }

        public IList<Android.Locations.Location> Locations { get; }

        public Android.Locations.Location LastLocation => Locations.Count == 0 ? null : Locations[Locations.Count - 1];
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    /// <summary>The fused provider: the device's position, delivered once per update asked for.</summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        private readonly HashSet<LocationCallback> callbacks = new HashSet<LocationCallback>();

        public Task<Android.Locations.Location> GetLastLocationAsync() => Task.FromResult(Android.Locations.LocationManager.Fix("fused"));

        /// <summary>The callback gets the device's position on the looper given (else the caller's, else the main one).</summary>
        public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper)
        {
            callbacks.Add(callback);
            var fix = Android.Locations.LocationManager.Fix("fused");
            if (fix != null)
                new Handler(looper ?? Looper.MyLooper() ?? Looper.MainLooper).Post(() =>
                {
                    if (callbacks.Contains(callback))
                        callback.OnLocationResult(new LocationResult(new[] { fix }));
                });
            return Task.CompletedTask;
        }

        public Task RemoveLocationUpdatesAsync(LocationCallback callback)
        {
            callbacks.Remove(callback);
            return Task.CompletedTask;
        }
    }
}
