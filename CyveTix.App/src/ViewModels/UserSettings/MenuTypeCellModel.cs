/*
 * Represents one menu style choice as a tappable tile, with an icon from MenuTypeHelper and a
 * color that follows whether it is selected; a tap hands the tile to the Tapped callback its owner
 * set.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using PropertyChanged;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.UserSettings
{
    public class MenuTypeCellModel : INotifyPropertyChanged
    {
        public Action<MenuTypeCellModel> Tapped;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new Command is created on each read of TapComand.
        /// </summary>
        public ICommand TapComand => new Command(HandleTapCommand);

        public System.IO.Stream Icon { get; private set; }
        /// <summary>
        /// Computed on each read from application resources: PageBackground when selected,
        /// NeutralSuperDark otherwise.
        /// </summary>
        public Xamarin.Forms.Color Color
        {
            get
            {
                return IsSelected ? (Xamarin.Forms.Color)Application.Current.Resources["PageBackground"] : (Xamarin.Forms.Color)Application.Current.Resources["NeutralSuperDark"];
            }
        }
        public bool IsSelected { get; set; }
        public MenuType MenuType { get; private set; }

        public MenuTypeCellModel(MenuType type)
        {
            this.MenuType = type;
            Icon = MenuTypeHelper.GetMenuTypeIcon(type);
            IsSelected = false;
        }

        void HandleTapCommand()
        {
            Tapped(this);
        }
    }
}
