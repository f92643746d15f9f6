/*
 * Bottom-aligned popup that lists navigation apps and mirrors the mail client picker. The
 * constructor copies each supplied IMapsHandler into a MapCell with its caption and icon, and the
 * tap command sends an analytics event and returns the tapped cell's handler through the callback
 * supplied by the caller. The cell list is a one-time copy, so later changes to the incoming
 * collection do not appear in it.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;

namespace CyveTix.App.ViewModels.UserSettings
{
    public class MapsClientsViewModel : BasePopupViewModel, IMapsClientsViewModel
    {
		private Action<IMapsHandler> _returnAction;
		private ObservableCollection<MapCell> _mapsClients;

		public MapsClientsViewModel(ObservableCollection<IMapsHandler> clients, Action<IMapsHandler> returnAction)
        {
            SetTitle(Translator.Translate("40552", "Select Navigation App"));
            MapsClients = new ObservableCollection<MapCell>();
            foreach (var client in clients)
            {
                var mapClient = new MapCell(client);
                MapsClients.Add(mapClient);
            }

            // The Command<MapCell> passes the tapped MapCell as its parameter, which
            // HandleItemTappedCommand unwraps to reach the handler.
            ItemTappedCommand = new Command<MapCell>(HandleItemTappedCommand);
            _returnAction = returnAction;
            AnalyticsScreenName = "SelectNavigationApp";
			VerticalContentAlignment = LayoutOptions.End;
		}

        public ObservableCollection<MapCell> MapsClients
        {
            get => _mapsClients;
	        set => SetProperty(ref _mapsClients, value);
        }

        public System.Windows.Input.ICommand ItemTappedCommand { get; }

        private void HandleItemTappedCommand(MapCell item)
        {
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
			// A null callback makes the tap only record the analytics event; otherwise the caller
			// decides what to do with the chosen app.
			_returnAction?.Invoke(item.Handler);
        }
    }

    public class MapCell
    {
        public string Caption { get; set; }

        public Xamarin.Forms.ImageSource Image { get; set; }

        public IMapsHandler Handler { get; set; }

        public MapCell(IMapsHandler handler)
        {
            Handler = handler;
            Caption = handler.Caption;
            // FromResource with GetType() looks up IconLocation in the assembly of MapCell, so the
            // handler's icon must be embedded there.
            Image = Xamarin.Forms.ImageSource.FromResource(handler.IconLocation, GetType());
        }
    }
}
