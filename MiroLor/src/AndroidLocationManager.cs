/*
 * Gets the device location from the fused location provider and converts it to the app's Location
 * type. Without permission, a call yields null. A normal call returns the last known location. A
 * forced call starts a single high-accuracy update on the UI thread, and OnLocationResult
 * completes the shared TaskCompletionSource when the callback fires.
 */
using System;
using Android.Gms.Location;
using Client.Core.ServiceAccessLayer;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Android.OS;
using Client.Core.Helpers;
using GFLocation = Client.Core.ServiceAccessLayer.Location;
using MiroLor.Common;
using Location = Android.Locations.Location;

namespace MiroLor
{
  public class AndroidLocationManager : LocationManager, IDisposable
  {
    FusedLocationProviderCallback locationCallback;
    FusedLocationProviderClient client;
    TaskCompletionSource<GFLocation> tcs;

    public AndroidLocationManager(Android.Content.Context context)
    {
      client = LocationServices.GetFusedLocationProviderClient(context);
    }

    /// <summary>
    /// The handler is removed before it is added, so OnLocationResult is never attached twice. The
    /// null looper delivers the callback on the calling thread's looper, which is the UI thread
    /// here. A failure completes any pending source with null.
    /// </summary>
    async Task CheckForLocationRequestAsync()
    {
      try
      {
        if (locationCallback == null)
        {
          locationCallback = new FusedLocationProviderCallback();
        }

        locationCallback.LocationUpdated -= OnLocationResult;
        locationCallback.LocationUpdated += OnLocationResult;

        var locationRequest = LocationRequest.Create()
          .SetNumUpdates(1)
          .SetPriority(LocationRequest.PriorityHighAccuracy)
          .SetInterval(0);

        await client.RequestLocationUpdatesAsync(locationRequest, locationCallback, (Looper)null);
      }
      catch (Exception e)
      {
        Logger.LogException(e);
        tcs?.TrySetResult(null);
      }
    }

    /// <summary>
    /// Detaches the handler and stops updates, without awaiting the stop, before completing the
    /// source. This lets the next forced call start fresh.
    /// </summary>
    void OnLocationResult(object sender, Location location)
    {
      locationCallback.LocationUpdated -= OnLocationResult;
      client.RemoveLocationUpdatesAsync(locationCallback);
      tcs.SetResult(ConvertAndroidLocation(location));
    }

		public async override Task<GFLocation> GetCurrentLocation(bool forceNew = false)
		{
      try
      {
			  if (AndroidPermissions.HasPermissions(GFApp.CurrentActivity, AndroidPermissions.Location_Group, 8))
        {
          if (!forceNew)
          {
            // Returns the cached last location, or null when there is none, without starting a new
            // fix.
            var location = await client.GetLastLocationAsync();
            return location != null
              ? await Task.FromResult(ConvertAndroidLocation(location))
              : null;
          }
          else
          {
            // Forced requests made while one is pending share its completion source; the awaiting
            // callers wait until the callback completes it, and a failed request completes it with null.
            if (tcs == null || tcs.Task.IsCompleted)
            {
              tcs = new TaskCompletionSource<GFLocation>();
              Threads.InvokeToUIThread(async () =>
              {
                await CheckForLocationRequestAsync();
              });
            }
            return await tcs.Task;
          }          
        }
      }
      catch (Exception e)
      {
        Logger.LogException(e);
      }

      // Reached when permission is missing or an exception was logged.
      return null;
		}

    /// <summary>
    /// The cast truncates accuracy to whole metres, so 12.8 becomes 12.
    /// </summary>
    GFLocation ConvertAndroidLocation(Location location)
    {
      if (location == null)
      {
        return null;
      }

      return new GFLocation
      {
        Altitude = location.Altitude,
        Latitude = location.Latitude,
        Longitude = location.Longitude,
        Accuracy = (int)location.Accuracy
      };
    }
    
    /// <summary>
    /// Acts only once a forced request has created the callback.
    /// </summary>
    public void Dispose()
    {
      if (locationCallback != null)
      {
        locationCallback.LocationUpdated -= OnLocationResult;
        client.RemoveLocationUpdatesAsync(locationCallback);
        locationCallback = null; 
        client = null;
      }
    }
  }

  /// <summary>
  /// Forwards each result's last location through a plain delegate field, or null when the result
  /// is null.
  /// </summary>
  class FusedLocationProviderCallback : LocationCallback
  {
    public EventHandler<Location> LocationUpdated;

    public override void OnLocationResult(LocationResult result)
    {
      base.OnLocationResult(result);
      LocationUpdated?.Invoke(this, result?.LastLocation);
    }
  }

}
