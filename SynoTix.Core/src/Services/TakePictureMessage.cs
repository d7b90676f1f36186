/*
 * Carries a captured picture to subscribers as a Base64-encoded string.
 */
namespace SynoTix.Core.Services
{
    public class TakePictureMessage : AbstractServiceMessage
    {
        public TakePictureMessage(object sender)
            : base(sender)
        {
        }

        public string Base64Image { get; set; }
    }
}
