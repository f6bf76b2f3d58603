/*
 * Receives platform location updates and keeps the most accurate fix seen since the last
 * ClearLastLocation. When that fix is better than 15 metres, it stops the shared timer and
 * completes the caller's TaskCompletionSource, ending the search early. Otherwise the timer's
 * owner reads BestLocation when time runs out.
 */
using System;
using Android.Locations;
using Android.OS;
using Android.Util;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using System.Timers;
using System.Threading.Tasks;

namespace MiroLor
{
    public class LocationListener : Java.Lang.Object, ILocationListener
    {
        public Android.Locations.Location BestLocation
        {
            get; private set;
        }

        /// <summary>
        /// UTC time this listener stored BestLocation, which the owner uses to judge recency.
        /// </summary>
        public DateTime? BestLocation_Timestamp
        {
            get; private set;
        }

        public TaskCompletionSource<Client.Core.ServiceAccessLayer.Location> LocationCompletionSource
        {
            get; internal set;
        }

        private Timer timer;

        public LocationListener(System.Timers.Timer timer)
        {
            this.timer = timer;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            if (location != null)
            {
                if(BestLocation == null)
                {
                    BestLocation = location;
                    BestLocation_Timestamp = DateTime.UtcNow;
                }
                else if(location.Accuracy < BestLocation.Accuracy)
                {
                    BestLocation = location;
                    BestLocation_Timestamp = DateTime.UtcNow;
                }

                try
                {
                    // Checked on every update, so an already stored accurate fix meets this test
                    // again on the next update.
                    if (BestLocation.Accuracy < 15f)
                    {
                        timer.Stop();

                        // Once the source is complete, a later SetResult throws, as does a null
                        // LocationCompletionSource; the empty catch absorbs both.
                        LocationCompletionSource.SetResult(new Client.Core.ServiceAccessLayer.Location()
                        {
                            Latitude = BestLocation.Latitude,
                            Longitude = BestLocation.Longitude,
                            Accuracy = (int)BestLocation.Accuracy,
                            Altitude = BestLocation.Altitude
                        });
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Called before each new search so an older fix cannot satisfy it.
        /// </summary>
        public void ClearLastLocation()
        {
            BestLocation_Timestamp = null;
            BestLocation = null;
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }
    }
}
