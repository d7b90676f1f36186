/*
 * Shared base for the feedback screens' view models. At construction it wires up the messenger and
 * persistence services and loads app settings from the persistent store. Unless told otherwise, it
 * replaces those settings whenever a SettingsChangedMessage arrives. Feedback-backed properties
 * read and write the protected _feedback draft, which a derived class must assign (for example in
 * Init) before they are used. Setters raise change notifications for binding, and settings edits
 * are written back through StoreSettings.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using SynoTix.Core.Services;
using SynoTix.Core.Model;

namespace SynoTix.Core.ViewModels
{
    public abstract class BaseViewModel : MvxViewModel
    {
		protected readonly IMvxMessenger _messenger;
		public IMvxMessenger Messenger { get { return _messenger; } }

		private readonly LocalizedStrings _localizedString = new LocalizedStrings();
		public LocalizedStrings LocalizedString { get { return _localizedString; } }

		protected readonly IFeedbackDataService _feedbackService;
		protected readonly IPersistentDataStoreService _persistentDataStoreService;
		protected readonly IPlatformSettingsService _platformSettingsService;
		/// <summary>
		/// Kept so the subscription stays alive, because the MvvmCross messenger holds
		/// subscriptions weakly by default and drops them once the token is collected.
		/// </summary>
		private readonly MvxSubscriptionToken _settingsChangedToken;

		protected Feedback _feedback;
		public string Base64Image { 
			get {
				return _feedback.Base64Image;
			} 
			set {
				_feedback.Base64Image = value;
				RaisePropertyChanged(() => Base64Image);
				// Re-runs validation so that Valid follows the new image.
				Validate ();
			}
		}


		
		private AppSettings _settings;
		public bool AllowLocationServices
		{
			get { return Settings.AllowLocationServices == true; }
			set 
			{
				Settings.AllowLocationServices = value;
				RaisePropertyChanged(() => AllowLocationServices); 
				// Persisted immediately, so the toggle survives without a separate save step.
				StoreSettings();
			}
		}
		public AppSettings Settings { 
			get {
				// Falls back to the platform's initial settings when the store returned none or a
				// settings message carried null.
				if (_settings == null)
				{
					_settings = _platformSettingsService.CreateInitialAppSettings();
				}
				return _settings;
			}
			private set {
				_settings = value;
				RaisePropertyChanged(() => Settings);	
			}
		}

		private bool _valid;
		public bool Valid { 
			get {
				return _valid;
			}
			set {
				_valid = value;
				RaisePropertyChanged(() => Valid);	
			}
		}



		protected BaseViewModel(IMvxMessenger messenger, IFeedbackDataService feedbackService, IPersistentDataStoreService persistentDataStoreService, bool listenToSettingsChanges = true)
		{
			_messenger = messenger;
			_feedbackService = feedbackService;
			_persistentDataStoreService = persistentDataStoreService;
			_platformSettingsService = Mvx.GetSingleton<IPlatformSettingsService>();
			// Goes through the private setter, so a Settings change notification is raised during
			// construction as well.
			Settings = _persistentDataStoreService.GetSettings();

			if (listenToSettingsChanges)
			{
				_settingsChangedToken = _messenger.Subscribe<SettingsChangedMessage>(OnSettingsChanged);				
			}
		}
       
		public void StoreFeedbackState() {
			_persistentDataStoreService.StoreFeedback (_feedback);
		}




		/// <summary>
		/// The default accepts every state; derived view models override it to compute Valid from
		/// their own fields.
		/// </summary>
		protected virtual void Validate()
		{
			Valid = true;
		}

		protected virtual void OnSettingsChanged(SettingsChangedMessage message)
		{
			if (message != null)
			{
				Settings = message.NewSettings;
			}
		}

		public void StoreSettings()
		{
			_persistentDataStoreService.StoreSettings(Settings);
		}
			

		private MvxCommand _backCommand;

		public ICommand BackCommand { 
			get {
				// Created on first access and reused after that.
				_backCommand = _backCommand ?? new MvxCommand(() =>
                {
                    this.Close(this);
                });
				return _backCommand;
			}
		}

    }
}
