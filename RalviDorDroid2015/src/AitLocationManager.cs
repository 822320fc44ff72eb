using Android.Content;
using Android.Locations;
using Android.OS;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The device's location for authentication and reward checks: the last fix known, refreshed
    /// by a listener while the app asks for it.
    /// </summary>
    public class AitLocationManager : Java.Lang.Object, ILocationListener
    {
        public static readonly AitLocationManager Instance = new AitLocationManager();

        public Location LastLocation { get; private set; }

        public static int ScaleCoordinate(double coordinate)
        {
            return (int)(coordinate * LocationHelper.LocationFactor);
        }

        /// <summary>
        /// Starts the listener only while no fix is known yet.
        /// </summary>
        public void RequestLocationIfNeeded(Context context)
        {
            if (LastLocation == null)
            {
                StartListener(context);
            }
        }

        public void StartListener(Context context)
        {
            var manager = (LocationManager)context.GetSystemService(Context.LocationService);
            LastLocation = manager.GetLastKnownLocation(LocationManager.GpsProvider) ?? manager.GetLastKnownLocation(LocationManager.NetworkProvider) ?? LastLocation;
            foreach (var provider in new[] { LocationManager.GpsProvider, LocationManager.NetworkProvider })
            {
                if (manager.IsProviderEnabled(provider))
                {
                    manager.RequestSingleUpdate(provider, this, Looper.MainLooper);
                }
            }
        }

        /// <summary>
        /// True when a location provider is switched on in the device's settings.
        /// </summary>
        public bool ReadLocationSettings(Context context)
        {
            var manager = (LocationManager)context.GetSystemService(Context.LocationService);
            return manager.IsProviderEnabled(LocationManager.GpsProvider) || manager.IsProviderEnabled(LocationManager.NetworkProvider);
        }

        public void OnLocationChanged(Location location)
        {
            LastLocation = location;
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
