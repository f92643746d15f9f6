/*
 * Registers the core popups with the dependency registrator, pairing each view model interface
 * with its implementation and view: mail clients, maps clients, large image, image gallery, list
 * filter, numeric input picker and numeric range input.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.App.Views;
using CyveTix.App.Views.UserSettings;

namespace CyveTix.App
{
    public static class CoreModule
    {
        /// <summary>
        /// Each call passes interface, view model and view as type arguments; how they are stored
        /// is decided by RegisterPopupViewModel.
        /// </summary>
        public static void Register(IDependencyRegistrator registrator)
        {

            registrator.RegisterPopupViewModel<IMailClientsViewModel, MailClientsViewModel, MailClientsView>();
            registrator.RegisterPopupViewModel<IMapsClientsViewModel, MapsClientsViewModel, MapsClientsView>();
            registrator.RegisterPopupViewModel<IImageLargeViewModel, ImageLargeViewModel, ImageLargeView>();
            registrator.RegisterPopupViewModel<IImageGalleryViewModel, ImageGalleryViewModel, ImageGalleryView>();
            registrator.RegisterPopupViewModel<IListFilterViewModel, ListFilterViewModel, ListFilterView>();
            registrator.RegisterPopupViewModel<INumericInputPickerViewModel, NumericInputPickerViewModel, NumericInputPickerView>();
            registrator.RegisterPopupViewModel<INumericRangeInputViewModel, NumericRangeInputViewModel, NumericRangeInputView>();
        }
	}
}
