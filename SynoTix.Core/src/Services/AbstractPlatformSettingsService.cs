/*
 * Base for platform settings: subclasses supply OAuth credentials and app and device details,
 * while the service address, token endpoint and privacy policy link all derive here from one
 * overridable base URL. Update checks default to off, and fresh settings start with location
 * services allowed.
 */
using System.Globalization;

namespace SynoTix.Core.Services
{
    public abstract class AbstractPlatformSettingsService : IPlatformSettingsService
    {
        protected AbstractPlatformSettingsService() {}

        /// <summary>
        /// Every endpoint is built from this; a platform may supply its own.
        /// </summary>
        protected virtual string ServiceBaseUrl
        {
            get { return "https://demo.service.example"; }
        }

        /// <summary>
        /// The {0} takes the current UI culture's two-letter language code, so an English UI yields
        /// a path ending /en/privacypolicy?isapp=true.
        /// </summary>
        private const string PrivacyPolicyUrl = "http://demo.service.example/{0}/privacypolicy?isapp=true";

        public abstract string OAuthClientId { get; }
        public abstract string OAuthClientSecret { get; }

        public abstract string AppPlatform { get; }
        public abstract string AppVersion { get; }
        public abstract string AppBuild { get; }
        public abstract string DeviceModel { get; }

        public virtual bool CheckForUpdateEnabled
        {
            get { return false; }
        }

        public string SynoTixUri
        {
            get { return ServiceBaseUrl; }
        }

        public string OAuthEndpoint
        {
            // Overriding ServiceBaseUrl moves this endpoint along with SynoTixUri.
            get { return string.Format("{0}/oauth2/token", ServiceBaseUrl); }
        }

        public string PrivacyPolicyUri
        {
            get { return string.Format(PrivacyPolicyUrl, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName); }
        }
		            
        public virtual AppSettings CreateInitialAppSettings()
        {
            return new AppSettings {
				AllowLocationServices = true
			};
        }
    }
}
