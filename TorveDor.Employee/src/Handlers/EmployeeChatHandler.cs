/*
 * Lets a chat attach an employee by supplying a translated title, an attachment type and an icon.
 * When selection is requested, it opens a popup backed by a view model resolved from the
 * container. The popup's result is passed on through this handler's own EntityHandled event, so
 * subscribers only need to listen here and never to the popup.
 */
using System;
using System.IO;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Interfaces;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using TorveDor.Employee.ViewModels;
using TorveDor.Employee.Constants;

namespace TorveDor.Employee.Handlers
{
	public class EmployeeChatHandler : IChatEntityHandler
	{
		public event EventHandler<EntityResult> EntityHandled;

		public string EntityTitle => Translator.Translate("9551", "Employee");

		public ChatAttachmentType Type => ChatAttachmentType.EmployeeAttachmentType;

		public Stream Icon => SvgIconLoader.GetStream(GetType(), EmployeeIcons.Employee);

		/// <summary>
		/// Opens the employee selection popup
		/// </summary>
		public void SelectEntity(INavigationService navigationService)
		{
            ChatAddEmployeeViewModel viewModel = IoC.Container.Resolve<IChatAddEmployeeViewModel>() as ChatAddEmployeeViewModel;
            viewModel.EntityHandled += SelectEntityHandled;
			navigationService.ShowPopUp<IChatAddEmployeeViewModel>(viewModel, null, true);
		}

        private void SelectEntityHandled(object sender, EntityResult e)
		{
			// Re-raises the event with this handler as sender and passes the popup's result on
			// unchanged.
			EntityHandled?.Invoke(this, e);
		}
	}
}
