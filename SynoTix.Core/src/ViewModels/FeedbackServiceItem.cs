/*
 * Bindable row for one feedback service: its display text, a Base64-encoded logo and the command
 * that starts feedback for it.
 */
using System.Windows.Input;

namespace SynoTix.Core.ViewModels
{
    public class FeedbackServiceItem
    {
        public string Name {
            get;
            set;
        }

        public string Description {
            get; set;
        }

        public string Base64Logo {
        	get;
        	set;
        }

        public ICommand GiveFeedbackCommand {
            get; set;
        }
    }
}
