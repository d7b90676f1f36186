/*
 * Wraps the fused location provider client. The constructor immediately requests high-accuracy
 * updates every 1000 ms, never faster than 500 ms, delivered on the main looper. Each result is
 * cached and forwarded to the owner until EnsureStopped removes this callback.
 */
using Android.Content;
using Android.Gms.Location;
using Android.Gms.Tasks;
using Android.Locations;
using Android.OS;
using Cirrious.CrossCore.Platform;
using Java.Lang;

namespace SynoTix.Plugins.Location.Droid
{
    class FeedbackLocationListener : LocationCallbackBase
    {
        private readonly FusedLocationProviderClient _locationClient;
        private Android.Locations.Location _lastLocation;
        private readonly IFeedbackLocationReceiver _owner;
 
        public FeedbackLocationListener(Context context, IFeedbackLocationReceiver owner) {
            _owner = owner;
            _locationClient = LocationServices.GetFusedLocationProviderClient(context);
            _lastLocation = null;

            var locationRequest = new LocationRequest();
            locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
            locationRequest.SetFastestInterval(500);   
            locationRequest.SetInterval(1000);

            _locationClient.RequestLocationUpdates(locationRequest, this, Looper.MainLooper);
        }

        public void EnsureStopped()
        {
            _locationClient?.RemoveLocationUpdates(this);
        }

        /// <summary>
        /// True once the client was obtained in the constructor; it does not show whether any fix
        /// has arrived.
        /// </summary>
        public bool IsConnected => (_locationClient != null);

        public Android.Locations.Location GetLastLocation()
        {
            return _lastLocation;
        }

        public override void OnLocationResult(LocationResult result)
        {
            // Cached before the owner is notified, so GetLastLocation already returns the new fix
            // during the owner's callback; it stays null until the first result.
            _lastLocation = result.LastLocation;
            _owner.OnLocationChanged(result);
            base.OnLocationResult(result);
        }
    }
}
