/*
 * Carries a collection of FeedbackServiceDefinition entries under services.
 */
using System.Collections.Generic;

namespace SynoTix.Core.Services
{
    public class GetFeedbackServiceResponse
    {
        public IEnumerable<FeedbackServiceDefinition> services { get; set; }
    }
}
