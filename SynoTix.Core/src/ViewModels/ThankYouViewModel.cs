/*
 * Final screen after feedback is sent. Init loads the draft by id so that its service name can be
 * shown, and BackToBeginningCommand restarts at the service choice, passing this draft's id as
 * prevId.
 */
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using SynoTix.Core.Services;

namespace SynoTix.Core.ViewModels
{
	public class ThankYouViewModel : BaseViewModel
	{

        /// <summary>
        /// Unlike the settings screen, this one keeps listening for settings changes.
        /// </summary>
        public ThankYouViewModel(
        	IMvxMessenger messenger,
            IFeedbackDataService feedbackService,
        	IPersistentDataStoreService persistentDataStoreService
        	) : base(messenger, feedbackService, persistentDataStoreService, listenToSettingsChanges: true)
		{
        }

        public void Init(string id)
        {
        
            _feedback = _feedbackService.Select(id);

        }

        public string ServiceName
        {
        	get { return _feedback.ServiceName; }
        }

		/// <summary>
		/// Created on first read and reused for later bindings.
		/// </summary>
		private MvxCommand _backToBeginningCommand;
		public ICommand BackToBeginningCommand { 
			get {
				_backToBeginningCommand = _backToBeginningCommand ?? new MvxCommand(DoBackToBeginningCommand);
				return _backToBeginningCommand;
			}
		}


        public void DoBackToBeginningCommand()
        {
        	// Returns to the service choice with this feedback as the previous one, whose contact
        	// details the new draft keeps.
        	ShowViewModel<ChooseServiceViewModel>(new { prevId = _feedback.Id});
        }



	}
}
