/*
 * Read-only platform values: service and OAuth endpoints and credentials, the privacy policy link,
 * app and device identification, whether update checks are allowed, and a factory for the initial
 * AppSettings.
 */
namespace SynoTix.Core.Services
{
    public interface IPlatformSettingsService
    {
        string SynoTixUri { get; }
        string OAuthEndpoint { get; }
        string OAuthClientId { get; }
        string OAuthClientSecret { get; }

        string PrivacyPolicyUri { get; }

        string AppPlatform { get; }
        string AppVersion { get; }
        string AppBuild { get; }

        string DeviceModel { get; }

        bool CheckForUpdateEnabled { get; }

        AppSettings CreateInitialAppSettings();
    }
}
