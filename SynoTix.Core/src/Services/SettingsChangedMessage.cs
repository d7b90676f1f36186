/*
 * Announces new application settings, fixed at construction; only subclasses can replace them
 * afterwards.
 */
namespace SynoTix.Core.Services
{
    public class SettingsChangedMessage : AbstractServiceMessage
    {
        public SettingsChangedMessage(object sender, AppSettings newSettings) : 
            base(sender)
        {
            NewSettings = newSettings;
        }

        public AppSettings NewSettings { get; protected set; }
    }
}
