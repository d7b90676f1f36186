using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using SynoTix.Core.Services;

namespace SynoTix.Phone
{
    /// <summary>
    /// The camera: takes the picture file that the user put in it (the "photo PATH" line).
    /// </summary>
    public class ConsoleTakePictureService : ITakePictureService
    {
        public string PicturePath { get; set; }

        public void TakePicture()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            if (PicturePath != null && File.Exists(PicturePath))
                messenger.Publish(new TakePictureMessage(this) { Base64Image = Convert.ToBase64String(File.ReadAllBytes(PicturePath)) });
            else
                messenger.Publish(new TakePictureMessage(this) { IsSuccessful = false });
        }
    }
}
