/*
 * Lets the user pick a feedback type for an existing draft. Init loads the draft by id and turns
 * each type from the feedback service into a bindable item whose command carries that type.
 * Choosing a type validates, then opens SendFeedbackViewModel with the draft id and the chosen
 * type id.
 */
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using System.Collections.Generic;
using SynoTix.Core.Services;
using System.Linq;
using SynoTix.Core.Model;

namespace SynoTix.Core.ViewModels
{
	public class ChooseTypeViewModel : BaseViewModel
	{

		public ChooseTypeViewModel(IMvxMessenger messenger, IFeedbackDataService feedbackService, IPersistentDataStoreService persistentDataStoreService) : base(messenger, feedbackService, persistentDataStoreService)
		{


		}
        public void Init(string id)
        {
        
            _feedback = _feedbackService.Select(id);
			// Types without an order get int.MaxValue, so they sort after every ordered type;
			// orders 2, null, 1 display as 1, 2, then the unordered one.
			Types = _feedbackService.GetTypes().Select(t => new FeedbackTypeItem {
                Name = t.name,
                Description = t.description,
                ImageName = t.image,
                Order = t.order ?? int.MaxValue,
                ChooseTypeCommand = new MvxCommand(() => OnChooseTypeCommand(t))
			});



        }
		private IEnumerable<FeedbackTypeItem> _types;
		public IEnumerable<FeedbackTypeItem> Types { 
			get {
				// Sorted on each read, so the bound list is ordered whatever order the service
				// returned.
				return _types.OrderBy(x => x.Order);
			} 
			set {
				_types = value;
				RaisePropertyChanged(() => Types);		
			}
		}

		public long ServiceId {
			get {
				return _feedback.ServiceId;
			}
			set {
				_feedback.ServiceId = value;
				RaisePropertyChanged(() => ServiceId);
			}
		}

		public string ServiceName {
			get {
				return _feedback.ServiceName;
			}
			set {
				_feedback.ServiceName = value;
				RaisePropertyChanged(() => ServiceName);
			}
		}

		private string _errorMessage;

		public string ErrorMessage { 
			get {
				return _errorMessage;
			}
			set {
				_errorMessage = value;
				RaisePropertyChanged(() => ErrorMessage);
			}
		}

        private void DoContinueCommand()
        {
        }

        protected void OnChooseTypeCommand(FeedbackType type)
        {
        	// A missing type leaves the screen as it is, without validating or navigating.
        	if (type == null) {
    			return;
    		}
        	Validate();
            ShowViewModel<SendFeedbackViewModel>(new { feedbackId = _feedback.Id,type= type.id});
        }
	}
}
