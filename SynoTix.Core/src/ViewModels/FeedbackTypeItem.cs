using System.Windows.Input;

namespace SynoTix.Core.ViewModels
{
    /// <summary>
    /// Plain data item for one feedback type in a list; holds the command the view binds to.
    /// </summary>
    public class FeedbackTypeItem
    {
        public string Name {
            get; set;
        }

        public string Description {
            get; set;
        }

        public string ImageName {
            get; set;
        }

        public int Order {
            get; set;
        }

        public ICommand ChooseTypeCommand {
            get; set;
        }
    }
}
