/*
 * Error codes for SynoTix service calls and the asynchronous API contract: posting feedback,
 * looking up feedback services for a position with optional accuracy, and fetching the current app
 * version for a platform and device.
 */
namespace SynoTix.Core.Services
{
    using System.Threading.Tasks;

    public enum ErrorReasonCode
    {
        UnknownError = 0,
        InternalError = 1,
        SslRequired = 2,
        AuthorizationFailed = 3,
        InvalidInputData = 4,
        MaximumRequestLengthExceeded = 5
    }

    public interface ISynoTixService
    {
        Task<PostFeedbackResponse> PostFeedbackAsync(ApiFeedback feedback);

        Task<GetFeedbackServiceResponse> GetFeedbackServiceAsync(double lat, double lon, double? accuracy);

        Task<VersionResponse> GetCurrentAppVersionAsync(string platform, string deviceModel);
    }
}
