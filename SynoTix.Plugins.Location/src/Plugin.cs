/*
 * When MvvmCross loads the plugin, a factory for FeedbackAndroidLocationWatcher is registered as
 * the singleton IMvxLocationWatcher, so every resolve shares one watcher.
 */
using Android.Content;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.Location;
using SynoTix.Plugins.Location.Droid;

namespace SynoTix.Plugins.Location
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterSingleton<IMvxLocationWatcher>(() => new FeedbackAndroidLocationWatcher());
        }
    }
}
