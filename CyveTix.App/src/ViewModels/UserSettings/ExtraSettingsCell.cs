/*
 * Presents one settings extension as a tappable row: the constructor copies its caption and
 * subcaption and wires TappedCommand, and a tap opens the extension's details page through the
 * navigation service in the way its navigation type selects.
 */
using System.Windows.Input;
using DryIoc;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.UserSettings
{
    public class ExtraSettingsCell
    {
        #region Private

        INavigationService _navigationService;
        ISettingsExtension _extension;

        #endregion

        #region Public

        public ExtraSettingsCell(ISettingsExtension settingsExtension, INavigationService navigationService)
        {
            Caption = settingsExtension.Caption;
            SubCaption = settingsExtension.SubCaption;
            // The command parameter reaches HandleTappedCommand but is never read.
            TappedCommand = new Command(HandleTappedCommand);

            _navigationService = navigationService;
            _extension = settingsExtension;

        }

        /// <summary>
        /// Drawer and Popopover both resolve DetailsPage from IoC.Container and open it only when
        /// the result is a BasePopupViewModel; otherwise the tap does nothing. Any other navigation
        /// type navigates to DetailsPage directly without resolving a view model.
        /// </summary>
        void HandleTappedCommand(object obj)
        {
            if (_extension.NavigationType == NavigationType.Drawer)
            {
                if (Resolver.Resolve(IoC.Container, _extension.DetailsPage) is BasePopupViewModel viewModel)
                {
                    _navigationService.ShowDrawer(_extension.DetailsPage, viewModel);
                }
            }
            else if (_extension.NavigationType == NavigationType.Popopover)
            {
                if (Resolver.Resolve(IoC.Container, _extension.DetailsPage) is BasePopupViewModel popupViewModel)
                {
                    _navigationService.ShowPopUp(_extension.DetailsPage, popupViewModel);
                }
            }
            else
            {

                _navigationService.NavigateTo(_extension.DetailsPage);
            }
        }

        #endregion

        #region Properties

        public ICommand TappedCommand { get; set; }
        public string Caption { get; set; }
        public string SubCaption { get; set; }

        #endregion
    }
}
