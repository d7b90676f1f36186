// Plain stand-in for Xamarin.Android, Google Play Services' location API and MvvmCross 3's Android part (no
// Android here). The fused location client of a context is one object; it hands each fix that the start feeds
// it (as an emulator's "geo fix" does) to the callbacks registered on it, and none after they are removed.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Location;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        internal FusedLocationProviderClient FusedLocationClient { get; set; }
    }
}

namespace Android.OS
{
    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }
}

namespace Android.Locations
{
    /// <summary>Setting altitude, bearing, speed or accuracy marks the fix as having it.</summary>
    public class Location : Java.Lang.Object
    {
        private double _altitude;
        private float _bearing, _speed, _accuracy;

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; set; }

        public bool HasAltitude { get; private set; }
        public double Altitude { get => _altitude; set { _altitude = value; HasAltitude = true; } }
        public bool HasBearing { get; private set; }
        public float Bearing { get => _bearing; set { _bearing = value; HasBearing = true; } }
        public bool HasSpeed { get; private set; }
        public float Speed { get => _speed; set { _speed = value; HasSpeed = true; } }
        public bool HasAccuracy { get; private set; }
        public float Accuracy { get => _accuracy; set { _accuracy = value; HasAccuracy = true; } }
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>What the client's calls return; the stand-in's work is done when they return.</summary>
    public class Task : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context)
        {
            lock (context)
                return context.FusedLocationClient ?? (context.FusedLocationClient = new FusedLocationProviderClient());
        }
    }

    /// <summary>The stand-in hands on every fix it is fed, whatever rate or priority was asked.</summary>
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetInterval(long millis) => this;
        public LocationRequest SetFastestInterval(long millis) => this;
    }

    public class LocationResult : Java.Lang.Object
    {
        public LocationResult(Android.Locations.Location lastLocation)
        {
            LastLocation = lastLocation;
        }

        public Android.Locations.Location LastLocation { get; }
    }

    public abstract class LocationCallbackBase : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result)
        {
        }
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        private readonly List<LocationCallbackBase> _callbacks = new List<LocationCallbackBase>();

        public Android.Gms.Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallbackBase callback, Android.OS.Looper looper)
        {
            lock (_callbacks)
                _callbacks.Add(callback);
            return new Android.Gms.Tasks.Task();
        }

        public Android.Gms.Tasks.Task RemoveLocationUpdates(LocationCallbackBase callback)
        {
            lock (_callbacks)
                _callbacks.Remove(callback);
            return new Android.Gms.Tasks.Task();
        }

        /// <summary>Feeds a fix, as the emulator's "geo fix" does: each registered callback gets it.</summary>
        public void SetMockLocation(Android.Locations.Location location)
        {
            LocationCallbackBase[] callbacks;
            lock (_callbacks)
                callbacks = _callbacks.ToArray();
            foreach (var callback in callbacks)
                callback.OnLocationResult(new LocationResult(location));
        }
    }
}

namespace Cirrious.CrossCore.Droid
{
    public static class MvxJavaDateUtils
    {
        public static DateTime FromMillisecondsUnixTimeToUtc(this long milliseconds) =>
            DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
    }
}

namespace Cirrious.CrossCore.Droid.Platform
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }
}
