// Stand-in for MvvmCross 3's Location plug-in (not served here): the watcher interface, the MvxLocationWatcher
// base that platform watchers fill in, and the location, options and error types.
using System;

namespace Cirrious.MvvmCross.Plugins.Location
{
    public enum MvxLocationAccuracy
    {
        Fine,
        Coarse
    }

    public enum MvxLocationErrorCode
    {
        PositionUnavailable,
        Timeout
    }

    public class MvxLocationOptions
    {
        public MvxLocationAccuracy Accuracy { get; set; }
        public TimeSpan TimeBetweenUpdates { get; set; }
        public int MovementThresholdInM { get; set; }
    }

    public class MvxLocationError
    {
        public MvxLocationError(MvxLocationErrorCode code)
        {
            Code = code;
        }

        public MvxLocationErrorCode Code { get; }
    }

    /// <summary>Altitude, heading, speed and accuracy are null while the fix doesn't have them.</summary>
    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Heading { get; set; }
        public double? Speed { get; set; }
        public double? Accuracy { get; set; }
    }

    public class MvxGeoLocation
    {
        public MvxCoordinates Coordinates { get; } = new MvxCoordinates();
        public DateTimeOffset Timestamp { get; set; }
    }

    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
        bool Started { get; }
        MvxGeoLocation CurrentLocation { get; }
        MvxGeoLocation LastSeenLocation { get; }
    }

    public abstract class MvxLocationWatcher : IMvxLocationWatcher
    {
        private Action<MvxGeoLocation> _locationCallback;

        /// <summary>Platform watchers here report no errors of their own, so the error callback is not kept.</summary>
        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            lock (this)
            {
                PlatformSpecificStart(options);
                _locationCallback = success;
                Started = true;
            }
        }

        public void Stop()
        {
            lock (this)
            {
                PlatformSpecificStop();
                _locationCallback = null;
                Started = false;
            }
        }

        public bool Started { get; private set; }

        public abstract MvxGeoLocation CurrentLocation { get; }

        public MvxGeoLocation LastSeenLocation { get; private set; }

        protected abstract void PlatformSpecificStart(MvxLocationOptions options);

        protected abstract void PlatformSpecificStop();

        protected void SendLocation(MvxGeoLocation location)
        {
            LastSeenLocation = location;
            _locationCallback?.Invoke(location);
        }
    }
}
