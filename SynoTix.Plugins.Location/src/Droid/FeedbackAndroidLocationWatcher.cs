/*
 * Adapts Android fused-location updates to the MvvmCross location watcher. Starting creates a
 * FeedbackLocationListener, which requests updates at once and calls back into OnLocationChanged.
 * There each Android location is converted to an MvxGeoLocation and passed to the base class's
 * SendLocation. Stopping removes the listener's updates and drops it, which is what lets a later
 * start succeed. CurrentLocation reads the listener's cached fix rather than querying the
 * provider.
 */
using System;
using Android.Content;
using Android.Gms.Location;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Plugins.Location;

namespace SynoTix.Plugins.Location.Droid
{
    public sealed class FeedbackAndroidLocationWatcher : MvxLocationWatcher, IFeedbackLocationReceiver
    {
        private Context _context;
        private FeedbackLocationListener _locationListener;

        public FeedbackAndroidLocationWatcher()
        {
        }

        /// <summary>
        /// Resolved from the MvvmCross Android globals on first use and then cached; the
        /// application context is used, not an activity's.
        /// </summary>
        private Context Context
        {
            get
            {
                if (_context == null)
                    _context = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;
                return _context;
            }
        }

        protected override void PlatformSpecificStart(MvxLocationOptions options)
        {
            // A second start is refused while a listener exists; PlatformSpecificStop clears the
            // field, so stop followed by start works.
            if (_locationListener != null)
                throw (new MvxException("You cannot start the MvxLocation service more than once"));

            _locationListener = new FeedbackLocationListener(Context, this);
        }

        protected override void PlatformSpecificStop()
        {
            if (_locationListener != null)
            {
                _locationListener.EnsureStopped();
                _locationListener = null;
            }
        }

        private static MvxGeoLocation CreateLocation(Android.Locations.Location androidLocation)
        {
            if (androidLocation == null)
                return null;

            var location = new MvxGeoLocation
            {
                Timestamp = androidLocation.Time.FromMillisecondsUnixTimeToUtc(),
            };

            var coordinates = location.Coordinates;

            // Optional readings are copied only when Android flags them as present and otherwise
            // keep their defaults; latitude and longitude are always copied.
            if (androidLocation.HasAltitude)
                coordinates.Altitude = androidLocation.Altitude;
            if (androidLocation.HasBearing)
                coordinates.Heading = androidLocation.Bearing;
            coordinates.Latitude = androidLocation.Latitude;
            coordinates.Longitude = androidLocation.Longitude;
            if (androidLocation.HasSpeed)
                coordinates.Speed = androidLocation.Speed;
            if (androidLocation.HasAccuracy)
                coordinates.Accuracy = androidLocation.Accuracy;

            return location;
        }

        public override MvxGeoLocation CurrentLocation
        {
            get
            {
                // Throws before a start or after a stop; otherwise returns null until the listener
                // has received its first fix.
                if (_locationListener == null || !_locationListener.IsConnected)
                {
                    throw (new MvxException("Location Manager not started"));
                }

                var androidLocation = _locationListener.GetLastLocation();

                if (androidLocation == null)
                    return null;

                return CreateLocation(androidLocation);
            }
        }

        public void OnLocationChanged(LocationResult locationResult)
        {
            if (locationResult == null || locationResult.LastLocation == null)
            {
                MvxTrace.Trace("Android: Null location seen");
                return;
            }

            MvxGeoLocation location;
            try
            {
                location = CreateLocation(locationResult.LastLocation);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown so that thread aborts are not swallowed by the general handler below.
                throw;
            }
            catch (Exception e)
            {
                // A failed conversion is traced and the update is dropped, so nothing is sent for
                // it.
                MvxTrace.Trace("Android: Exception seen in converting location " + e.ToLongString());
                return;
            }

            SendLocation(location);
        }
    }
}
