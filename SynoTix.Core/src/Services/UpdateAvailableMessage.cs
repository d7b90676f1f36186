/*
 * Carries an app update notice through the MvvmCross messenger, with a link and update notes.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace SynoTix.Core.Services 
{
    public class UpdateAvailableMessage : AbstractServiceMessage
    {
        public UpdateAvailableMessage(object sender)
            : base(sender)
        {
        }

        public string Link { get; set; }

        public string UpdateNotes { get; set; }
    }
}
