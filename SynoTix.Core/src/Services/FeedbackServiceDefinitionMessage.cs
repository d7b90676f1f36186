/*
 * Carries the service definitions FeedbackDataService fetched; Services is set only when the
 * request returned a response.
 */
using System.Collections.Generic;

namespace SynoTix.Core.Services
{
    public class FeedbackServiceDefinitionMessage : AbstractServiceMessage
    {
        public FeedbackServiceDefinitionMessage(object sender)
            : base(sender)
        {
        }

        public IEnumerable<FeedbackServiceDefinition> Services { get; set; }
    }
}
