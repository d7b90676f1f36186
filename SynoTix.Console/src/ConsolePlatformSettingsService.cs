using System.Runtime.InteropServices;
using SynoTix.Core.Services;

namespace SynoTix.Phone
{
    /// <summary>
    /// The console's platform settings: a client that the web service knows, this program's version and
    /// build, and the service address from SYNOTIX_SERVICE_URL.
    /// </summary>
    public class ConsolePlatformSettingsService : AbstractPlatformSettingsService
    {
        private static readonly Version ProgramVersion = typeof(ConsolePlatformSettingsService).Assembly.GetName().Version;

        public override string OAuthClientId => "synotix-console";
        public override string OAuthClientSecret => "console-secret";
        public override string AppPlatform => "console";
        public override string AppVersion => ProgramVersion.ToString(3);
        public override string AppBuild => ProgramVersion.Revision.ToString();
        public override string DeviceModel => RuntimeInformation.OSDescription;
        public override bool CheckForUpdateEnabled => true;

        protected override string ServiceBaseUrl =>
            Environment.GetEnvironmentVariable("SYNOTIX_SERVICE_URL") ?? base.ServiceBaseUrl;
    }
}
