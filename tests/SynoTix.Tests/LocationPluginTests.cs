using System.Collections.Generic;
using Android.Content;
using Android.Gms.Location;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.Plugins.Location;
using Xunit;

namespace SynoTix.Tests
{
    public class LocationPluginTests
    {
        class Globals : IMvxAndroidGlobals
        {
            public Context ApplicationContext { get; } = new Context();
        }

        [Fact]
        public void PluginRegistersTheWatcherThatTurnsFixesIntoLocations()
        {
            MvxSimpleIoCContainer.Initialize();
            var globals = new Globals();
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(globals);
            new SynoTix.Plugins.Location.Plugin().Load();
            var watcher = Mvx.Resolve<IMvxLocationWatcher>();
            Assert.Same(watcher, Mvx.Resolve<IMvxLocationWatcher>());
            Assert.Throws<MvxException>(() => watcher.CurrentLocation);

            var seen = new List<MvxGeoLocation>();
            watcher.Start(new MvxLocationOptions(), seen.Add, e => { });
            Assert.Null(watcher.CurrentLocation);
            var client = LocationServices.GetFusedLocationProviderClient(globals.ApplicationContext);
            client.SetMockLocation(new Android.Locations.Location { Latitude = 52.37, Longitude = 4.89, Altitude = 3, Time = 1000 });

            var location = Assert.Single(seen);
            Assert.Equal(52.37, location.Coordinates.Latitude);
            Assert.Equal(3, location.Coordinates.Altitude);
            Assert.Null(location.Coordinates.Accuracy);
            Assert.Equal(52.37, watcher.CurrentLocation.Coordinates.Latitude);
            Assert.Throws<MvxException>(() => watcher.Start(new MvxLocationOptions(), seen.Add, e => { }));

            watcher.Stop();
            client.SetMockLocation(new Android.Locations.Location { Latitude = 1, Longitude = 1 });
            Assert.Single(seen);
        }
    }
}
