/*
 * Carries one location result: coordinates and accuracy on success, or a location error code on
 * failure.
 */
using Cirrious.MvvmCross.Plugins.Location;

namespace SynoTix.Core.Services
{
    public class LocationMessage : AbstractServiceMessage<MvxLocationErrorCode>
    {
        public LocationMessage(object sender)
            : base(sender)
        {
        }

        public double Lat { get; set; }

        public double Lon { get; set; }

        public double? Accuracy { get; set; }
    }
}
