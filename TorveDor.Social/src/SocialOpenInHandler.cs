/*
 * Offers "Share an update" as an open-in target, always available, that takes incoming attachments
 * into the new-post popup as a camera-type post.
 */
using System.Collections.Generic;
using System.IO;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Social.Constants;
using TorveDor.Social.ViewModels;

namespace TorveDor.Social
{
    public class SocialOpenInHandler : IOpenInHandler
    {
        private readonly INavigationService _navigationService;

        public SocialOpenInHandler(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public string Identifier => "SocialPost";

        public string Title => Translator.Translate("42597", "Share an update");

        public Stream Icon => SvgIconLoader.GetStream(GetType(), SocialIcons.Post);

        public bool IsAvailable => true;

        public void OpenAttachments(List<AttachmentData> attachments)
        {
            var viewmodel = IoC.Container.Resolve<INewSocialPostMainViewModel>();

            if (viewmodel != null)
            {
                // The whole attachment list becomes the popup's parameter, and the resolved view
                // model is cast to the popup base class that ShowPopUp expects.
                var param = new PostParameter() { Type = NewPostType.Camera, Data = attachments };
                _navigationService?.ShowPopUp<INewSocialPostMainViewModel>((BasePopupViewModel)viewmodel, param);
            }
        }
    }
}
