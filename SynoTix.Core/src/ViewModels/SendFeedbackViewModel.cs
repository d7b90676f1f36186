/*
 * Init loads the draft by its id, copies a known type's name into Category and validates. Each
 * editable property writes into _feedback, raises its change and validates again. Validation sets
 * ErrorMessage and Valid and refreshes whether SendCommand can run. SendCommand stores and sends
 * the draft with IsSending set. A FeedbackSentMessage then either shows an error or marks the
 * draft sent, stores it and opens the thank-you screen. TakePictureCommand asks the camera
 * service, whose TakePictureMessage sets the image.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using SynoTix.Core.Services;

namespace SynoTix.Core.ViewModels
{
    /// <summary>
    /// The send screen: the user writes a comment, contact details and an optional photo for the
    /// draft, and sends it.
    /// </summary>
    public class SendFeedbackViewModel : BaseViewModel
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        /// <summary>
        /// Needs an optional "+", a digit, then at least five digits, spaces, parentheses or
        /// hyphens. "+31 20 1234" passes; "12345" fails, with only four characters after its first
        /// digit.
        /// </summary>
        private static readonly Regex PhoneNumberRegex = new Regex(@"^\+?[0-9][0-9 ()-]{5,}$");

        private readonly ITakePictureService _takePictureService;
        /// <summary>
        /// Both tokens are kept for the view model's life, since MvvmCross's messenger ends a
        /// subscription whose token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _pictureToken;
        private readonly MvxSubscriptionToken _feedbackSentToken;

        private string _errorMessage;
        private bool _isSending;

        private MvxCommand _sendCommand;
        private ICommand _takePictureCommand;

        public SendFeedbackViewModel(IMvxMessenger messenger, IFeedbackDataService feedbackService,
            IPersistentDataStoreService persistentDataStoreService, ITakePictureService takePictureService)
            : base(messenger, feedbackService, persistentDataStoreService)
        {
            _takePictureService = takePictureService;

            _pictureToken = _messenger.SubscribeOnMainThread<TakePictureMessage>(OnPictureTaken);
            _feedbackSentToken = _messenger.SubscribeOnMainThread<FeedbackSentMessage>(OnFeedbackSent);
        }

        #region View Model Lifecycle

        public void Init(string feedbackId, string type)
        {
            // Must run before any property is read, since they all read and write through _feedback.
            _feedback = _feedbackService.Select(feedbackId);

            // A null type keeps the draft's category, and so does a type that GetType can't find.
            if (type != null)
            {
                var feedbackType = _feedbackService.GetType(type);
                if (feedbackType != null)
                {
                    _feedback.Category = feedbackType.name;
                }
            }

            // Validating at once gives an empty draft the CommentIsMandatory message, and
            // SendCommand can't run yet.
            Validate();
        }

        #endregion

        #region Properties

        public string ServiceName
        {
            get { return _feedback.ServiceName; }
        }

        public string Description
        {
            get { return _feedback.Description; }
            set
            {
                _feedback.Description = value;
                RaisePropertyChanged(() => Description);
                Validate();
            }
        }

        public string FirstName
        {
            get { return _feedback.FirstName; }
            set
            {
                _feedback.FirstName = value;
                RaisePropertyChanged(() => FirstName);
                Validate();
            }
        }

        public string LastName
        {
            get { return _feedback.LastName; }
            set
            {
                _feedback.LastName = value;
                RaisePropertyChanged(() => LastName);
                Validate();
            }
        }

        public string Email
        {
            get { return _feedback.Email; }
            set
            {
                _feedback.Email = value;
                RaisePropertyChanged(() => Email);
                Validate();
            }
        }

        public string PhoneNumber
        {
            get { return _feedback.PhoneNumber; }
            set
            {
                _feedback.PhoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
                Validate();
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public bool IsSending
        {
            get { return _isSending; }
            set
            {
                _isSending = value;
                // The command exists only once SendCommand has been read. Its CanExecute depends
                // on IsSending, so views must hear of each change.
                if (_sendCommand != null)
                    _sendCommand.RaiseCanExecuteChanged();

                RaisePropertyChanged(() => IsSending);
            }
        }

        #endregion

        #region Commands

        public ICommand SendCommand
        {
            get
            {
                // The command is made on first read. CanExecute checks Valid and IsSending each
                // time, so both Validate and IsSending raise its change.
                _sendCommand = _sendCommand ?? new MvxCommand(DoSendCommand, () => Valid && !IsSending);
                return _sendCommand;
            }
        }

        public ICommand TakePictureCommand
        {
            get
            {
                _takePictureCommand = _takePictureCommand ?? new MvxCommand(_takePictureService.TakePicture);
                return _takePictureCommand;
            }
        }

        private void DoSendCommand()
        {
            // Set before sending, so the send button is off and OnFeedbackSent accepts a reply
            // even if it arrives before SendFeedback returns.
            IsSending = true;

            // Stored first, so the draft is kept even when sending fails.
            _feedbackService.InsertOrUpdate(_feedback);
            _feedbackService.SendFeedback(_feedback);
        }

        #endregion

        #region Service Callbacks

        private void OnPictureTaken(TakePictureMessage message)
        {
            // A failed picture leaves any earlier image in place.
            if (message.IsSuccessful)
            {
                Base64Image = message.Base64Image;
            }
        }

        private void OnFeedbackSent(FeedbackSentMessage message)
        {
            // Every send screen hears the message; only the one that is sending takes it.
            if (!IsSending) return;

            IsSending = false;

            if (!message.IsSuccessful)
            {
                // This message stays until the next edit, whose Validate replaces it.
                ErrorMessage = LocalizedString["ErrorFeedbackSendingFailed"];
                return;
            }

            // The draft is marked sent and stored before the thank-you screen opens, and that
            // screen gets the draft's id.
            _feedback.IsSent = true;
            _feedbackService.InsertOrUpdate(_feedback);
            StoreFeedbackState();

            ShowViewModel<ThankYouViewModel>(new
            {
                id = _feedback.Id
            });
        }

        #endregion

        #region Business Rules

        protected override void Validate()
        {
            // The first rule that fails gives the message; an empty email or phone number is allowed.
            string error = null;
            if (string.IsNullOrWhiteSpace(Description))
                error = "CommentIsMandatory";
            else if (!string.IsNullOrWhiteSpace(Email) && !EmailRegex.IsMatch(Email.Trim()))
                error = "InvalidEmailAddress";
            else if (!string.IsNullOrWhiteSpace(PhoneNumber) && !PhoneNumberRegex.IsMatch(PhoneNumber.Trim()))
                error = "InvalidPhoneNumber";

            // The key picks a localized text, such as InvalidEmailAddress. With no error the
            // message is cleared, which also clears a send failure shown earlier.
            ErrorMessage = error != null ? LocalizedString[error] : null;
            Valid = error == null;

            if (_sendCommand != null)
                _sendCommand.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
