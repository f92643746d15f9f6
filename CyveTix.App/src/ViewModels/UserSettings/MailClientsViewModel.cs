/*
 * Bottom-aligned popup that lists mail apps. The constructor wraps each supplied
 * IMailClientHandler in a MailCell carrying its caption and embedded-resource icon. A tap sends an
 * analytics event and passes the tapped cell's handler to the callback supplied by the caller.
 * This class calls no Close itself, so what follows the choice is left to that callback.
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
	public class MailClientsViewModel : BasePopupViewModel, IMailClientsViewModel
	{
		private Action<IMailClientHandler> _returnAction;
		private ObservableCollection<MailCell> _mailClients;

		public MailClientsViewModel(ObservableCollection<IMailClientHandler> clients, Action<IMailClientHandler> returnAction)
		{
			SetTitle(Translator.Translate("42804", "Select Email App"));
			MailClients = new ObservableCollection<MailCell>();
			// Cells follow the order of the clients collection, and the list is built once here,
			// so later changes to clients are not reflected.
			foreach (var client in clients)
			{
				var mailClient = new MailCell(client);
				MailClients.Add(mailClient);
			}
			VerticalContentAlignment = LayoutOptions.End;

			ItemTappedCommand = new Command<MailCell>(HandleItemTappedCommand);
			_returnAction = returnAction;
			AnalyticsScreenName = "SelectMailClient";
		}

		public ObservableCollection<MailCell> MailClients
		{
			get => _mailClients;
			set => SetProperty(ref _mailClients, value);
		}

		public System.Windows.Input.ICommand ItemTappedCommand { get; }

		private void HandleItemTappedCommand(MailCell item)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
			// A null callback makes the tap only record the analytics event.
			_returnAction?.Invoke(item.Handler);
		}
	}

	public class MailCell
	{
		public string Caption { get; set; }

		public Xamarin.Forms.ImageSource Image { get; set; }

		public IMailClientHandler Handler { get; set; }
		public MailCell(IMailClientHandler handler)
		{
			Handler = handler;
			Caption = handler.Caption;
			// FromResource with GetType() looks up IconLocation in MailCell's own assembly, so the
			// icons must be embedded resources there.
			Image = Xamarin.Forms.ImageSource.FromResource(handler.IconLocation, GetType());
		}
	}
}
