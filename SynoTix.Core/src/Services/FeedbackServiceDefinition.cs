/*
 * Plain data for a feedback service and the feedback types it offers. The properties hold no
 * logic, and each service lists its types in feedbacktypes.
 */
using System.Collections.Generic;

namespace SynoTix.Core.Services
{
    public class FeedbackServiceDefinition
    {
        public long id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string logo { get; set; }
        public IEnumerable<FeedbackType> feedbacktypes { get; set; }
    }

    public class FeedbackType
    {
        public long id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string image { get; set; }
        /// <summary>
        /// Null when the service gives no order.
        /// </summary>
        public int? order { get; set; }
    }
}
