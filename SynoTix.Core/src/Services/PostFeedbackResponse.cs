/*
 * Pairs a feedback-created result with an error result, both null until assigned.
 */
namespace SynoTix.Core.Services
{
    public class PostFeedbackResponse
    {
        public FeedbackCreatedResponse CreatedResponse { get; set; }
        public ErrorResponse ErrorResponse { get; set; }
    }
}
