/*
 * Contract for feedback records and their types: creating, looking up and storing them, sending
 * them, requesting service definitions for a position, and checking for app updates; the void
 * methods return no result to the caller.
 */
using System.Collections.Generic;

using SynoTix.Core.Model;

namespace SynoTix.Core.Services
{
    public interface IFeedbackDataService
    {
        void SendFeedback(Feedback feedback);

        void GetFeedbackServiceDefinition(double lat, double lon, double? accuracy);

        Feedback CreateNewFeedback(string prevId);

        Feedback Select(string id);

        void InsertOrUpdate(Feedback feedback);

        void SetTypes(IEnumerable<FeedbackType> types);

        IEnumerable<FeedbackType> GetTypes();

        FeedbackType GetType(string id);

        void CheckForUpdate(string platform, string deviceModel, string currentVersion, string currentBuild);
    }
}
