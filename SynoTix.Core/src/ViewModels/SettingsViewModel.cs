/*
 * View model for the settings screen. It inherits the settings properties from BaseViewModel and
 * adds a command that opens the platform's privacy policy page in a web browser.
 */
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using SynoTix.Core.Services;

namespace SynoTix.Core.ViewModels
{
	public class SettingsViewModel : BaseViewModel
	{
		private readonly IMvxWebBrowserTask _browserTask;

		/// <summary>
		/// Passes false, so this screen does not subscribe to SettingsChangedMessage; its settings
		/// come only from the store at construction and from its own edits.
		/// </summary>
		public SettingsViewModel(IMvxWebBrowserTask browserTask, IMvxMessenger messenger, IFeedbackDataService feedbackService, IPersistentDataStoreService persistentDataStoreService) : base(messenger, feedbackService, persistentDataStoreService, listenToSettingsChanges: false)
		{


			_browserTask = browserTask;

		}

		private ICommand _privacyPolicyCommand;
		public ICommand PrivacyPolicyCommand { get { return _privacyPolicyCommand = _privacyPolicyCommand ?? new MvxCommand(DoPrivacyPolicyCommand);  } }

		private void DoPrivacyPolicyCommand()
		{
			_browserTask.ShowWebPage(_platformSettingsService.PrivacyPolicyUri);
		}

	}
}
