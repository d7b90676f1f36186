/*
 * Service-result message whose error codes are ErrorReasonCode values rather than ints.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace SynoTix.Core.Services
{
    public class FeedbackSentMessage : AbstractServiceMessage<ErrorReasonCode>
    {
        public FeedbackSentMessage(object sender) : base(sender)
        {
        }
    }
}
