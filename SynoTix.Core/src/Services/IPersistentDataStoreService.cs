/*
 * Saves and loads a Feedback record and the AppSettings, with one getter for each store method.
 */
using SynoTix.Core.Model;

namespace SynoTix.Core.Services
{
    public interface IPersistentDataStoreService
    {
        void StoreFeedback(Feedback feedback);

        Feedback GetFeedback();

        void StoreSettings(AppSettings settings);

        AppSettings GetSettings();
    }
}
