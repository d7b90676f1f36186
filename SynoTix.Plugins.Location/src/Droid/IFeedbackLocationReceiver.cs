using Android.Gms.Location;

namespace SynoTix.Plugins.Location.Droid
{
    /// <summary>
    /// Receives the fused provider's results from FeedbackLocationListener.
    /// </summary>
    public interface IFeedbackLocationReceiver
    {
        void OnLocationChanged(LocationResult locationResult);
    }
}
