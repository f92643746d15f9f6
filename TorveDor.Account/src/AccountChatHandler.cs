/*
 * Lets a chat attach an account: SelectEntity opens the account browser as a popup, and a tapped
 * account becomes an EntityHandled result with the Account attachment type and the account's Id as
 * text.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.ViewModels;
using System;
using System.IO;

namespace TorveDor.Account
{
    public class AccountChatHandler : IChatEntityHandler
    {
        public event EventHandler<EntityResult> EntityHandled;

        public string EntityTitle => Translator.Translate("8", "Account");

        public ChatAttachmentType Type => ChatAttachmentType.Account;

        public Stream Icon => SvgIconLoader.GetStream(GetType(), Constants.AccountIcons.Account);

        public void SelectEntity(INavigationService navigationService)
        {
            var vm = IoC.Container.Resolve<IAccountBrowserViewModel>() as AccountBrowserViewModel;
            // The handler is attached before the popup is shown, so the first tap already reaches
            // EntityHandled.
            vm.ResultTapped += SelectAccountView_ResultTapped;
            navigationService.ShowPopUp<IAccountBrowserViewModel>(vm, null, true);
        }

        private void SelectAccountView_ResultTapped(object sender, AccountListItem e)
        {
            // The null-conditional invoke drops the result when nothing listens.
            EntityHandled?.Invoke(this, new EntityResult()
            {
                Type = ChatAttachmentType.Account,
                Identifier = e.Id.ToString()
            });
        }
    }
}
