using System.IO;
using Xamarin.Forms;
namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// New and reply social post main viewmodel interface.
    /// </summary>
    public interface INewSocialPostMainViewModel
    {
        /// <summary>
        /// Parent page for this viewmodel.
        /// </summary>
        Page Page { get; }

        /// <summary>
        /// Uploads image from stream.
        /// </summary>
        /// <param name="s"></param>
        void UploadImageFromStream(Stream s);

        /// <summary>
        /// Post parameter that holds post information.
        /// </summary>
        PostParameter Parameter { get; set; }
    }
}
