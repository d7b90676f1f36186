/*
 * Starts and stops location tracking; these calls do not return positions.
 */
namespace SynoTix.Core.Services
{
    public interface ILocationService
    {
        void Start();

        void Stop();
    }
}
