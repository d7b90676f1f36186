/*
 * Drives the screen where the user picks a feedback service for their current position. Init
 * either resumes saved feedback or creates new feedback and starts a refresh. The location service
 * is started, each LocationMessage updates the coordinates and triggers a lookup through
 * IFeedbackDataService, and the FeedbackServiceDefinitionMessage answer becomes the Services list.
 * IsRefreshingServices and IsQueryingFeedbackServices gate this flow, and a count of location
 * updates decides whether an answer is kept or the lookup is repeated. Picking a service stores
 * the feedback and navigates onward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;

using SynoTix.Core.Helpers;
using SynoTix.Core.Model;
using SynoTix.Core.Services;

using Cirrious.MvvmCross.Plugins.WebBrowser;

namespace SynoTix.Core.ViewModels
{
    public class ChooseServiceViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so the value is shared by every instance in the process: setting
        /// CheckForUpdateEnabled to false on one instance stops the update check in later
        /// instances' Init.
        /// </summary>
        private static bool _checkForUpdateEnabled = true;

        private readonly ILocationService _locationService;
        private readonly IMvxWebBrowserTask _browserTask;
        /// <summary>
        /// MvxMessenger holds subscriptions weakly by default, so these tokens keep both handlers
        /// alive for as long as the view model lives.
        /// </summary>
        private readonly MvxSubscriptionToken _locationToken;
        private readonly MvxSubscriptionToken _feedbackServiceToken;

        private IEnumerable<FeedbackServiceItem> _services;
        private bool _isRefreshingServices;
        private bool _isQueryingFeedbackServices;
        /// <summary>
        /// Counts successful location updates since the last answer it reset on; a nonzero value
        /// makes OnFeedbackServiceDefinition discard the answer and query again.
        /// </summary>
        private int _locationUpdatedCounter;
        private bool _locationUpdatedCounterDisabled;
        private string _resolveStatusMessage;
        private string _errorMessage;

        private MvxCommand _refreshServicesCommand;
        private ICommand _privacyPolicyCommand;
        private ICommand _settingsCommand;

        public ChooseServiceViewModel(IMvxMessenger messenger, IFeedbackDataService feedbackService,
            ILocationService locationService, IMvxWebBrowserTask browserTask, IPersistentDataStoreService persistentDataStoreService)
            : base(messenger, feedbackService, persistentDataStoreService, listenToSettingsChanges: true)
        {
            _locationService = locationService;
            _browserTask = browserTask;

            _locationToken = _messenger.Subscribe<LocationMessage>(OnLocationFound);
            _feedbackServiceToken = _messenger.SubscribeOnMainThread<FeedbackServiceDefinitionMessage>(OnFeedbackServiceDefinition);
        }

        #region View Model Lifecycle

        /// <summary>
        /// The persisted feedback is consulted only when no prevId is given. A sent record supplies
        /// prevId for the new feedback. An unsent record is restored, and the user goes straight to
        /// SendFeedbackViewModel.
        /// </summary>
        public void Init(string prevId)
        {
            if (prevId == null)
            {
                // Check for saved state
                var feedback = _persistentDataStoreService.GetFeedback();
                if (feedback != null)
                {
                    _feedbackService.InsertOrUpdate(feedback);

                    if (feedback.IsSent)
                    {
                        prevId = feedback.Id;
                    }
                    else
                    {
                        // temporary restore state from persistent store
                        _feedback = feedback;
                        // MvvmCross binds the anonymous object's properties to the target Init
                        // parameters by name, so feedbackId here and id for ChooseTypeViewModel
                        // must match those parameters.
                        ShowViewModel<SendFeedbackViewModel>(new
                        {
                            feedbackId = feedback.Id
                        });
                        return;
                    }
                }
            }

            // Only create new feedback if we are not restoring persisted feedback
            if (_feedback == null)
            {
                // Location access is checked before the refresh so that a refused permission
                // resets state first; DoRefreshServicesCommand also returns early when location
                // use is not allowed.
                _feedback = _feedbackService.CreateNewFeedback(prevId);

                // Make sure we can use the location services
                EnsureLocationServiceAccess();

                // Validate business rules
                Validate();

                // Get services
                DoRefreshServicesCommand();

                // Check for update
                CheckForUpdate();
            }
        }

        #endregion

        #region Properties

        public string LocationDisplayText
        {
            get
            {
                // Null until both coordinates are known, for example before the first successful
                // LocationMessage or after EnsureLocationServiceAccess clears them.
                if (Lat == null || Lon == null) return null;

                return string.Format(LocalizedString.LatLongFmt, LatLonHelper.ToDegreeString(Lat.Value, Lon.Value), Accuracy);
            }
        }

        public double? Lat
        {
            get { return _feedback.Lat; }
            set
            {
                _feedback.Lat = value;

                RaisePropertyChanged(() => Lat);
                RaisePropertyChanged(() => LocationDisplayText);
            }
        }

        public double? Lon
        {
            get { return _feedback.Lon; }
            set
            {
                _feedback.Lon = value;

                RaisePropertyChanged(() => Lon);
                RaisePropertyChanged(() => LocationDisplayText);
            }
        }

        public double? Accuracy
        {
            get { return _feedback.Accuracy; }
            set
            {
                _feedback.Accuracy = value;

                RaisePropertyChanged(() => Accuracy);
                RaisePropertyChanged(() => LocationDisplayText);
            }
        }

        public long ServiceId
        {
            get { return _feedback.ServiceId; }
            set
            {
                _feedback.ServiceId = value;

                RaisePropertyChanged(() => ServiceId);
            }
        }

        public string ServiceName
        {
            get { return _feedback.ServiceName; }
            set
            {
                _feedback.ServiceName = value;

                RaisePropertyChanged(() => ServiceName);
            }
        }

        public bool IsRefreshingServices
        {
            get { return _isRefreshingServices; }
            set
            {
                _isRefreshingServices = value;
                // The command is created lazily by the RefreshServicesCommand getter and may not
                // exist yet; when it exists, its CanExecute (not refreshing) must be re-evaluated.
                if (_refreshServicesCommand != null)
                    _refreshServicesCommand.RaiseCanExecuteChanged();

                RaisePropertyChanged(() => IsRefreshingServices);
            }
        }

        public bool IsQueryingFeedbackServices
        {
            get { return _isQueryingFeedbackServices; }
            set
            {
                _isQueryingFeedbackServices = value;
                RaisePropertyChanged(() => IsQueryingFeedbackServices);
            }
        }

        public bool HasServices
        {
            get { return Services != null && Services.Any(); }
        }

        public bool CheckForUpdateEnabled
        {
            get { return _checkForUpdateEnabled; }
            set { _checkForUpdateEnabled = value; }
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

        public string ResolveStatusMessage
        {
            get { return _resolveStatusMessage; }
            set
            {
                _resolveStatusMessage = value;
                RaisePropertyChanged(() => ResolveStatusMessage);
            }
        }

        public IEnumerable<FeedbackServiceItem> Services
        {
            get { return _services; }
            set
            {
                _services = value;
                RaisePropertyChanged(() => Services);
                RaisePropertyChanged(() => HasServices);
            }
        }

        #endregion

        #region Commands

        public ICommand RefreshServicesCommand
        {
            get
            {
                // The button is disabled while a refresh runs; the IsRefreshingServices setter
                // raises CanExecuteChanged to re-enable it.
                _refreshServicesCommand = _refreshServicesCommand ?? new MvxCommand(DoRefreshServicesCommand, () => !IsRefreshingServices);
                return _refreshServicesCommand;
            }
        }

        public ICommand PrivacyPolicyCommand
        {
            get
            {
                _privacyPolicyCommand = _privacyPolicyCommand ?? new MvxCommand(DoPrivacyPolicyCommand);
                return _privacyPolicyCommand;
            }
        }

        public ICommand SettingsCommand
        {
            get
            {
                _settingsCommand = _settingsCommand ?? new MvxCommand(DoSettingsCommand);
                return _settingsCommand;
            }
        }

        private void DoPrivacyPolicyCommand()
        {
            OpenLink(_platformSettingsService.PrivacyPolicyUri);
        }

        public void OpenLink(string url)
        {
            _browserTask.ShowWebPage(url);
        }

        private void DoSettingsCommand()
        {
            ShowViewModel<SettingsViewModel>();
        }

        /// <summary>
        /// Starts a refresh cycle whose result arrives later through OnLocationFound and
        /// OnFeedbackServiceDefinition. Clearing Services makes HasServices false during the
        /// lookup. Clearing the disabled flag lets new updates count again, but the counter itself
        /// is not reset here.
        /// </summary>
        private void DoRefreshServicesCommand()
        {
            if (IsRefreshingServices || !AllowLocationServices) return;

            ResolveStatusMessage = LocalizedString["ResolvingServicesPart1"];

            Services = null;

            _locationService.Start();
            _locationUpdatedCounterDisabled = false; // start accepting location updates
            IsRefreshingServices = true;
        }

        private void CheckForUpdate()
        {
            if (_platformSettingsService.CheckForUpdateEnabled && CheckForUpdateEnabled)
            {
                _feedbackService.CheckForUpdate(_platformSettingsService.AppPlatform, _platformSettingsService.DeviceModel,
                    _platformSettingsService.AppVersion, _platformSettingsService.AppBuild);
            }
        }

        #endregion

        #region Command Callbacks

        private void DoContinueCommand()
        {
        }

        /// <summary>
        /// Invoked from a FeedbackServiceItem's command. Stores the chosen service and stops
        /// tracking so later positions no longer change the feedback. It continues only if Validate
        /// passes, so ServiceId 0 or a refresh that is still running keeps the user here. When
        /// feedback types exist, they go to the data service for ChooseTypeViewModel; otherwise the
        /// type step is skipped.
        /// </summary>
        protected void OnGiveFeedbackCommand(FeedbackServiceDefinition serviceDefinition)
        {
            if (serviceDefinition == null) return;

            // Selected feedback service
            ServiceId = serviceDefinition.id;
            ServiceName = serviceDefinition.name;
            
            _locationService.Stop(); // stop updating location
            
            Validate();
            if (!Valid) return;

            // Persisted before navigating, because the next view models receive only the feedback
            // id.
            _feedbackService.InsertOrUpdate(_feedback);

            if (serviceDefinition.feedbacktypes != null && serviceDefinition.feedbacktypes.Any())
            {
                // Prepare types for next view model
                _feedbackService.SetTypes(serviceDefinition.feedbacktypes);

                ShowViewModel<ChooseTypeViewModel>(new
                {
                    id = _feedback.Id
                });
            }
            else
            {
                ShowViewModel<SendFeedbackViewModel>(new
                {
                    feedbackId = _feedback.Id
                });
            }
        }

        #endregion

        #region Service Callbacks

        /// <summary>
        /// A failed fix ends a running refresh with an error, and failures outside a refresh are
        /// ignored. A successful fix always updates the coordinates and starts a lookup if a
        /// refresh runs and none is in flight.
        /// </summary>
        private void OnLocationFound(LocationMessage locationMessage)
        {
            if (!locationMessage.IsSuccessful)
            {
                if (IsRefreshingServices)
                {
                    ErrorMessage = LocalizedString["ErrorNoServicesLocationOrNetworkError"];

                    _locationService.Stop();
                    IsRefreshingServices = false;
                }

                return;
            }

            Accuracy = locationMessage.Accuracy;
            Lat = locationMessage.Lat;
            Lon = locationMessage.Lon;

            // Try to query for feedback services
            if (IsRefreshingServices && QueryForFeedbackServices(false))
            {
                ResolveStatusMessage = LocalizedString["ResolvingServicesPart2"];
            }

            // Get some newer locations too for better accuracy
            // (We may not always get more accurate location updates, so don't rely on accuracy,
            // this is best effort)
            if (!_locationUpdatedCounterDisabled)
            {
                _locationUpdatedCounter++;
                _locationUpdatedCounterDisabled = _locationUpdatedCounter >= 4;
            }
        }

        /// <summary>
        /// Returns true only when a request was sent. Missing coordinates always refuse; without
        /// force, a lookup already in flight also refuses, and force lets the answer handler
        /// replace the lookup it just answered.
        /// </summary>
        private bool QueryForFeedbackServices(bool force)
        {
            if (Lat == null || Lon == null ||
                (!force && IsQueryingFeedbackServices))
            {
                return false;
            }

            IsQueryingFeedbackServices = true;
            _feedbackService.GetFeedbackServiceDefinition(Lat.Value, Lon.Value, Accuracy);

            return true;
        }

        /// <summary>
        /// Runs on the main thread. Answers that arrive when no lookup is flagged, for example
        /// after a failure has reset the flags, are dropped.
        /// </summary>
        private void OnFeedbackServiceDefinition(FeedbackServiceDefinitionMessage message)
        {
            if (!IsQueryingFeedbackServices) return;

            if (message == null || !message.IsSuccessful)
            {
                ErrorMessage = LocalizedString["ErrorNoServicesLocationOrNetworkError"];
                IsQueryingFeedbackServices = IsRefreshingServices = false;

                return;
            }

            // Example: fix 1 starts a lookup and only then raises the counter to 1, so the first
            // answer is never kept. Fix 2 arrives in flight, making the counter 2. The answer sees
            // 2, re-queries with fix 2's coordinates and resets to 0. If no fix comes before the
            // next answer, that answer becomes Services. Once four fixes accumulate, counting
            // stops, so at most one more re-query follows.
            if (_locationUpdatedCounter > 0)
            {
                // Best effort: we got a new location since we started this request,
                // try to query for feedback services again
                QueryForFeedbackServices(force: true);
                _locationUpdatedCounter = 0;
            }
            else
            {
                IsQueryingFeedbackServices = IsRefreshingServices = false;
                ErrorMessage = LocalizedString["ErrorNoServices"];

                Services = message.Services != null ? 
                    message.Services.Select(s => new FeedbackServiceItem() { Name = s.name, Description = s.description, Base64Logo = s.logo,
                        GiveFeedbackCommand = new MvxCommand(() => OnGiveFeedbackCommand(s)) }) : null;
            }
        }

        #endregion

        #region Business Rules

        /// <summary>
        /// ServiceId above 0 is taken as a selected service; a running refresh or refused location
        /// use also makes the feedback invalid.
        /// </summary>
        protected override void Validate()
        {
            Valid = !IsRefreshingServices &&
                ServiceId > 0 && // service selected
                AllowLocationServices;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Base handling runs first; if the user has just turned off location use, tracking then
        /// stops and location state is cleared.
        /// </summary>
        protected override void OnSettingsChanged(SettingsChangedMessage message)
        {
            base.OnSettingsChanged(message);
            EnsureLocationServiceAccess();
        }

        /// <summary>
        /// Called from Init and after every settings change. When location use is refused, clearing
        /// the coordinates and services also makes LocationDisplayText null and HasServices false.
        /// When it is allowed, nothing restarts, so the user must refresh again.
        /// </summary>
        private void EnsureLocationServiceAccess()
        {
            // If the user can't use the location services, we can't do our job properly
            if (!AllowLocationServices)
            {
                _locationService.Stop();

                // Reset state
                IsRefreshingServices = false;
                Services = null;
                Lat = null;
                Lon = null;
                Accuracy = null;

                // Ask the user for permission first
                ErrorMessage = LocalizedString["ErrorAllowTheUseOfYourLocation"];
            }
        }
        #endregion
    }
}
