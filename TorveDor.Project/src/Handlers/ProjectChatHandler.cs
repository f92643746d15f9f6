/*
 * Lets chat attach a project. It supplies the title, attachment type and icon, opens the
 * add-project popup, and forwards the popup's EntityHandled result to its own listeners with
 * itself as sender.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using TorveDor.Project.Constants;
using TorveDor.Project.ViewModels;
using System.IO;
using System;

namespace TorveDor.Project.Handlers
{
    public class ProjectChatHandler: IChatEntityHandler
    {
        public string EntityTitle => Translator.Translate("8657","Project");

        public ChatAttachmentType Type => ChatAttachmentType.Project;

        public Stream Icon => SvgIconLoader.GetStream(GetType(), ProjectIcons.Project);

        public event EventHandler<EntityResult> EntityHandled;

        /// <summary>
        /// The resolved view model must be a ChatAddProjectViewModel; otherwise the as-cast gives
        /// null and subscribing throws. Every call adds a new subscription.
        /// </summary>
        public void SelectEntity(INavigationService navigationService)
        {
            ChatAddProjectViewModel viewModel = IoC.Container.Resolve<IChatAddProjectViewModel>() as ChatAddProjectViewModel;
            viewModel.EntityHandled += SelecProjectView_EntityHandled;
            navigationService.ShowPopUp<IChatAddProjectViewModel>(viewModel);
        }

        private void SelecProjectView_EntityHandled(object sender, EntityResult e)
        {
            EntityHandled?.Invoke(this, e);
        }
    }
}
