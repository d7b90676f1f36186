/*
 * Contract for starting a picture capture; it returns nothing to the caller.
 */
namespace SynoTix.Core.Services
{
    public interface ITakePictureService
    {
        void TakePicture();
    }
}
