/*
 * Messenger payloads reporting a service call's outcome: they start out successful, and a failing
 * sender sets IsSuccessful false with an error code and message; the non-generic form uses int
 * codes.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace SynoTix.Core.Services
{
    public abstract class AbstractServiceMessage<TErrorCode> : MvxMessage
    {
        protected AbstractServiceMessage(object sender) : base(sender)
        {
            IsSuccessful = true;
        }

        public bool IsSuccessful { get; set; }
        public TErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }

    public abstract class AbstractServiceMessage : AbstractServiceMessage<int>
    {
        protected AbstractServiceMessage(object sender) : base(sender) {}
    }
}
